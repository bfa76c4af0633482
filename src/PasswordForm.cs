/*
 * Checks the typed text with Password.Match. A match closes this window and opens the admin
 * settings window through WindowHelper; anything else shows an error box. AcceptButton and
 * CancelButton let Enter and Escape act as OK and Cancel.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using WeltaVan.Logic.Helpers;

namespace WeltaVan
{
	/// <summary>
	/// Asks for the admin password before Admin settings open.
	/// </summary>
	public class PasswordForm : Form
	{
		private TextBox txtPassword;
		private Button btnOk;
		private Button btnCancel;

		private IContainer components = null;

		public PasswordForm()
		{
			InitializeComponent();
		}

		private void btnOk_Click(object sender, EventArgs e)
		{
			// The form stays open after a wrong password, so the user can try again.
			if (Password.Match(txtPassword.Text))
			{
				Close();
				WindowHelper.Show<AdminSettingsForm>();
			}
			else
			{
				// An empty box goes through the same check; the window test expects exactly one
				// error box for it, as for a wrong password.
				MessageBox.Show("Wrong password.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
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
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(12, 12);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(260, 20);
            this.txtPassword.TabIndex = 0;
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(116, 42);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 1;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(197, 42);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // PasswordForm
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(284, 77);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.txtPassword);
            this.MaximizeBox = false;
            this.Name = "PasswordForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Admin password";
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}
}
