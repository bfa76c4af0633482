/*
 * Hidden form that owns the tray icon and its menu and serves as the main window for
 * Application.Run, so closing it ends the program. It listens to PopupNotifier.Popup and shows a
 * balloon whose kind depends on the sender. An Update sender gives an update balloon; clicking it
 * offers to install Program.Checker.DownloadedUpdate. A string sender gives a plain message with
 * no click action. Menu items open the settings and history windows through WindowHelper, or open
 * admin-configured web pages after CheckUrl accepts them. The constructor order matters:
 * components exists before the NotifyIcon is added to it, and the menu exists before the icon
 * takes it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using WeltaVan.Logic.Helpers;
using WeltaVan.Logic.Objects;
using WeltaVan.Properties;

namespace WeltaVan
{
    public class MainTray : Form
    {
        private NotifyIcon trayIcon;
        private ContextMenu trayMenu;

        private IContainer components = null;

        #region Constructors
        public MainTray()
        {
            InitializeComponent();
            // The menu must be built first, because InitializeTrayIcon assigns trayMenu to the
            // icon.
            InitializeTrayMenu();
            InitializeTrayIcon();
            // Popups are marshalled to this form's thread, which needs its window before the
            // first one comes.
            CreateHandle();
            Program.PopupNotifier.Popup += Notifier_Popup;
        }
        #endregion

        #region TrayMenu
        private void InitializeTrayMenu()
        {
            trayMenu = new ContextMenu();
            trayMenu.MenuItems.Add(
                new MenuItem("Settings", new[]
                {
                    new MenuItem("Admin settings", OnAdminSettings),
                    new MenuItem("Setup settings", OnSetupSettings)
                })
            );
            trayMenu.MenuItems.Add(
                new MenuItem("Information", new[]
                {
                    new MenuItem("About latest update", OnAboutLatestUpdate),
                    new MenuItem("Version history", OnVersionHistory)
                })
            );
            trayMenu.MenuItems.Add("Downloaded updates", OnDownloadUpdates);
            trayMenu.MenuItems.Add("Exit", OnExit);
        }
        #endregion

        #region TrayIcon
        private void InitializeTrayIcon()
        {
            // In components, so that it is disposed with the form.
            trayIcon = new NotifyIcon(components);
            trayIcon.Text = AppSettings.Default.ApplicationName;
            // If the executable has no associated icon, the tray icon is never shown and gets no
            // menu, so the program runs with nothing in the tray.
            var icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            if (icon != null)
            {
                // A 40 by 40 copy is requested, and the Icon constructor picks the closest size
                // the source holds.
                trayIcon.Icon = new Icon(icon, 40, 40);
                trayIcon.ContextMenu = trayMenu;
                trayIcon.Visible = true;
            }
        }
        #endregion

        private void Notifier_Popup(object sender, EventArgs e)
        {
            // Popup is raised on a timer, checker or install thread; the balloon is made on the UI
            // thread, without waiting, as in HistoryForm.FillData.
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler(Notifier_Popup), sender, e);
                return;
            }

            // The payload travels in sender, and Update is tested first. Senders of any other type
            // are ignored.
            var update = sender as Update;
            if (update != null)
            {
                PopupUpdate(update);
            }
            else
            {
                var message = sender as string;
                if (message != null)
                {
                    PopupMessage(message);
                }
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            // The form is hidden on load, so only the tray icon is visible.
            Visible = false;
            ShowInTaskbar = false;
            base.OnLoad(e);
        }

        #region Popup text
        private void PopupMessage(string message)
        {

            // Detaching here stops a click on a plain message from opening the install prompt left
            // over from an earlier update balloon.
            trayIcon.BalloonTipClicked -= trayIcon_BalloonTipClicked;
            trayIcon.BalloonTipTitle = message;
            // The text is a single space because ShowBalloonTip throws when BalloonTipText is
            // empty.
            trayIcon.BalloonTipText = " ";
            // The timeout is given in milliseconds.
            trayIcon.ShowBalloonTip(Program.AdminSettings.DisplayPopupPeriod);
        }

        private void PopupUpdate(Update update)
        {
            // Detached first, so that however many balloons show, one click asks once.
            trayIcon.BalloonTipClicked -= trayIcon_BalloonTipClicked;
            trayIcon.BalloonTipClicked += trayIcon_BalloonTipClicked;
            // The template's {0} receives the version number, so a version of 12 is inserted as
            // "12".
            trayIcon.BalloonTipText = string.Format(AppSettings.Default.PopupTextTemplate, update.Version);
            trayIcon.BalloonTipTitle = AppSettings.Default.PopupTitle;
            trayIcon.ShowBalloonTip(Program.AdminSettings.DisplayPopupPeriod);
        }
        #endregion

        private void trayIcon_BalloonTipClicked(object sender, EventArgs e)
        {
            if (MessageBox.Show(AppSettings.Default.DownloadUpdateQuestion,
                AppSettings.Default.PopupTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) ==
                DialogResult.Yes)
            {
                // The update installed is the checker's downloaded update, not necessarily the one
                // the balloon named. Notification stops before installing, so no further balloons
                // appear during the install.
                var update = Program.Checker.DownloadedUpdate;
                Program.PopupNotifier.StopNotify();
                Program.Installer.Install(update);
            }
        }

        #region TrayMenu actions
        public void OnExit(object sender, EventArgs e)
        {
            // Hidden while the message loop still runs, so that an open balloon closes with it;
            // under Mono a balloon left open keeps the process from ending.
            trayIcon.Visible = false;
            Close();
        }

        public void OnSetupSettings(object sender, EventArgs e)
        {
            WindowHelper.Show<SetupSettingsForm>();
        }

        public void OnAdminSettings(object sender, EventArgs e)
        {
            WindowHelper.Show<AdminSettingsForm>();
        }

        public void OnDownloadUpdates(object sender, EventArgs e)
        {
            WindowHelper.Show<HistoryForm>();
        }

        #region WebPage actions
        #region CheckUrl
        /// <summary>
        /// Returns false and shows an error for a null or empty string. Otherwise it accepts
        /// anything Uri.TryCreate can parse as relative or absolute, so "docs/page" passes and only
        /// a malformed string fails with a warning.
        /// </summary>
        public bool CheckUrl(string url)
        {
            bool checkUrl;

            if (String.IsNullOrEmpty(url))
            {
                MessageBox.Show(AppSettings.Default.EmptyUrlMessage, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                checkUrl = false;
            }
            else
            {
                Uri uri;
                checkUrl = Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out uri);
                if (!checkUrl)
                {
                    MessageBox.Show(string.Format(AppSettings.Default.InvalidUrlTemplate, url), "Error",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }

            return checkUrl;
        }
        #endregion

        #region OpenUrl
        public void OpenUrl(string url)
        {
            if (CheckUrl(url))
            {
                try
                {
                    // Any exception from opening the URL is shown in a dialog rather than
                    // propagated.
                    PathHelper.Open(url);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
        }
        #endregion

        public void OnVersionHistory(object sender, EventArgs e)
        {
            OpenUrl(Program.AdminSettings.CheckForUpdatesPageUrl);
        }

        public void OnAboutLatestUpdate(object sender, EventArgs e)
        {
            OpenUrl(Program.AdminSettings.LatestUpdatePageUrl);
        }
        #endregion
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Disposing components also disposes the tray icon, which was created inside that
        /// container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.SuspendLayout();
            // 
            // MainTray
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Name = "MainTray";
            this.ShowInTaskbar = false;
            this.Text = "MainTray";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
