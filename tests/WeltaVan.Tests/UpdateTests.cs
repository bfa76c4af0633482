/*
 * Runs the update cycle end to end. A checker reads a version list from a file URL and downloads
 * zips. The installer kills listed processes, copies a version into the app folder and runs the
 * post-update script, and results are mailed and saved. Popups, the balloon, history and the
 * command line all drive these same steps. Tests that launch WeltaVan.exe under mono run it in Dir
 * so it reads the settings NewFolder wrote.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using WeltaVan.Logic.Helpers;
using WeltaVan.Logic.Objects;
using WeltaVan.Logic.Settings;
using Xunit;
using static WeltaVan.Tests.TestEnv;

namespace WeltaVan.Tests
{
	public class UpdateTests
	{
		// The runner shadow-copies WeltaVan.exe alone; the build output holds its libraries too.
		static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WeltaVan.exe");

		[Fact]
		public void TrayStartFetchesTheNewestUpdate()
		{
			var settings = NewFolder();
			// Each list line has the form version;url.
			File.WriteAllText(Path.Combine(Dir, "list.txt"), "102;" + Zip(102));
			settings.CheckForUpdatesPageUrl = new Uri(Path.Combine(Dir, "list.txt")).AbsoluteUri;
			Program.AdminSettings = settings;
			var tray = Process.Start(new ProcessStartInfo("mono", "\"" + Exe + "\"")
			{
				UseShellExecute = false, WorkingDirectory = Dir,
			});
			try
			{
				Assert.True(WaitFor(() => File.Exists(Path.Combine(Dir, "downloads", "102", "version.txt"))));
				// The tray process must still be running after the download, not exit once it is
				// done.
				Assert.False(tray.HasExited);
			}
			finally
			{
				tray.Kill();
			}
		}

		[Fact]
		public void CheckFetchesTheNewestVersionAboveTheLocalOnesOnce()
		{
			var settings = NewFolder();
			Downloaded(100);
			// The line without a version and the blank line must not stop the check, and only the
			// newest entry, 102, is fetched.
			File.WriteAllText(Path.Combine(Dir, "list.txt"), "101;" + Zip(101) + "\n102;" + Zip(102) + "\nno version here\n\n");
			settings.CheckForUpdatesPageUrl = new Uri(Path.Combine(Dir, "list.txt")).AbsoluteUri;
			Program.AdminSettings = settings;
			var raised = new List<int>();
			EventHandler handler = (sender, e) => raised.Add(((Update) sender).Version);
			Program.Checker.NewUpdate += handler;
			try
			{
				Program.Checker.Check();
				// A second Check must not raise NewUpdate again for the same version.
				Program.Checker.Check();
				Assert.Equal(new[] { 102 }, raised);
				Assert.Equal("102", File.ReadAllText(Path.Combine(Dir, "downloads", "102", "version.txt")));
				Assert.False(Directory.Exists(Path.Combine(Dir, "downloads", "101")));

				Directory.Delete(Path.Combine(Dir, "downloads", "102"), true);
				// With both the download and DownloadedUpdate cleared, an empty list URL must make
				// Check fetch nothing and raise nothing.
				Program.Checker.DownloadedUpdate = null;
				settings.CheckForUpdatesPageUrl = "";
				Program.AdminSettings = settings;
				Program.Checker.Check();
				Assert.Equal(new[] { 102 }, raised);
				Assert.False(Directory.Exists(Path.Combine(Dir, "downloads", "102")));
			}
			finally
			{
				Program.Checker.NewUpdate -= handler;
			}
		}

		[Fact]
		public void InstallKillsListedAppsCopiesTheVersionAndReportsTheScriptsExitCode()
		{
			var settings = NewFolder();
			PostUpdateScript();
			Downloaded(102, 103);
			Directory.CreateDirectory(Path.Combine(Dir, "downloads", "102", "sub"));
			File.WriteAllText(Path.Combine(Dir, "downloads", "102", "sub", "file.txt"), "x");
			File.WriteAllText(Path.Combine(Dir, "downloads", "103", "code.txt"), "3");
			// A copy of sleep under a unique name gives kill.txt a process to name without
			// touching other sleep processes.
			File.Copy("/bin/sleep", Path.Combine(Dir, "wvsleeper"));
			Process.Start("chmod", "+x \"" + Path.Combine(Dir, "wvsleeper") + "\"").WaitForExit();
			var sleeper = Process.Start(Path.Combine(Dir, "wvsleeper"), "60");
			File.WriteAllText(Path.Combine(Dir, "kill.txt"), "wvsleeper\n");
			settings.AppsToKillUrl = new Uri(Path.Combine(Dir, "kill.txt")).AbsoluteUri;
			Program.AdminSettings = settings;
			var results = new List<bool>();
			EventHandler<ResultEventArgs> handler = (sender, e) => { lock (results) results.Add(e.Success); };
			Program.Executor.Executed += handler;
			try
			{
				Program.Installer.Install(new Update { Version = 102 });
				// sleep 60 would outlast this 5 s wait, so an exit here means Install killed the
				// listed process.
				Assert.True(sleeper.WaitForExit(5000));
				// Subfolders of the version folder are copied into the app folder too.
				Assert.True(File.Exists(Path.Combine(Dir, "app", "sub", "file.txt")));
				Assert.Equal(new[] { "102" }, Installed());
				Assert.True(WaitFor(() => results.Count == 1));

				// The code.txt in 103 makes the script exit 3, which Executed reports as Success
				// false.
				Program.Installer.Install(new Update { Version = 103 });
				Assert.True(WaitFor(() => results.Count == 2));
				Assert.Equal(new[] { true, false }, results);
			}
			finally
			{
				Program.Executor.Executed -= handler;
				if (!sleeper.HasExited) sleeper.Kill();
			}
		}

		[Fact]
		public void InstallInTheTraySavesTheVersionsAndMailsTheResult()
		{
			var settings = NewFolder();
			PostUpdateScript();
			Downloaded(102);
			// Starts the fake server and points the mail settings at its port before the install
			// sends anything.
			var mail = Smtp(settings);
			// Main wires this handler for the tray only.
			var updated = (EventHandler<ResultEventArgs>) Delegate.CreateDelegate(typeof(EventHandler<ResultEventArgs>),
				typeof(Program).GetMethod("Updater_Updated", BindingFlags.NonPublic | BindingFlags.Static));
			Program.Executor.Executed += updated;
			try
			{
				Program.Installer.Install(new Update { Version = 102 });
				Assert.True(mail.Wait(20000));
				var saved = Settings.Deserialize<AdminSettings>();
				// Installing 102 over current 101 makes 101 the previous version.
				Assert.Equal(102, saved.CurrentVersion);
				Assert.Equal(101, saved.PreviousVersion);
				// The mail goes both to the support address and to the client address from the
				// setup settings.
				Assert.Contains("RCPT TO:<support@localhost>", mail.Result);
				Assert.Contains("RCPT TO:<client@localhost>", mail.Result);
				Assert.Contains("Site: Site 7, terminal: T2, update version: 102, result: success.", mail.Result);
			}
			finally
			{
				Program.Executor.Executed -= updated;
			}
		}

		[Fact]
		public void MailGoesOnlyToTheAddressesThatAreSet()
		{
			var settings = NewFolder();
			// An empty client address must be left out of the recipients.
			Program.SetupSettings = new SetupSettings { ClientEmail = "" };
			var mail = Smtp(settings);
			Program.EmailNotifier.Notify(103, false);
			Assert.True(mail.Wait(20000));
			Assert.Contains("RCPT TO:<support@localhost>", mail.Result);
			Assert.DoesNotContain("client@localhost", mail.Result);
			Assert.Contains("update version: 103, result: failed.", mail.Result);
		}

		[Fact]
		public void VersionManagerRollsBackToPreviousAndUpdatesToTheNewest()
		{
			var settings = NewFolder();
			PostUpdateScript();
			Downloaded(103, 99, 100, 101, 102);
			// History lists the versions in ascending order, whatever order their folders were
			// created in.
			Assert.Equal(new[] { 99, 100, 101, 102, 103 }, Program.History.Updates.ConvertAll(u => u.Version));
			Assert.True(Program.VersionManager.RollbackToPreviousIsAvailable);
			Assert.True(Program.VersionManager.UpdateToLatestIsAvailable);
			Program.VersionManager.UpdateToLatest();
			Program.VersionManager.RollbackToPrevious();
			// The log shows 103 from UpdateToLatest, then 100, the PreviousVersion set in
			// NewFolder.
			Assert.Equal(new[] { "103", "100" }, Installed());

			// Previous 98 has no downloaded folder and current 103 is already the newest, so
			// neither action may be offered.
			settings.PreviousVersion = 98;
			settings.CurrentVersion = 103;
			Program.AdminSettings = settings;
			Assert.False(Program.VersionManager.RollbackToPreviousIsAvailable);
			Assert.False(Program.VersionManager.UpdateToLatestIsAvailable);
		}

		[Fact]
		public void PopupsComePopupNotificationsCountTimesThenStop()
		{
			var settings = NewFolder();
			settings.PopupNotificationsCount = 3;
			Program.AdminSettings = settings;
			int popups = 0;
			EventHandler handler = (sender, e) => { if (sender is Update) popups++; };
			Program.PopupNotifier.Popup += handler;
			try
			{
				Program.PopupNotifier.StartNotify(new Update { Version = 102 });
				Assert.True(WaitFor(() => popups == 3));
				// At the 50 ms interval, a fourth popup would arrive well within this half second.
				System.Threading.Thread.Sleep(500);
				Assert.Equal(3, popups);
			}
			finally
			{
				Program.PopupNotifier.Popup -= handler;
			}
		}

		[Fact]
		public void OneClickOnTheBalloonAsksOnceAndInstallsOnce()
		{
			NewFolder();
			PostUpdateScript();
			Downloaded(102);
			Program.Checker.DownloadedUpdate = new Update { Version = 102 };
			// Reads the tray's private NotifyIcon so the balloon click can be raised as a user's
			// click would raise it.
			var icon = Ui(() => (NotifyIcon) typeof(MainTray).GetField("trayIcon", BindingFlags.NonPublic | BindingFlags.Instance)
				.GetValue(Program.MainTray));
			int popups = 0;
			EventHandler handler = (sender, e) => popups++;
			Program.PopupNotifier.Popup += handler;
			Program.PopupNotifier.StartNotify(Program.Checker.DownloadedUpdate);
			// PopupNotificationsCount 2 from NewFolder means two popups come before the click.
			Assert.True(WaitFor(() => popups == 2));
			Program.PopupNotifier.Popup -= handler;

			// The click handler runs via reflection inside Answering, which says Yes to every box;
			// the one click must give exactly one question and one installed version.
			var questions = Answering(DialogResult.Yes, () => typeof(NotifyIcon)
				.GetMethod("OnBalloonTipClicked", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(icon, new object[] { EventArgs.Empty }));
			Assert.Single(questions);
			Assert.Equal(new[] { "102" }, Installed());
		}

		[Fact]
		public void CommandLineInstallsEachVersionInOrder()
		{
			NewFolder();
			PostUpdateScript();
			Downloaded(101, 102);
			// Version numbers as arguments make the exe install each of them in turn and then exit
			// with code 0.
			var run = Process.Start(new ProcessStartInfo("mono", "\"" + Exe + "\" 101 102")
			{
				UseShellExecute = false, WorkingDirectory = Dir,
			});
			Assert.True(run.WaitForExit(60000));
			Assert.Equal(0, run.ExitCode);
			Assert.Equal(new[] { "101", "102" }, Installed());
		}
	}
}
