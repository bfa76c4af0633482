/*
 * Loads the stored admin settings into a property grid for editing. On Save it hands the edited
 * object to Program.AdminSettings and closes; any new password is replaced by its hash first.
 * Cancel closes without storing, so grid edits are dropped.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using WeltaVan.Logic.Helpers;
using WeltaVan.Logic.Settings;

namespace WeltaVan
{
	/// <summary>
	/// Edits a fresh copy of the admin settings; Save stores it through Program.AdminSettings.
	/// </summary>
	public class AdminSettingsForm : Form
	{
		private PropertyGrid propertyGrid;
		private Label lblNewPassword;
		private TextBox txtNewPassword;
		private Button btnSave;
		private Button btnCancel;

		private IContainer components = null;

		public AdminSettingsForm()
		{
			InitializeComponent();
			propertyGrid.SelectedObject = Settings.Deserialize<AdminSettings>();
		}

		private void btnSave_Click(object sender, EventArgs e)
		{
			var settings = (AdminSettings) propertyGrid.SelectedObject;
			// Password.Match compares hashes, so only the hash of a new password is stored; an
			// empty box keeps the old one.
			if (txtNewPassword.Text.Length > 0)
			{
				settings.Password = Password.Hash(txtNewPassword.Text);
			}
			// The window tests read the values back through Settings.Deserialize right after Save,
			// so this assignment is what makes the edits stored.
			Program.AdminSettings = settings;
			Close();
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			Close();
		}

		#region Windows Form Designer generated code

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
            this.propertyGrid = new System.Windows.Forms.PropertyGrid();
            this.lblNewPassword = new System.Windows.Forms.Label();
            this.txtNewPassword = new System.Windows.Forms.TextBox();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // propertyGrid
            // 
            this.propertyGrid.Location = new System.Drawing.Point(12, 12);
            this.propertyGrid.Name = "propertyGrid";
            this.propertyGrid.Size = new System.Drawing.Size(460, 400);
            this.propertyGrid.TabIndex = 0;
            // 
            // lblNewPassword
            // 
            this.lblNewPassword.Location = new System.Drawing.Point(12, 421);
            this.lblNewPassword.Name = "lblNewPassword";
            this.lblNewPassword.Size = new System.Drawing.Size(130, 20);
            this.lblNewPassword.Text = "New admin password:";
            // 
            // txtNewPassword
            // 
            this.txtNewPassword.Location = new System.Drawing.Point(148, 418);
            this.txtNewPassword.Name = "txtNewPassword";
            this.txtNewPassword.PasswordChar = '*';
            this.txtNewPassword.Size = new System.Drawing.Size(324, 20);
            this.txtNewPassword.TabIndex = 1;
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(316, 450);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 2;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(397, 450);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // AdminSettingsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(484, 485);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.txtNewPassword);
            this.Controls.Add(this.lblNewPassword);
            this.Controls.Add(this.propertyGrid);
            this.MaximizeBox = false;
            this.Name = "AdminSettingsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Admin settings";
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}
}
