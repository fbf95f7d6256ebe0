/*
 * A WinForms control that collects a server name, path, port and protocol and shows a live URL
 * preview built from them. The constructor lays out the controls, fills the preview once, then
 * wires change events so each edit recomputes it. While the input fails validation, the preview
 * shows the error message in place of a URL.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace JALMENIA.SourceControl.TFS
{
	internal class SettingsPanel : UserControl
	{
		#region Nested Controls

		internal RadioButton radioHttps;
		internal RadioButton radioHttp;
		internal TextBox textPort;
		internal TextBox textServer;
		internal GroupBox groupParams;
		public Panel Panel;
		internal TextBox textPath;

		#endregion

		private TextBox textPreview;
		private IContainer components;		
		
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
			Panel = new System.Windows.Forms.Panel();
			textPreview = new System.Windows.Forms.TextBox();
			groupParams = new System.Windows.Forms.GroupBox();
			textPath = new System.Windows.Forms.TextBox();
			radioHttps = new System.Windows.Forms.RadioButton();
			radioHttp = new System.Windows.Forms.RadioButton();
			textServer = new System.Windows.Forms.TextBox();
			textPort = new System.Windows.Forms.TextBox();
			System.Windows.Forms.Label labelProtocol = new Label();
			System.Windows.Forms.Label labelPort = new Label();
			System.Windows.Forms.Label labelServerName = new Label();
			System.Windows.Forms.Label labelPath = new Label();
			System.Windows.Forms.Label labelPreview = new Label();

			Panel.SuspendLayout();
			this.groupParams.SuspendLayout();
			this.SuspendLayout();
			// labelProtocol
			labelProtocol.AutoSize = true;
			labelProtocol.Location = new System.Drawing.Point(11, 116);
			labelProtocol.Name = "labelProtocol";
			labelProtocol.Size = new System.Drawing.Size(50, 13);
			labelProtocol.TabIndex = 7;
			labelProtocol.Text = "&Protocol:";
			// labelPort
			labelPort.AutoSize = true;
			labelPort.Location = new System.Drawing.Point(11, 90);
			labelPort.Name = "labelPort";
			labelPort.Size = new System.Drawing.Size(70, 13);
			labelPort.TabIndex = 5;
			labelPort.Text = "Port &number:";
			// labelServerName
			labelServerName.AutoSize = true;
			labelServerName.Location = new System.Drawing.Point(11, 23);
			labelServerName.Name = "labelServerName";
			labelServerName.Size = new System.Drawing.Size(72, 13);
			labelServerName.TabIndex = 1;
			labelServerName.Text = "&Server name:";
			// labelPath
			labelPath.AutoSize = true;
			labelPath.Location = new System.Drawing.Point(11, 64);
			labelPath.Name = "labelPath";
			labelPath.Size = new System.Drawing.Size(33, 13);
			labelPath.TabIndex = 3;
			labelPath.Text = "Pat&h:";
			// labelPreview
			labelPreview.AutoSize = true;
			labelPreview.Location = new System.Drawing.Point(11, 161);
			labelPreview.Name = "labelPreview";
			labelPreview.Size = new System.Drawing.Size(49, 13);
			labelPreview.TabIndex = 10;
			labelPreview.Text = "P&review:";
			// Panel
			Panel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			Panel.Controls.Add(labelPreview);
			Panel.Controls.Add(this.textPreview);
			Panel.Controls.Add(this.groupParams);
			Panel.Location = new System.Drawing.Point(12, 74);
			Panel.Name = "Panel";
			Panel.Size = new System.Drawing.Size(404, 200);
			Panel.TabIndex = 5;
			// textPreview
			this.textPreview.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.textPreview.Location = new System.Drawing.Point(88, 158);
			this.textPreview.Name = "textPreview";
			this.textPreview.ReadOnly = true;
			this.textPreview.Size = new System.Drawing.Size(297, 21);
			this.textPreview.TabIndex = 11;
			// groupParams
			this.groupParams.Controls.Add(this.textPath);
			this.groupParams.Controls.Add(labelPath);
			this.groupParams.Controls.Add(this.radioHttps);
			this.groupParams.Controls.Add(labelServerName);
			this.groupParams.Controls.Add(this.radioHttp);
			this.groupParams.Controls.Add(this.textServer);
			this.groupParams.Controls.Add(labelProtocol);
			this.groupParams.Controls.Add(this.textPort);
			this.groupParams.Controls.Add(labelPort);
			this.groupParams.Location = new System.Drawing.Point(0, 0);
			this.groupParams.Name = "groupParams";
			this.groupParams.Size = new System.Drawing.Size(401, 149);
			this.groupParams.TabIndex = 1;
			this.groupParams.TabStop = false;
			this.groupParams.Text = "Connection Details";
			// textPath
			this.textPath.Location = new System.Drawing.Point(88, 61);
			this.textPath.Name = "textPath";
			this.textPath.Size = new System.Drawing.Size(297, 21);
			this.textPath.TabIndex = 4;
			// radioHttps
			this.radioHttps.AutoSize = true;
			this.radioHttps.Location = new System.Drawing.Point(145, 114);
			this.radioHttps.Name = "radioHttps";
			this.radioHttps.Size = new System.Drawing.Size(56, 17);
			this.radioHttps.TabIndex = 9;
			this.radioHttps.TabStop = true;
			this.radioHttps.Text = "HTTPS";
			this.radioHttps.UseVisualStyleBackColor = true;
			// radioHttp 
			this.radioHttp.AutoSize = true;
			this.radioHttp.Checked = true;
			this.radioHttp.Location = new System.Drawing.Point(88, 114);
			this.radioHttp.Name = "radioHttp";
			this.radioHttp.Size = new System.Drawing.Size(50, 17);
			this.radioHttp.TabIndex = 8;
			this.radioHttp.TabStop = true;
			this.radioHttp.Text = "HTTP";
			this.radioHttp.UseVisualStyleBackColor = true;
			// textServer
			this.textServer.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.textServer.Location = new System.Drawing.Point(88, 20);
			this.textServer.Name = "textServer";
			this.textServer.Size = new System.Drawing.Size(297, 21);
			this.textServer.TabIndex = 2;
			// textPort
			this.textPort.Location = new System.Drawing.Point(88, 87);
			this.textPort.Name = "textPort";
			this.textPort.Size = new System.Drawing.Size(45, 21);
			this.textPort.TabIndex = 6;
			this.textPort.Text = "8080";
			// SettingsPanel
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(Panel);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.Name = "SettingsPanel";
			this.Size = new System.Drawing.Size(523, 395);			
			Panel.ResumeLayout(false);
			Panel.PerformLayout();
			this.groupParams.ResumeLayout(false);
			this.groupParams.PerformLayout();
			this.ResumeLayout(false);
		}

		public SettingsPanel()
		{ 			
			InitializeComponent();
			// Runs before the handlers are attached; with the default port 8080 and an empty
			// server, it shows "Server name cannot be empty."
			textPreview.Text = GetPreview();
			LinkHandlers();
		}

		private void LinkHandlers()
		{
			this.textPort.TextChanged += new EventHandler(serverUrl_Changed);
			this.textServer.TextChanged += new EventHandler(serverUrl_Changed);
			this.textPath.TextChanged += new EventHandler(serverUrl_Changed);
			// Only the HTTP button is hooked, but checking HTTPS unchecks it, which still raises
			// this event.
			this.radioHttp.CheckedChanged += new EventHandler(serverUrl_Changed);
		}

		private void serverUrl_Changed(object sender, EventArgs e)
		{
			this.textPreview.Text = GetPreview();
		}

		internal string GetPreview()
		{
			string validationResult = ValidateInputData();
			if (!String.IsNullOrEmpty(validationResult))
				return validationResult;

			string port = this.textPort.Text;
			string server = this.textServer.Text;
			string protocol = this.radioHttp.Checked ? "http" : "https";
			string repositoryPath = this.textPath.Text.Replace('\\', '/');

			string url = string.Format("{0}://{1}:{2}/{3}", protocol, server, port, repositoryPath);

			return url;
		}

		/// <summary>
		/// Validates data input. Returns an error message if input data is incorrect.
		/// If input data is correct returns string.Empty.
		/// </summary>		
		internal string ValidateInputData()
		{
			string shortServerName = this.textServer.Text;
			if (String.IsNullOrEmpty(shortServerName))
			{
				return "Server name cannot be empty.";
			}
			else if (shortServerName.IndexOfAny(new char[] { '\\', ':' }) >= 0)
			{
				return "Invalid server name.";
			}
			int portGuess;
			// The port only has to parse as an Int32; its range is not checked here.
			if (!Int32.TryParse(this.textPort.Text, out portGuess))
			{
				return "Invalid port number.";
			}
			return String.Empty;
		}

	}	
}
