/*
 * Event data carrying whether an operation succeeded.
 */
using System;

namespace WeltaVan.Logic.Objects
{
    public class ResultEventArgs : EventArgs
    {
        public bool Success { get; set; }
    }
}
