/*
 * Entry point and shared service registry. The static constructor creates the services, which are
 * exposed as static properties. The two settings objects are loaded lazily and saved whenever they
 * are assigned. Main runs in one of two modes. With arguments, each argument is a version number
 * that is installed at once behind a progress window. Without arguments, Main wires the checker
 * and executor events, starts the checker in the background, opens a named-pipe WCF service and
 * runs the tray form. Each Executed event shifts the stored versions, refreshes the history and
 * sends an email notice.
 */
using System;
using System.Threading;
using WeltaVan.Logic;
using WeltaVan.Logic.Helpers;
using WeltaVan.Logic.Interfaces;
using WeltaVan.Logic.Objects;
using WeltaVan.Logic.Settings;
using WeltaVan.Logic.WCF;
using System.ServiceModel;
using System.Windows.Forms;

namespace WeltaVan
{
	static class Program
	{
		#region Init constructor
		/// <summary>
		/// Runs before Main, because Main is a static member of this class, so every service exists
		/// before any of them is used.
		/// </summary>
		static Program()
		{
			Checker = new Checker(new UpdateProvider(), new Validator());
			History = new History();
			Killer = new Killer();
			PopupNotifier = new PopupNotifier();
			Installer = new Installer();
			EmailNotifier = new EmailNotifier();
			Executor = new Executor();
			VersionManager = new VersionManager();
			Downloader = new Downloader();
		}
		#endregion

		#region Properties
		public static AdminSettings AdminSettings
		{
			// The first read deserializes and caches the object, and later reads return that same
			// instance. Changes take effect in storage only when the object is assigned back, as
			// Updater_Updated does.
			get { return _adminSettings ?? (_adminSettings = Settings.Deserialize<AdminSettings>()); }
			set
			{
				// Serialization happens before caching, so if Serialize throws, the cache keeps
				// the old object.
				Settings.Serialize(value);
				_adminSettings = value;
			}
		}		   
		public static SetupSettings SetupSettings
		{
			get { return _setupSettings ?? (_setupSettings = Settings.Deserialize<SetupSettings>()); }
			set
			{
				Settings.Serialize(value);
				_setupSettings = value;
			}
		}
		public static IChecker Checker { get; set; }
		public static History History { get; set; }
		public static PopupNotifier PopupNotifier { get; set; }
		public static Killer Killer { get; set; }
		public static Installer Installer { get; set; }
		public static Executor Executor { get; set; }
		public static EmailNotifier EmailNotifier { get; set; }
        public static Downloader Downloader { get; set; }
        public static VersionManager VersionManager { get; set; }
		public static MainTray MainTray { get; set; }
		#endregion

		#region Main
		[STAThread]
		private static void Main(string[] args)
		{
			Application.ThreadException += Application_ThreadException;
			// Routes UI-thread exceptions to Application_ThreadException, where they are shown as
			// a message box.
			Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
			Application.ApplicationExit += Application_ApplicationExit;

			// A second instance is stopped only when it is started without arguments. An install
			// run with arguments proceeds even if another instance holds the mutex.
			if (!CheckForSingleInstance() && (args == null || args.Length == 0))
			{
				MessageBox.Show("WeltaVan is already running!", "Multiple instances", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}

            if (args.Length != 0)
            {
                foreach (string arg in args)
                {
                    UpdateProcess proc = new UpdateProcess();
                    try
                    {
                        proc.Show();
                        Button btn = proc.Controls.Find("btnClose", true)[0] as Button;
                        btn.Enabled = false;
                        TextBox txtBox = proc.Controls.Find("txtProcess", true)[0] as TextBox;
                        txtBox.Text = "Update processing, please wait.";
                        txtBox.Refresh();

                        Update updatetoDo = new Update();
                        // A non-numeric argument makes Convert.ToInt32 throw. The catch shows the
                        // message and rethrows, which reaches CurrentDomain_UnhandledException.
                        updatetoDo.Version = Convert.ToInt32(arg);
                        txtBox.Text = "VELRANEX Update processing, please wait. This window will close when complete, you may then start VELRANEX normally. Version "
                            + updatetoDo.Version.ToString();
                        txtBox.Refresh();
                        // Install blocks this thread and no messages are pumped meanwhile, so the
                        // explicit Refresh calls are what repaint the window text.
                        Installer.Install(updatetoDo);

                        txtBox.Text = "Update complete. You may now press close this and start VELRANEX";
                        txtBox.Refresh();
                        btn.Enabled = true;
                        btn.Refresh();

                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message, "Update failed");
                        throw;
                    }
                }


            }

            else
            {

                // Both handlers are attached before the checker starts, so the first NewUpdate or
                // Executed event is not missed.
                Checker.NewUpdate += Checker_UpdateAvailable;
                Executor.Executed += Updater_Updated;
                StartChecker();

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                StartWCFService();

                MainTray = new MainTray();
                Application.Run(MainTray);
            }
		}

		private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			MessageBox.Show(((Exception) e.ExceptionObject).Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}

		private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			MessageBox.Show(e.Exception.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}

		private static void Updater_Updated(object sender, ResultEventArgs e)
		{
			var update = Installer.InstalledUpdate;
			var settings = AdminSettings;
			// The versions shift: with CurrentVersion 5 and an installed version 6,
			// PreviousVersion becomes 5 and CurrentVersion becomes 6. Assigning the object back
			// saves it.
			settings.PreviousVersion = settings.CurrentVersion;
			settings.CurrentVersion = update.Version;
			AdminSettings = settings;
			History.NotifyRefreshed();
			try
			{
				// Email failures are swallowed, so they cannot undo the version bookkeeping above.
				EmailNotifier.Notify(update.Version, e.Success);
			}
			catch
			{}
		}
		#endregion

		#region Start methods
		private static void StartChecker()
		{
			Action checker = Checker.Start;
			// BeginInvoke runs Checker.Start on a thread-pool thread, so Main goes on to start the
			// UI without waiting.
			checker.BeginInvoke(null, null);
		}
		#endregion

		private static void Application_ApplicationExit(object sender, EventArgs e)
		{
			StopWCFService();

			if (_mutex != null)
			{
				_mutex.ReleaseMutex();
			}
		}

		private static void Checker_UpdateAvailable(object sender, EventArgs e)
		{
			// The sender must be an Update; any other type makes the cast throw.
			var update = (Update) sender;
			PopupNotifier.StartNotify(update);
		}

		#region Single Instance
		private static bool CheckForSingleInstance()
		{
			bool createdNew;
			// The calling thread requests initial ownership of the named mutex. createdNew is
			// false when the mutex already exists, which means another instance is running.
			_mutex = new Mutex(true, "WeltaVan", out createdNew);
			return createdNew;
		}
		#endregion

		#region WCF
		private static void StartWCFService()
		{
			// A net.pipe address is reachable only from processes on the same machine.
			var address = new Uri("net.pipe://localhost/weltavanservice");
			_serviceHost = new ServiceHost(typeof(OpenWindowService), address);
			_serviceHost.AddServiceEndpoint(typeof(IOpenWindowService), new NetNamedPipeBinding(), address);
			_serviceHost.Open();
		}

		private static void StopWCFService()
		{
			_serviceHost.Close();
		}
		#endregion

		#region Fields
		private static ServiceHost _serviceHost;
		private static Mutex _mutex;
		private static AdminSettings _adminSettings;
		private static SetupSettings _setupSettings;
		#endregion
	}
}
