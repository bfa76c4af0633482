/*
 * Contract for a checker that polls an update provider at an interval, validates, and signals new
 * updates.
 */
using System;
using WeltaVan.Logic.Objects;

namespace WeltaVan.Logic.Interfaces
{
    public interface IChecker
    {
        void Start();
        void Check();
        IUpdateProvider UpdateProvider { get; set; }
        double Interval { get; set; }
        IValidator Validator { get; set; }
		Update DownloadedUpdate { get; set; }
		event EventHandler NewUpdate;
    }
}
