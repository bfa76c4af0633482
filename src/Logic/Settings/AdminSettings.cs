/*
 * Admin configuration loaded and saved as XML, holding update URLs and directories, notification
 * timing, email settings, support contacts, the installed version and the admin password hash.
 */
using System;
using System.ComponentModel;

namespace WeltaVan.Logic.Settings
{
    [Serializable]
    public class AdminSettings
    {
        public AdminSettings()
        {
            // Gives the nested email settings a default instance, so it is not null after
            // construction.
            this.OutgoingEmailSettings = new EmailSettings();
        }

        public string AppsToKillUrl { get; set; }

        public int IntervalForCheckUpdates { get; set; }

        public int PreviousVersion { get; set; }

        public int PopupNotificationsCount { get; set; }

        public int IntervalOfPopupNotification { get; set; }

        public string VELRANEXSupportEmail { get; set; }

        public string CheckForUpdatesPageUrl { get; set; }

        public string LatestUpdatePageUrl { get; set; }

        public string SupportPageUrl { get; set; }

        /// <summary>
        /// Compared with each update's version to label it new, old or current.
        /// </summary>
        public int CurrentVersion { get; set; }

		// Set from the Admin settings password box, which stores its hash.
		[Browsable(false)]
		public string Password { get; set; }

        public int DaysOutOfNotification { get; set; }

        public int DisplayPopupPeriod { get; set; }

        public string ServiceNotificationField { get; set; }

        public string BackupNotificationField { get; set; }

        public string SiteName { get; set; }

        public string Terminal { get; set; }

        public bool ServiceNotificationEnabled { get; set; }

        public bool BackupNotificationEnabled { get; set; }

        public EmailSettings OutgoingEmailSettings { get; set; }

        public string DirectoryToExtractUpdateFiles { get; set; }

        public string DirectoryToRunPostUpdateFiles { get; set; }
        
        /// <summary>
        /// History scans this folder for version-numbered subfolders and creates the folder if it
        /// is missing.
        /// </summary>
        public string DirectoryToDownloadFiles { get; set; }

        public string BatchFileName { get; set; }
    }
}
