/*
 * Opens each settings, password, history and web-page window through the tray or
 * OpenWindowService, drives its controls by name on the UI thread, and checks what is stored
 * afterwards. Message boxes are answered and counted through Answering. Web pages go to a fake
 * browser script named in the BROWSER variable.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using WeltaVan.Logic.Helpers;
using WeltaVan.Logic.Settings;
using WeltaVan.Logic.WCF;
using Xunit;
using static WeltaVan.Tests.TestEnv;

namespace WeltaVan.Tests
{
	public class WindowTests
	{
		[Fact]
		public void AdminSettingsSaveEveryValueAndAHashOfANewPassword()
		{
			NewFolder();
			Ui(() => Program.MainTray.OnAdminSettings(null, EventArgs.Empty));
			Ui(() =>
			{
				var form = Application.OpenForms["AdminSettingsForm"];
				// The grid's object is what Save stores, so changing it stands in for typing into
				// the grid.
				var edited = (AdminSettings) Control<PropertyGrid>(form, "propertyGrid").SelectedObject;
				edited.SiteName = "Site 9";
				// Port sits inside the expandable OutgoingEmailSettings and must survive saving as
				// well.
				edited.OutgoingEmailSettings.Port = 2525;
				Control<TextBox>(form, "txtNewPassword").Text = "pw";
				Control<Button>(form, "btnSave").PerformClick();
			});
			Assert.Null(OpenForm("AdminSettingsForm"));
			var saved = Settings.Deserialize<AdminSettings>();
			Assert.Equal("Site 9", saved.SiteName);
			Assert.Equal(2525, saved.OutgoingEmailSettings.Port);
			Assert.Equal(Password.Hash("pw"), saved.Password);
			// Match must accept the plain password against the stored hash.
			Assert.True(Password.Match("pw"));

			// An empty password box keeps the password.
			Ui(() => Program.MainTray.OnAdminSettings(null, EventArgs.Empty));
			Ui(() => Control<Button>(Application.OpenForms["AdminSettingsForm"], "btnSave").PerformClick());
			Assert.Equal(Password.Hash("pw"), Settings.Deserialize<AdminSettings>().Password);
		}

		[Fact]
		public void SetupSettingsSave()
		{
			NewFolder();
			Ui(() => Program.MainTray.OnSetupSettings(null, EventArgs.Empty));
			Ui(() =>
			{
				var form = Application.OpenForms["SetupSettingsForm"];
				((SetupSettings) Control<PropertyGrid>(form, "propertyGrid").SelectedObject).ClientEmail = "new@localhost";
				Control<Button>(form, "btnSave").PerformClick();
			});
			Assert.Null(OpenForm("SetupSettingsForm"));
			Assert.Equal("new@localhost", Settings.Deserialize<SetupSettings>().ClientEmail);
			Assert.Equal("new@localhost", Program.SetupSettings.ClientEmail);
		}

		[Fact]
		public void PasswordWindowOpensAdminSettingsOnlyForTheRightPassword()
		{
			var settings = NewFolder();
			settings.Password = Password.Hash("pw");
			Program.AdminSettings = settings;
			// The service shows the password window first, not admin settings directly.
			new OpenWindowService().AdminSettings();
			var form = OpenForm("PasswordForm");
			// Both a wrong and an empty password must give exactly one error box and leave only
			// the password window open.
			foreach (string wrong in new[] { "bad", "" })
			{
				Ui(() => Control<TextBox>(form, "txtPassword").Text = wrong);
				Assert.Single(Answering(DialogResult.OK, () => Control<Button>(form, "btnOk").PerformClick()));
				Assert.NotNull(OpenForm("PasswordForm"));
				Assert.Null(OpenForm("AdminSettingsForm"));
			}

			Ui(() => Control<TextBox>(form, "txtPassword").Text = "pw");
			// The right password raises no box, closes the password window and leaves admin
			// settings open; the last line closes that window.
			Assert.Empty(Answering(DialogResult.OK, () => Control<Button>(form, "btnOk").PerformClick()));
			Assert.Null(OpenForm("PasswordForm"));
			Ui(() => Application.OpenForms["AdminSettingsForm"].Close());
		}

		[Fact]
		public void HistoryWindowListsVersionsAndIsNotRefreshedAfterItCloses()
		{
			NewFolder();
			Downloaded(100, 101, 102);
			new OpenWindowService().History();
			var form = OpenForm("HistoryForm");
			// Each entry pairs a version with its role relative to PreviousVersion 100 and
			// CurrentVersion 101 from NewFolder.
			Assert.Equal(new[] { "100 Old version", "101 Current version", "102 New version" },
				Ui(() => Control<ListBox>(form, "lbUpdates").Items.Cast<object>().Select(i => i.ToString()).ToArray()));
			Assert.True(Ui(() => Control<Button>(form, "btnRollbackToPrevious").Enabled));
			Assert.True(Ui(() => Control<Button>(form, "btnUpdateToLatest").Enabled));

			Ui(() => form.Close());
			// A refresh after the window closed must not throw; the test passes if this call
			// returns.
			Program.History.NotifyRefreshed();
		}

		[Fact]
		public void WebPagesOpenWithTheDesktopsHandlerAndAnEmptyUrlIsRefused()
		{
			var settings = NewFolder();
			string opened = Path.Combine(Dir, "opened.txt");
			File.WriteAllText(Path.Combine(Dir, "browser.sh"), "#!/bin/sh\necho \"$@\" > \"" + opened + "\"\n");
			Process.Start("chmod", "+x \"" + Path.Combine(Dir, "browser.sh") + "\"").WaitForExit();
			// BROWSER points the page opener at a script that writes its arguments to opened.txt.
			Environment.SetEnvironmentVariable("BROWSER", Path.Combine(Dir, "browser.sh"));
			settings.CheckForUpdatesPageUrl = "http://localhost:8000/updates.txt";
			settings.LatestUpdatePageUrl = "";
			Program.AdminSettings = settings;

			// Version history opens CheckForUpdatesPageUrl without showing any message box.
			Assert.Empty(Answering(DialogResult.OK, () => Program.MainTray.OnVersionHistory(null, EventArgs.Empty)));
			Assert.True(WaitFor(() => File.Exists(opened)));
			Assert.Equal("http://localhost:8000/updates.txt", File.ReadAllText(opened).Trim());
			// An empty LatestUpdatePageUrl is refused with a single box captioned Error.
			Assert.Equal(new[] { "Error" }, Answering(DialogResult.OK, () => Program.MainTray.OnAboutLatestUpdate(null, EventArgs.Empty)));
		}
	}
}
