using System;
using System.IO;

namespace WeltaVan.Logic.Helpers
{
    public class PathHelper
    {
        public static string Temp()
        {
            return Path.Combine(Path.GetTempPath(), string.Format("{0}.tmp", Guid.NewGuid()));
        }
    }
}
