/*
 * Finds, downloads, installs and reports application updates, and keeps a small window and
 * settings for that work. A timer in Checker asks UpdateProvider for the newest entry in a remote
 * list that is above the highest version in local history. Downloader then fetches that zip to the
 * temp folder and extracts it into a per-version folder named by Executor.GetUpdatePath, and
 * Checker raises NewUpdate. Installer later stops listed processes through Killer, copies that
 * version folder into the extract directory and has Executor run the configured batch file.
 * Executor reports the exit code through its Executed event. The classes share state only through
 * static members of Program such as AdminSettings, History, Downloader, Executor and
 * PopupNotifier.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Timers;
using System.Windows.Forms;
using Ionic.Zip;
using WeltaVan.Logic.Helpers;
using WeltaVan.Logic.Interfaces;
using WeltaVan.Logic.Objects;
using Timer = System.Timers.Timer;

namespace WeltaVan
{
	/// <summary>
	/// Window with a multiline progress box and a full-width close button.
	/// </summary>
	public class UpdateProcess : Form
	{
		private System.Windows.Forms.TextBox txtProcess;
		private System.Windows.Forms.Button btnClose;
		private System.ComponentModel.IContainer components = null;

		public UpdateProcess()
		{
			InitializeComponent();
		}


		/// <summary>
		/// Application.ExitThread ends the message loop on the calling thread, which closes every
		/// form that loop runs, not only this one.
		/// </summary>
		private void btnClose_Click(object sender, EventArgs e)
		{
			Application.ExitThread();
		}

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
			this.txtProcess = new System.Windows.Forms.TextBox();
			this.btnClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// txtProcess
			// 
			this.txtProcess.Location = new System.Drawing.Point(15, 10);
			this.txtProcess.Multiline = true;
			this.txtProcess.Name = "txtProcess";
			this.txtProcess.Size = new System.Drawing.Size(533, 174);
			this.txtProcess.TabIndex = 0;
			// 
			// btnClose
			// 
			this.btnClose.Location = new System.Drawing.Point(17, 196);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(530, 40);
			this.btnClose.TabIndex = 1;
			this.btnClose.Text = "Close";
			this.btnClose.UseVisualStyleBackColor = true;
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// UpdateProcess
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(560, 236);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.txtProcess);
			this.Name = "UpdateProcess";
			this.Text = "UpdateProcess";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
namespace WeltaVan.Logic
{
	/// <summary>
	/// Polls on a timer for a newer update, downloads it and announces it through NewUpdate.
	/// </summary>
	public class Checker
		: Interfaces.IChecker
	{
		public Checker(Interfaces.IUpdateProvider updateProvider, Interfaces.IValidator validator)
		{
			// System.Timers.Timer counts in milliseconds, and AutoReset makes it fire repeatedly
			// until stopped.
			_timer = new Timer() { Interval = Program.AdminSettings.IntervalForCheckUpdates, AutoReset = true };
			_timer.Elapsed += Timer_Elapsed;
			UpdateProvider = updateProvider;
			Validator = validator;
			locker = new object();
		}

		/// <summary>
		/// Elapsed runs on a thread-pool thread, because no SynchronizingObject is set, so this
		/// call can overlap the one made from Start or a slow earlier tick.
		/// </summary>
		private void Timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			Check();
		}

		public void Start()
		{
			// Started first, so that a first check that throws (the list unreachable) is retried.
			_timer.Start();
			Check();
		}

		/// <summary>
		/// The lock makes overlapping calls run one after another, so the same update cannot be
		/// downloaded twice at once.
		/// </summary>
		public void Check()
		{
			lock (this.locker)
			{
				bool isValid = Validator.Validate();
				if (isValid)
				{
					Update lastUpdate = UpdateProvider.GetLastUpdate();
					// Downloads only when nothing has been downloaded yet or the offered version
					// is higher. For example, with DownloadedUpdate at 4, an offer of 5 is
					// downloaded and an offer of 4 is skipped.
					if (lastUpdate != null &&
						(DownloadedUpdate == null || (DownloadedUpdate != null && lastUpdate.Version > DownloadedUpdate.Version)))
					{
						try
						{
							// Download throws on any failure, so DownloadedUpdate and the event
							// are reached only after a full extraction. The empty catch leaves
							// DownloadedUpdate as it was, so the next tick tries again.
							Program.Downloader.Download(lastUpdate);
							DownloadedUpdate = lastUpdate;
							if (NewUpdate != null)
							{
								// Handlers receive the Update itself as the sender.
								NewUpdate(lastUpdate, new EventArgs());
							}
						}
						catch (Exception)
						{

						}
					}

				}

			}

		}

		/// <summary>
		/// The single object that every Check call locks on.
		/// </summary>
		public object locker { get; set; }

		/// <summary>
		/// Reads and writes the timer's interval directly, in milliseconds.
		/// </summary>
		public double Interval
		{
			get { return _timer.Interval; }
			set { _timer.Interval = value; }
		}

		public Interfaces.IValidator Validator { get; set; }

		public Interfaces.IUpdateProvider UpdateProvider { get; set; }

		private Timer _timer { get; set; }


		/// <summary>
		/// Null until the first successful download. It is kept only in memory and is the baseline
		/// for the newer-version test in Check.
		/// </summary>
		public Update DownloadedUpdate { get; set; }

		public event EventHandler NewUpdate;
	}
}
namespace WeltaVan.Properties
{
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.8.1.0")]
	internal sealed class AppSettings
		: global::System.Configuration.ApplicationSettingsBase
	{
		/// <summary>
		/// ApplicationSettingsBase.Synchronized wraps the instance so that access from timer
		/// threads and the UI thread is serialized.
		/// </summary>
		private static AppSettings defaultInstance = ((AppSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new AppSettings())));

		public static AppSettings Default
		{
			get
			{
				return defaultInstance;
			}
		}

		/// <summary>
		/// Each property here is application-scoped and read-only, and it falls back to its
		/// DefaultSettingValue when configuration gives none.
		/// </summary>
		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("New update available!")]
		public string PopupTitle
		{
			get
			{
				return ((string)(this["PopupTitle"]));
			}
		}

		/// <summary>
		/// The {0} placeholder is meant for string.Format.
		/// </summary>
		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("Version: {0}")]
		public string PopupTextTemplate
		{
			get
			{
				return ((string)(this["PopupTextTemplate"]));
			}
		}

		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("New update available. Install it?")]
		public string DownloadUpdateQuestion
		{
			get
			{
				return ((string)(this["DownloadUpdateQuestion"]));
			}
		}

		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("")]
		public string ApplicationName
		{
			get
			{
				return ((string)(this["ApplicationName"]));
			}
		}

		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("WeltaVan will rollback application to selected version. Are you sure?")]
		public string RollbackToSelectedVersionQuestion
		{
			get
			{
				return ((string)(this["RollbackToSelectedVersionQuestion"]));
			}
		}

		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("WeltaVan will rollback application to previous version. Are you sure?")]
		public string RollbackToPreviousVersionQuestion
		{
			get
			{
				return ((string)(this["RollbackToPreviousVersionQuestion"]));
			}
		}

		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("WeltaVan will update application to selected version. Are you sure?")]
		public string UpdateToSelectedVersionQuestion
		{
			get
			{
				return ((string)(this["UpdateToSelectedVersionQuestion"]));
			}
		}

		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("WeltaVan will update application to latest version. Are you sure?")]
		public string UpdateToLatestVersionQuestion
		{
			get
			{
				return ((string)(this["UpdateToLatestVersionQuestion"]));
			}
		}

		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("An empty url specified.")]
		public string EmptyUrlMessage
		{
			get
			{
				return ((string)(this["EmptyUrlMessage"]));
			}
		}

		/// <summary>
		/// The {0} placeholder is meant for string.Format with the rejected url.
		/// </summary>
		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("Invalid url specified: {0}")]
		public string InvalidUrlTemplate
		{
			get
			{
				return ((string)(this["InvalidUrlTemplate"]));
			}
		}

		/// <summary>
		/// Read by Validator.AvailableTerminalsUrl.
		/// </summary>
		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("http://updates.example/temp/siteids.csv")]
		public string AvailableTerminalsUrl
		{
			get
			{
				return ((string)(this["AvailableTerminalsUrl"]));
			}
		}
	}
}
namespace WeltaVan.Logic
{
	/// <summary>
	/// Symmetric TripleDES encryption of strings with a fixed key, returning base64 text.
	/// </summary>
	public static class Crypto
	{
		/// <summary>
		/// Converted from base64 each time GetCryptoProvider builds a provider.
		/// </summary>
		private const string Key = "UExBQ0VIT0xERVJLRVkxMg==";

		private static TripleDESCryptoServiceProvider GetCryptoProvider()
		{
			// ECB mode uses no IV, so Encrypt and Decrypt only have to agree on the key, mode and
			// padding set here.
			return new TripleDESCryptoServiceProvider()
			{
				Mode = CipherMode.ECB, Padding = PaddingMode.PKCS7, Key = Convert.FromBase64String(Key)
			};
		}

		/// <summary>
		/// Converts UTF-8 bytes to PKCS7-padded ciphertext and then to base64, so
		/// Decrypt(Encrypt(s)) gives back s.
		/// </summary>
		public static string Encrypt(string original)
		{
			byte[] buffer = Encoding.UTF8.GetBytes(original);
			TripleDESCryptoServiceProvider tdes = GetCryptoProvider();
			ICryptoTransform transform = tdes.CreateEncryptor();
			byte[] buff = transform.TransformFinalBlock(buffer, 0, buffer.Length);
			tdes.Clear();
			return Convert.ToBase64String(buff, 0, buff.Length);
		}

		/// <summary>
		/// Throws FormatException on text that is not base64, and CryptographicException when the
		/// padding does not check out after decryption.
		/// </summary>
		public static string Decrypt(string encrypted)
		{
			byte[] buffer = Convert.FromBase64String(encrypted);
			TripleDESCryptoServiceProvider tdes = GetCryptoProvider();
			ICryptoTransform transform = tdes.CreateDecryptor();
			byte[] buff = transform.TransformFinalBlock(buffer, 0, buffer.Length);
			tdes.Clear();
			return Encoding.UTF8.GetString(buff);
		}
	}
}
namespace WeltaVan.Logic
{
	/// <summary>
	/// Fetches an update's zip and unpacks it into that update's version folder.
	/// </summary>
	public class Downloader
	{
		/// <summary>
		/// The order is download to temp, then create the version folder, then extract and delete
		/// the zip. Any exception goes back to the caller.
		/// </summary>
		public void Download(Update update)
		{
			string zipFile = DownloadZipFileToTempDirectory(update);
			string path = CreateDirectory(update);
			try
			{
				ExtractZipFileToDirectory(zipFile, path);
				File.Delete(zipFile);
			}
			catch (Exception)
			{
				// Removing the half-filled folder lets a later attempt pass CreateDirectory's
				// existence check.
				Directory.Delete(path, true);
				throw;
			}
		}

		public void ExtractZipFileToDirectory(string zipPath, string path)
		{
			using (var zip = new ZipFile(zipPath))
			{
				zip.ExtractAll(path);
			}
		}

		/// <summary>
		/// The temp name is a new GUID with the url's extension, so a url ending in pkg.zip becomes
		/// "&lt;guid&gt;.zip" and parallel downloads never collide.
		/// </summary>
		private string DownloadZipFileToTempDirectory(Update update)
		{
			Program.PopupNotifier.NotifyWithMessage("Downloading the new update...");
			string extension = Path.GetExtension(update.Url);
			string fileName = $"{Guid.NewGuid()}{extension}";
			string filePath = Path.Combine(Path.GetTempPath(), fileName);
			// Sets the protocol for the whole process, not just this request.
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
			try
			{
				using (var client = new WebClient())
				{
					client.DownloadFile(update.Url, filePath);
				}
			}
			catch (Exception e)
			{
				// Shows the error to the user, then rethrows so Checker does not record the update
				// as downloaded.
				System.Windows.Forms.MessageBox.Show(e.Message, "Download failed");
				throw;
			}
			
			return filePath;
		}

		/// <summary>
		/// Throws if the version folder already exists. For example, a second download of version 7
		/// fails here because its folder is already present.
		/// </summary>
		private string CreateDirectory(Update update)
		{
			string path = Program.Executor.GetUpdatePath(update);
			if (Directory.Exists(path))
			{
				throw new Exception();
			}
			Directory.CreateDirectory(path);
			return path;
		}
	}
}
namespace WeltaVan.Logic
{
	/// <summary>
	/// Emails the support addresses the result of an installed update.
	/// </summary>
	public class EmailNotifier
		: IEmailNotifier
	{
		#region Implementation of IEmailNotifier

		public void Notify(int version, bool success)
		{
			Program.PopupNotifier.NotifyWithMessage("Notification by e-mail..");
			string velranexEmail = Program.AdminSettings.VELRANEXSupportEmail;
			string clientSupportEmail = Program.SetupSettings.ClientEmail;
			string siteName = Program.AdminSettings.SiteName;
			string terminal = Program.AdminSettings.Terminal;
			string senderEmail = Program.AdminSettings.OutgoingEmailSettings.UserName;
			string senderPassword = Program.AdminSettings.OutgoingEmailSettings.Password;
			var mm = new System.Net.Mail.MailMessage();
			// A recipient is added only when its setting is non-empty, so either address may be
			// missing from the message.
			if (!string.IsNullOrEmpty(velranexEmail))
			{
				mm.To.Add(velranexEmail);
			}
			if (!string.IsNullOrEmpty(clientSupportEmail))
			{
				mm.To.Add(clientSupportEmail);
			}
			mm.Subject = "VELRANEX Automatic Update";
			mm.From = new System.Net.Mail.MailAddress(Program.AdminSettings.OutgoingEmailSettings.Email);
			// For example, version 5 on site S and terminal T gives "Site: S, terminal: T, update
			// version: 5, result: success.".
			mm.Body = $"Site: {siteName}, terminal: {terminal}, update version: {version}, result: {(success ? "success" : "failed")}.";
			var smtpClient = new SmtpClient()
			{
				EnableSsl = Program.AdminSettings.OutgoingEmailSettings.UseSsl,
				UseDefaultCredentials = false,
				Credentials = new System.Net.NetworkCredential(senderEmail, senderPassword),
				DeliveryMethod = SmtpDeliveryMethod.Network,
				Host = Program.AdminSettings.OutgoingEmailSettings.SmtpServer,
				Port = Program.AdminSettings.OutgoingEmailSettings.Port
			};
			// Both the message and the client are disposed after Send, even when Send throws.
			using (mm)
			using (smtpClient)
			{
				smtpClient.Send(mm);
			}
		}

		#endregion
	}
}
namespace WeltaVan.Logic
{
	/// <summary>
	/// Runs the post-update batch file and reports its exit code.
	/// </summary>
	public class Executor
	{
		/// <summary>
		/// The update argument is not read. The batch is taken from DirectoryToExtractUpdateFiles,
		/// where Installer has just copied the update's files.
		/// </summary>
		public void Execute(Update update)
		{
			ExecuteBatchFile(Program.AdminSettings.DirectoryToExtractUpdateFiles);
		}

		/// <summary>
		/// The folder is named by the version number, so version 7 maps to
		/// DirectoryToDownloadFiles\7. Downloader and Installer both call this method, so they
		/// always agree on the location.
		/// </summary>
		public string GetUpdatePath(Update update)
		{
			var dirName = $"{update.Version}";
			return Path.Combine(Program.AdminSettings.DirectoryToDownloadFiles, dirName);
		}

		private void ExecuteBatchFile(string path)
		{
			string batchFileName = Program.AdminSettings.BatchFileName;
			var updaterFilePath = Path.Combine(path, batchFileName);
			string workingFolderPath = Program.AdminSettings.DirectoryToRunPostUpdateFiles;
			// The working folder is created on demand, so the batch always starts in an existing
			// directory.
			if (!Directory.Exists(workingFolderPath))
			{
				Directory.CreateDirectory(workingFolderPath);
			}

			var process = new Process();
			process.EnableRaisingEvents = true;
			process.StartInfo.FileName = updaterFilePath;
			process.StartInfo.WorkingDirectory = workingFolderPath;
			// Shell execution lets a batch file be started directly by its path.
			process.StartInfo.UseShellExecute = true;
			process.Exited += process_Exited;
			process.Start();
			// Blocks the caller until the batch ends. The Exited handler runs because
			// EnableRaisingEvents is set.
			process.WaitForExit();
		}

		private void process_Exited(object sender, EventArgs e)
		{
			var process = (Process)sender;
			// An exit code of 0 counts as success, and any other value counts as failure.
			bool success = process.ExitCode == 0;
			if (Executed != null)
			{
				Executed(this, new ResultEventArgs { Success = success });
			}
		}

		public event EventHandler<ResultEventArgs> Executed;
	}
}
namespace WeltaVan.Logic
{
	/// <summary>
	/// Ends running processes whose names come from a remote list.
	/// </summary>
	public class Killer
	{
		public void KillApps()
		{
			List<string> apps = GetList();
			if (apps == null)
			{
				// No list url configured means nothing is killed.
				return;
			}
			foreach (string app in apps)
			{
				// GetProcessesByName matches names without the .exe extension and returns every
				// instance, and each one is killed.
				var processes = Process.GetProcessesByName(app);
				foreach (var process in processes)
				{
					process.Kill();
				}
			}
		}

		/// <summary>
		/// Downloads the list to a temp file and reads one process name per line. It returns null
		/// when no url is set.
		/// </summary>
		public List<string> GetList()
		{
			string url = Program.AdminSettings.AppsToKillUrl;
			if (string.IsNullOrEmpty(url))
			{
				return null;
			}
			string tempFile = PathHelper.Temp();
			using (var wc = new WebClient())
			{
				wc.DownloadFile(url, tempFile);
			}
			var list = File.ReadAllLines(tempFile).ToList();
			File.Delete(tempFile);
			return list;
		}
	}
}
namespace WeltaVan.Logic
{
	/// <summary>
	/// Gate that Checker consults before each check.
	/// </summary>
	public class Validator
		: Interfaces.IValidator
	{
		public string AvailableTerminalsUrl
		{
			get { return Properties.AppSettings.Default.AvailableTerminalsUrl; }
		}

		/// <summary>
		/// Always returns true, so Checker never skips a check here.
		/// </summary>
		public bool Validate()
		{
			return true;
		}
	}
}
namespace WeltaVan.Logic
{
	/// <summary>
	/// Chooses updates from local history relative to the current and previous versions in admin
	/// settings.
	/// </summary>
	public class VersionManager
	{
		public bool RollbackToPreviousIsAvailable
		{
			get
			{
				// True only if history holds an entry whose version equals PreviousVersion.
				return Program.History.Updates.Any(u => u.Version == Program.AdminSettings.PreviousVersion);
			}
		}

		public IEnumerable<Update> GetUpdatesForRollback()
		{
			return Program.History.Updates.Where(u => u.Version < Program.AdminSettings.CurrentVersion);
		}

		public void RollbackToPrevious()
		{
			// Does nothing when the previous version is absent from history.
			var previousUpdate = Program.History.Updates.FirstOrDefault(u => u.Version == Program.AdminSettings.PreviousVersion);
			if (previousUpdate != null)
			{
				Program.Installer.Install(previousUpdate);
			}
		}

		public bool UpdateToLatestIsAvailable
		{
			get
			{
				return GetUpdatesForUpdate().Any();
			}
		}

		public IEnumerable<Update> GetUpdatesForUpdate()
		{
			return Program.History.Updates.Where(u => u.Version > Program.AdminSettings.CurrentVersion);
		}

		public void UpdateToLatest()
		{
			// Installs the highest version above the current one. For example, with current
			// version 5 and history holding 4, 6 and 8, version 8 is installed.
			var firstUpdate = GetUpdatesForUpdate().OrderByDescending(u => u.Version).FirstOrDefault();
			if (firstUpdate != null)
			{
				Program.Installer.Install(firstUpdate);
			}
		}
	}
}
namespace WeltaVan.Logic
{
	/// <summary>
	/// Raises Popup events, either once with a message or repeatedly for an update on a timer.
	/// </summary>
	public class PopupNotifier
		: Interfaces.IPopupNotifier
	{
		public PopupNotifier()
		{
			_timer = new Timer() { Interval = Program.AdminSettings.IntervalOfPopupNotification, AutoReset = true };
			_timer.Elapsed += _timer_Elapsed;
		}

		/// <summary>
		/// Resets the counter so that each call starts a new series of popups for this update.
		/// </summary>
		public void StartNotify(Update update)
		{
			_update = update;
			_currentNumberOfPopup = 0;
			_timer.Start();
		}

		public void NotifyWithMessage(string message)
		{
			// The message string is the sender. Nothing is raised when PopupNotificationsCount is
			// zero or negative.
			if (Popup != null && Program.AdminSettings.PopupNotificationsCount>0)
			{
				Popup(message, new EventArgs());
			}
		}

		public void StopNotify()
		{
			_timer.Stop();
		}

		/// <summary>
		/// With a count of 3, ticks 1 to 3 raise Popup with the update as sender, and tick 4 stops
		/// the timer.
		/// </summary>
		private void _timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			if (_currentNumberOfPopup < Program.AdminSettings.PopupNotificationsCount)
			{
				if (Popup != null)
				{
					Popup(_update, new EventArgs());
				}
				_currentNumberOfPopup++;
			}
			else
			{
				_timer.Stop();
			}
		}

		private Timer _timer;
		private Update _update;
		private int _currentNumberOfPopup;
		public event EventHandler Popup;
	}
}
namespace WeltaVan.Logic
{
	/// <summary>
	/// Applies a downloaded update over the working application directory.
	/// </summary>
	public class Installer
	{
		/// <summary>
		/// Stops listed processes first, then copies files so they are not in use, records the
		/// update and runs the batch.
		/// </summary>
		public void Install(Update update)
		{
			Program.Killer.KillApps();
			var updatePath = Program.Executor.GetUpdatePath(update);
			var copyPath = Program.AdminSettings.DirectoryToExtractUpdateFiles;
			CopyDirectoryContent(updatePath, copyPath);
			InstalledUpdate = update;
			Program.Executor.Execute(update);
		}

		private void CopyDirectoryContent(string sourcePath, string destinationPath)
		{
			try
			{
				var directories = Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories);
				foreach (var directory in directories)
				{
					// Maps each path by swapping the prefix. For example, C:\dl\7\bin becomes
					// C:\app\bin when C:\dl\7 is copied to C:\app.
					Directory.CreateDirectory(directory.Replace(sourcePath, destinationPath));
				}
				var filesForCopy = Directory.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories);
				foreach (var file in filesForCopy)
				{
					// The true flag overwrites files already present at the destination.
					File.Copy(file, file.Replace(sourcePath, destinationPath), true);
				}
			}
			catch (Exception)
			{

				throw;
			}
		}

		public Update InstalledUpdate { get; set; }
	}
}
namespace WeltaVan.Logic
{
	/// <summary>
	/// Reads the remote update list and picks the newest entry not yet in local history.
	/// </summary>
	public class UpdateProvider : Interfaces.IUpdateProvider
	{
		/// <summary>
		/// Returns null when no url is set, when no line parses, or when nothing is newer than
		/// history.
		/// </summary>
		public Update GetLastUpdate()
		{
			if (string.IsNullOrEmpty(UpdatesUrl))
			{
				return null;
			}
			string tmpFile = PathHelper.Temp();
			using (var wc = new WebClient())
			{
				wc.DownloadFile(UpdatesUrl, tmpFile);
			}
			var updatesFilesContent = File.ReadAllLines(tmpFile);
			File.Delete(tmpFile);
			List<Update> updates = new List<Update>();
			foreach (var updateFileContent in updatesFilesContent)
			{
				var updateInfo = updateFileContent.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
				if (updateInfo.Length < 2)
				{
					continue;
				}
				// int.Parse throws on a non-numeric version, which fails the whole call.
				updates.Add(new Update { Version = int.Parse(updateInfo[0].Trim()), Url = updateInfo[1] });
			}
			// With an empty history no filter is applied, so the highest listed version is
			// returned.
			var latestLocalUpdate = Program.History.Updates.OrderByDescending(u => u.Version).FirstOrDefault();
			if (latestLocalUpdate != null)
			{
				updates =
					updates.Where(
						u =>
							u.Version > latestLocalUpdate.Version).ToList();
			}
			return updates.OrderByDescending(u => u.Version).FirstOrDefault();
		}

		public string UpdatesUrl
		{
			get { return Program.AdminSettings.CheckForUpdatesPageUrl; }
		}
	}
}
namespace WeltaVan.Logic.WCF
{
	using WeltaVan.Logic.Helpers;
	using System;
	using System.Collections.Generic;
	using System.ServiceModel;
	using System.Threading;

	/// <summary>
	/// One service instance handles the calls, and single concurrency makes them run one at a time.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
	ConcurrencyMode = ConcurrencyMode.Single)]
	public class OpenWindowService : IOpenWindowService
	{
		public void History()
		{
			WindowHelper.Show<HistoryForm>();
		}
		public void AdminSettings()
		{
			// Opens the password form rather than the settings form directly.
			WindowHelper.Show<PasswordForm>();
		}
	}
}
