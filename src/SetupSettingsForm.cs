/*
 * Shows the stored setup settings in a property grid. Save hands the edited object to
 * Program.SetupSettings and closes; Cancel only closes. With no separate password field, every
 * value is edited in the grid itself.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using WeltaVan.Logic.Helpers;
using WeltaVan.Logic.Settings;

namespace WeltaVan
{
	/// <summary>
	/// Edits a fresh copy of the setup settings; Save stores it through Program.SetupSettings.
	/// </summary>
	public class SetupSettingsForm : Form
	{
		private PropertyGrid propertyGrid;
		private Button btnSave;
		private Button btnCancel;

		private IContainer components = null;

		public SetupSettingsForm()
		{
			InitializeComponent();
			propertyGrid.SelectedObject = Settings.Deserialize<SetupSettings>();
		}

		private void btnSave_Click(object sender, EventArgs e)
		{
			// The cast holds because the constructor set SelectedObject to a SetupSettings.
			Program.SetupSettings = (SetupSettings) propertyGrid.SelectedObject;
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
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // propertyGrid
            // 
            this.propertyGrid.Location = new System.Drawing.Point(12, 12);
            this.propertyGrid.Name = "propertyGrid";
            this.propertyGrid.Size = new System.Drawing.Size(360, 160);
            this.propertyGrid.TabIndex = 0;
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(216, 180);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 1;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(297, 180);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // SetupSettingsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 215);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.propertyGrid);
            this.MaximizeBox = false;
            this.Name = "SetupSettingsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Setup settings";
            this.ResumeLayout(false);

		}
		#endregion
	}
}
