using System;
using System.Diagnostics;
using System.IO;

namespace WeltaVan.Logic.Helpers
{
    public class PathHelper
    {
        public static string Temp()
        {
            // Only builds a unique name under the temp folder; no file is created.
            return Path.Combine(Path.GetTempPath(), string.Format("{0}.tmp", Guid.NewGuid()));
        }

        /// <summary>
        /// Opens a url or folder with the desktop's handler. Mono's shell execute gives up before
        /// it starts xdg-open, so on Unix xdg-open is started by name.
        /// </summary>
        public static void Open(string target)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // Quoting keeps a target containing spaces as one argument to xdg-open.
                Process.Start("xdg-open", string.Format("\"{0}\"", target));
            }
            else
            {
                Process.Start(target);
            }
        }
    }
}
