/*
 * Lists the updates kept by Program.History and lets the user install the selected one, update to
 * the latest, roll back to the previous version, or open the selected update's folder. The form
 * subscribes to History.Refreshed when it is built, and FillData re-reads the list and the two
 * availability flags on load and on every refresh, so the buttons follow the version manager's
 * state. Each install, update or rollback asks for a Yes/No confirmation first.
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
	public class HistoryForm : Form
	{
		private ListBox lbUpdates;
		private Button btnCancel;
		private Button btnOpenInExplorer;
		private Button btnUpdate;
		private Button btnRollbackToPrevious;
		private Button btnUpdateToLatest;

		private IContainer components = null;

		public HistoryForm()
		{
			InitializeComponent();
			Program.History.Refreshed += History_Refreshed;
		}

		private void History_Refreshed(object sender, EventArgs e)
		{
			FillData();
		}

		private void FillData()
		{
			// Controls may only be touched on the thread that created them, so a call from another
			// thread re-enters through BeginInvoke and returns. It must not wait: the UI thread may
			// be waiting in an install for the handler that raised Refreshed.
			if (InvokeRequired)
			{
				BeginInvoke(new MethodInvoker(FillData));
				return;
			}

			// Rebinding on each refresh replaces the whole list, so the current selection may be
			// lost after an install.
			lbUpdates.DataSource = Program.History.Updates;
			// Both flags are read again on each call, so the buttons reflect the versions as they
			// stand after the last refresh.
			btnRollbackToPrevious.Enabled = Program.VersionManager.RollbackToPreviousIsAvailable;
			btnUpdateToLatest.Enabled = Program.VersionManager.UpdateToLatestIsAvailable;
		}

		protected override void OnLoad(EventArgs e)
		{
			FillData();

			base.OnLoad(e);
		}

		private void btnOpenInExplorer_Click(object sender, EventArgs e)
		{
			// SelectedItem is null when nothing is selected, and the cast gives null for a
			// non-Update item, so the click does nothing in either case.
			var update = lbUpdates.SelectedItem as Update;
			if (update != null)
			{
				// The executor maps the update to its folder on disk, and PathHelper opens that
				// path.
				var path = Program.Executor.GetUpdatePath(update);
				PathHelper.Open(path);
			}
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void btnUpdate_Click(object sender, EventArgs e)
		{
			var update = lbUpdates.SelectedItem as Update;
			if (update != null)
			{
				if (MessageBox.Show(AppSettings.Default.UpdateToSelectedVersionQuestion, "Update", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					// Install runs synchronously on the UI thread, so the form is unresponsive
					// until it returns.
					Program.Installer.Install(update);
				}
			}
		}

		private void btnUpdateToLatest_Click(object sender, EventArgs e)
		{
			if (MessageBox.Show(AppSettings.Default.UpdateToLatestVersionQuestion, "Update", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				Program.VersionManager.UpdateToLatest();
			}
		}

		private void btnRollbackToPrevious_Click(object sender, EventArgs e)
		{
			if (MessageBox.Show(AppSettings.Default.RollbackToPreviousVersionQuestion, "Rollback", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				Program.VersionManager.RollbackToPrevious();
			}
		}

		private void lbUpdates_SelectedIndexChanged(object sender, EventArgs e)
		{
			var update = lbUpdates.SelectedItem as Update;
			// The Install button is enabled only while an Update is selected.
			btnUpdate.Enabled = update != null;
		}

		#region Windows Form Designer generated code

		protected override void Dispose(bool disposing)
		{
			// A closed form must not be refreshed by later installs.
			Program.History.Refreshed -= History_Refreshed;
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HistoryForm));
            this.lbUpdates = new System.Windows.Forms.ListBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOpenInExplorer = new System.Windows.Forms.Button();
            this.btnUpdate = new System.Windows.Forms.Button();
            this.btnRollbackToPrevious = new System.Windows.Forms.Button();
            this.btnUpdateToLatest = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lbUpdates
            // 
            this.lbUpdates.FormattingEnabled = true;
            this.lbUpdates.Location = new System.Drawing.Point(12, 12);
            this.lbUpdates.MultiColumn = true;
            this.lbUpdates.Name = "lbUpdates";
            this.lbUpdates.Size = new System.Drawing.Size(363, 329);
            this.lbUpdates.TabIndex = 0;
            this.lbUpdates.SelectedIndexChanged += new System.EventHandler(this.lbUpdates_SelectedIndexChanged);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(300, 376);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Close";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOpenInExplorer
            // 
            this.btnOpenInExplorer.Location = new System.Drawing.Point(137, 347);
            this.btnOpenInExplorer.Name = "btnOpenInExplorer";
            this.btnOpenInExplorer.Size = new System.Drawing.Size(119, 23);
            this.btnOpenInExplorer.TabIndex = 3;
            this.btnOpenInExplorer.Text = "Open in Explorer";
            this.btnOpenInExplorer.UseVisualStyleBackColor = true;
            this.btnOpenInExplorer.Click += new System.EventHandler(this.btnOpenInExplorer_Click);
            // 
            // btnUpdate
            // 
            this.btnUpdate.Location = new System.Drawing.Point(12, 347);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new System.Drawing.Size(119, 23);
            this.btnUpdate.TabIndex = 4;
            this.btnUpdate.Text = "Install";
            this.btnUpdate.UseVisualStyleBackColor = true;
            this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
            // 
            // btnRollbackToPrevious
            // 
            this.btnRollbackToPrevious.Location = new System.Drawing.Point(12, 376);
            this.btnRollbackToPrevious.Name = "btnRollbackToPrevious";
            this.btnRollbackToPrevious.Size = new System.Drawing.Size(119, 23);
            this.btnRollbackToPrevious.TabIndex = 5;
            this.btnRollbackToPrevious.Text = "Rollback to previous";
            this.btnRollbackToPrevious.UseVisualStyleBackColor = true;
            this.btnRollbackToPrevious.Click += new System.EventHandler(this.btnRollbackToPrevious_Click);
            // 
            // btnUpdateToLatest
            // 
            this.btnUpdateToLatest.Location = new System.Drawing.Point(137, 376);
            this.btnUpdateToLatest.Name = "btnUpdateToLatest";
            this.btnUpdateToLatest.Size = new System.Drawing.Size(119, 23);
            this.btnUpdateToLatest.TabIndex = 6;
            this.btnUpdateToLatest.Text = "Update to latest";
            this.btnUpdateToLatest.UseVisualStyleBackColor = true;
            this.btnUpdateToLatest.Click += new System.EventHandler(this.btnUpdateToLatest_Click);
            // 
            // HistoryForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(387, 415);
            this.Controls.Add(this.btnUpdateToLatest);
            this.Controls.Add(this.btnRollbackToPrevious);
            this.Controls.Add(this.btnUpdate);
            this.Controls.Add(this.btnOpenInExplorer);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lbUpdates);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "HistoryForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "History";
            this.ResumeLayout(false);

		}
		#endregion
	}
}
