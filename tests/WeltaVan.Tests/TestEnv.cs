/*
 * Gives each test a temporary folder with fresh settings and runs WinForms calls on one UI thread
 * that owns the tray. It also builds update fixtures (downloaded version folders, zip packages, a
 * shell post-update script) and fakes an SMTP server. NewFolder must run first in every test: it
 * sets Dir, the current folder and the Program settings the other helpers read. Parallel runs are
 * off because these helpers share Program's static state and the process's current folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Ionic.Zip;
using WeltaVan.Logic.Helpers;
using WeltaVan.Logic.Settings;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WeltaVan.Tests
{
	/// <summary>
	/// Settings are read from the current folder, so each test gets a folder of its own with
	/// settings pointing into it. Windows run on one UI thread with a tray, as in Main.
	/// </summary>
	static class TestEnv
	{
		/// <summary>
		/// Root of the current test's folder, set by NewFolder; every path helper builds on it, so
		/// it is null until NewFolder runs.
		/// </summary>
		public static string Dir { get; private set; }

		public static AdminSettings NewFolder()
		{
			Dir = Path.Combine(Path.GetTempPath(), "weltavan-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(Dir, "app"));
			Directory.SetCurrentDirectory(Dir);
			// CurrentVersion 101 and PreviousVersion 100 let tests treat 100 as old, 101 as
			// current and 102 or 103 as new; the relative folder names end up inside Dir.
			var settings = new AdminSettings
			{
				IntervalForCheckUpdates = 3600000, IntervalOfPopupNotification = 50, PopupNotificationsCount = 2,
				DisplayPopupPeriod = 1000, CurrentVersion = 101, PreviousVersion = 100, SiteName = "Site 7",
				Terminal = "T2", VELRANEXSupportEmail = "support@localhost", DirectoryToDownloadFiles = "downloads",
				DirectoryToExtractUpdateFiles = "app", DirectoryToRunPostUpdateFiles = "post", BatchFileName = "update.sh",
			};
			settings.OutgoingEmailSettings.Email = "weltavan@localhost";
			settings.OutgoingEmailSettings.SmtpServer = "localhost";
			Settings.Serialize(settings);
			Settings.Serialize(new SetupSettings { ClientEmail = "client@localhost" });
			Program.AdminSettings = settings;
			Program.SetupSettings = Settings.Deserialize<SetupSettings>();
			// Program.Checker is shared across tests, so an update left over from an earlier test
			// is cleared here.
			Program.Checker.DownloadedUpdate = null;
			Ui(() => Program.MainTray);
			return settings;
		}

		/// <summary>Downloaded version folders, each holding version.txt.</summary>
		public static void Downloaded(params int[] versions)
		{
			foreach (int version in versions)
			{
				Directory.CreateDirectory(Path.Combine(Dir, "downloads", version.ToString()));
				File.WriteAllText(Path.Combine(Dir, "downloads", version.ToString(), "version.txt"), version.ToString());
			}
		}

		/// <summary>
		/// The application's post-update script: logs the copied version in its working folder and
		/// exits with the code in the application's code.txt (0 without one).
		/// </summary>
		public static void PostUpdateScript()
		{
			string path = Path.Combine(Dir, "app", "update.sh");
			// The script reads version.txt and code.txt beside itself via dirname of $0, but
			// appends to installed.log in its working folder, which Installed reads from Dir/post.
			File.WriteAllText(path, "#!/bin/sh\nd=$(dirname \"$0\")\necho $(cat \"$d/version.txt\") >> installed.log\n" +
				"exit $(cat \"$d/code.txt\" 2>/dev/null || echo 0)\n");
			Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
		}

		public static string[] Installed()
		{
			string log = Path.Combine(Dir, "post", "installed.log");
			return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
		}

		public static string Zip(int version)
		{
			string path = Path.Combine(Dir, version + ".zip");
			using (var zip = new ZipFile())
			{
				zip.AddEntry("version.txt", version.ToString());
				zip.Save(path);
			}
			return new Uri(path).AbsoluteUri;
		}

		/// <summary>
		/// Polls every 50 ms until the limit, then checks once more, so a condition that turns true
		/// at the deadline still passes.
		/// </summary>
		public static bool WaitFor(Func<bool> condition, int seconds = 20)
		{
			var watch = Stopwatch.StartNew();
			while (!condition() && watch.Elapsed.TotalSeconds < seconds)
			{
				Thread.Sleep(50);
			}
			return condition();
		}

		public static T Ui<T>(Func<T> func)
		{
			// The first call creates the tray on a new STA thread running a message loop; ready
			// blocks the caller until MainTray is set, since Invoke below needs it.
			if (Program.MainTray == null)
			{
				var ready = new ManualResetEvent(false);
				var thread = new Thread(() =>
				{
					Program.MainTray = new MainTray();
					ready.Set();
					// Application.Run without a form keeps the loop alive for the tray and later
					// forms; IsBackground lets the test process exit without ending it.
					Application.Run();
				}) { IsBackground = true };
				thread.SetApartmentState(ApartmentState.STA);
				thread.Start();
				ready.WaitOne();
			}
			return (T) Program.MainTray.Invoke(func);
		}

		public static void Ui(Action action)
		{
			Ui(() => { action(); return 0; });
		}

		public static Form OpenForm(string name)
		{
			return Ui(() => Application.OpenForms[name]);
		}

		public static T Control<T>(Form form, string name) where T : Control
		{
			// Searches child controls recursively by name and takes the first; an unknown name
			// throws IndexOutOfRangeException.
			return (T) form.Controls.Find(name, true)[0];
		}

		/// <summary>Answers every message box that the action opens; returns their captions.</summary>
		public static List<string> Answering(DialogResult answer, Action action)
		{
			var captions = new List<string>();
			Ui(() =>
			{
				var answered = new HashSet<Form>();
				using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
				{
					// While action sits inside a modal message box, that box's loop still fires
					// this UI-thread timer. Each tick finds boxes by the type name MessageBoxForm
					// and answers them; answered keeps a closing box from being counted twice.
					timer.Tick += (s, e) =>
					{
						foreach (var box in Application.OpenForms.Cast<Form>().ToList())
						{
							if (box.GetType().Name == "MessageBoxForm" && answered.Add(box))
							{
								captions.Add(box.Text);
								box.DialogResult = answer;
							}
						}
					};
					timer.Start();
					action();
				}
			});
			return captions;
		}

		/// <summary>An SMTP listener on localhost for one session; returns what the client sent.</summary>
		public static Task<string> Smtp(AdminSettings settings)
		{
			// Port 0 lets the system pick a free port, which is then written into the mail
			// settings.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			settings.OutgoingEmailSettings.Port = ((IPEndPoint) listener.LocalEndpoint).Port;
			Program.AdminSettings = settings;
			return Task.Run(() =>
			{
				using (var client = listener.AcceptTcpClient())
				{
					var reader = new StreamReader(client.GetStream());
					var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
					var session = new StringBuilder();
					bool data = false;
					writer.WriteLine("220 localhost");
					// Replies 250 to each command and 354 to DATA, records every line including
					// the message body, and stops at QUIT or when the client disconnects.
					for (string line; (line = reader.ReadLine()) != null && !line.StartsWith("QUIT");)
					{
						session.AppendLine(line);
						// A lone dot ends the message body; body lines before it get no reply, as
						// SMTP expects.
						if (data && line == ".")
						{
							data = false;
						}
						else if (data)
						{
							continue;
						}
						else if (line.StartsWith("DATA"))
						{
							data = true;
							writer.WriteLine("354 go on");
							continue;
						}
						writer.WriteLine("250 OK");
					}
					writer.WriteLine("221 bye");
					listener.Stop();
					return session.ToString();
				}
			});
		}
	}
}
