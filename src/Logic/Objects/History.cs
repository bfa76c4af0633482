/*
 * Lists downloaded updates by scanning the download directory for subfolders named with a version
 * number, and raises an event when listeners should refresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WeltaVan.Logic.Objects
{
    public class History
    {
        protected virtual List<Update> GetFromDisk()
        {
			string downloadDirectory = Program.AdminSettings.DirectoryToDownloadFiles;
			if (!Directory.Exists(downloadDirectory))
			{
				// Creates the folder on first use, so the scan below finds an empty folder rather
				// than a missing one.
				Directory.CreateDirectory(downloadDirectory);
			}

			string[] directories = Directory.GetDirectories(downloadDirectory);
            List<Update> list = new List<Update>();
            foreach (string dir in directories)
            {
                string dirName = Path.GetFileName(dir);
                if (dirName != null)
                {
					int version;
					// Folders whose names aren't whole numbers are skipped; for example, folders
					// 3, 10 and tmp give versions 3 and 10.
					if (Int32.TryParse(dirName, out version))
                    {
						list.Add(new Update
                        {
                            Version = version,
                        });
					}
                }
            }
            // The sort is numeric, so 10 comes after 3.
            return list.OrderBy(u => u.Version).ToList();
        }

        public List<Update> Updates
        {
            get
            {
                return GetFromDisk();
            }
        }

        public void NotifyRefreshed()
        {
            if (Refreshed != null)
            {
                Refreshed(this, new EventArgs());
            }
        }

        public event EventHandler Refreshed;
    }
}
