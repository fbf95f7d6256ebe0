/*
 * Dialog that asks for the path of a console utility whose file name must end with an expected
 * executable name. Browse fills the text box from a file picker. When the dialog closes with OK,
 * the closing handler checks the trimmed path. If the check fails, it cancels the close, shows a
 * warning and puts focus back in the text box. Any other close skips the check.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace JALMENIA.SourceControl
{
	/// <summary>
	/// Summary description for SettingsForm.
	/// </summary>
	public class SettingsForm : System.Windows.Forms.Form
	{

        /// <summary>
        /// Set only by the one-argument constructor. It is matched case-insensitively against the
        /// end of the entered path and is the picker's starting file name.
        /// </summary>
        private readonly string DesiredExe;

        #region WindowsFormsDesigner generated code 
        private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonOk;
		public System.Windows.Forms.TextBox textExe;
		private System.Windows.Forms.Button buttonBrowse;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label labelExe;

		protected override void Dispose(bool disposing)
		{ 
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOk = new System.Windows.Forms.Button();
            this.textExe = new System.Windows.Forms.TextBox();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.labelExe = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(335, 157);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 102;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonOk
            // 
            this.buttonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOk.Location = new System.Drawing.Point(254, 157);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(75, 23);
            this.buttonOk.TabIndex = 101;
            this.buttonOk.Text = "OK";
            this.buttonOk.UseVisualStyleBackColor = true;
            // 
            // textExe
            // 
            this.textExe.Location = new System.Drawing.Point(28, 57);
            this.textExe.Name = "textExe";
            this.textExe.Size = new System.Drawing.Size(301, 21);
            this.textExe.TabIndex = 1;
            // 
            // buttonBrowse
            // 
            this.buttonBrowse.Location = new System.Drawing.Point(335, 55);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new System.Drawing.Size(75, 23);
            this.buttonBrowse.TabIndex = 2;
            this.buttonBrowse.Text = "&Browse...";
            this.buttonBrowse.UseVisualStyleBackColor = true;
            // 
            // labelExe
            // 
            this.labelExe.AutoSize = true;
            this.labelExe.Location = new System.Drawing.Point(25, 41);
            this.labelExe.Name = "labelExe";
            this.labelExe.Size = new System.Drawing.Size(126, 13);
            this.labelExe.TabIndex = 0;
            this.labelExe.Text = "Console utility path";
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label1.Location = new System.Drawing.Point(-2, 144);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(432, 2);
            this.label1.TabIndex = 103;
            // 
            // SettingsForm
            // 
            this.AcceptButton = this.buttonOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(422, 192);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textExe);
            this.Controls.Add(this.labelExe);
            this.Controls.Add(this.buttonBrowse);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.buttonCancel);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion


		public SettingsForm()
		{
			InitializeComponent();
            // Handlers are attached after InitializeComponent, since the controls they hook are
            // created there.
            LinkHandlers();
		}

        public SettingsForm(string desiredExe) : this()
        {
            this.DesiredExe = desiredExe;
        }

        private void LinkHandlers()
        {
            this.buttonBrowse.Click += new EventHandler(buttonBrowse_Click);
            this.FormClosing += new FormClosingEventHandler(SettingsForm_FormClosing);
        }

        private void SettingsForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult != DialogResult.OK)
                return;
            // Spaces and double quotes are stripped from both ends, so a quoted, pasted path still
            // passes both checks.
            string exe = textExe.Text.Trim(new char[] { ' ', '"' });
            string error;
            if (!exe.EndsWith(DesiredExe, StringComparison.OrdinalIgnoreCase))
                error = string.Format("The {0} was not found at specified path. Please specify the correct path.", DesiredExe);
            else if (!File.Exists(exe))
                error = String.Format("File '{0}' does not exist.", exe);
            else
                return;
            // Cancelling keeps the dialog open so the user can correct the path.
            e.Cancel = true;
            MessageBox.Show(error, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            this.textExe.Focus();
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog od = new OpenFileDialog())
            {
                od.Filter = "Executable files (*.exe)|*.exe|All files(*.*)|*.*";
                od.FilterIndex = 0;
                od.FileName = DesiredExe;
                try
                {
                    // GetDirectoryName throws on an empty or invalid path, and the picker then
                    // starts in Program Files.
                    od.InitialDirectory = Path.GetDirectoryName(this.textExe.Text);
                }
                catch
                {
                    od.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                }
                if (od.ShowDialog() != DialogResult.OK)
                    return;
                this.textExe.Text = od.FileName;
            }
        }
        
    }
}
