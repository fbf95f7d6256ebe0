/*
 * Adds a Proxy group box to the shared console-utility settings dialog and fills that group from
 * the registry. The form's constructor places a ProxyControl under the inherited controls and
 * makes the client area taller to fit it. The proxy boxes stay empty until the owner calls
 * LoadSettings. ProxyControl builds its own check box and five labelled text boxes and exposes
 * them as public read-only fields, which is how the form writes into them.
 */
namespace JALMENIA.SourceControl.SVN
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    using JALMENIA.SourceControl.Gui;

    /// <summary>
    /// The console-utility dialog with the proxy settings below the svn.exe path.
    /// </summary>
    internal class SvnSettingsForm : SettingsForm
    {
        public readonly ProxyControl proxyControl = new ProxyControl();

        public SvnSettingsForm(string desiredExe) : base(desiredExe)
        {
            // The fixed position puts the group under the inherited controls. The height added
            // below is the group's 160 pixels, set when the field was initialised, plus a 10-pixel
            // margin.
            this.proxyControl.Location = new Point(28, 88);
            this.Controls.Add(this.proxyControl);
            this.ClientSize = new Size(this.ClientSize.Width, this.ClientSize.Height + this.proxyControl.Height + 10);
        }

        /// <summary>
        /// Fills the proxy controls from the values ShowSettingsForm saves under
        /// registryKey + "\Subversion".
        /// </summary>
        public void LoadSettings(string registryKey)
        {
            string commonPath = registryKey + @"\Subversion";
            // EnableProxy is stored as text. "true" in any case checks the box; a missing value,
            // read as the empty default, or any other text leaves it cleared.
            this.proxyControl.EnableProxy.Checked = string.Compare(RegistryWork.GetStringValue(commonPath, "EnableProxy", string.Empty), "true", true) == 0;
            this.proxyControl.Server.Text = RegistryWork.GetStringValue(commonPath, "ProxyServer", string.Empty);
            this.proxyControl.Port.Text = RegistryWork.GetStringValue(commonPath, "Port", string.Empty);
            this.proxyControl.User.Text = RegistryWork.GetStringValue(commonPath, "Username", string.Empty);
            this.proxyControl.Password.Text = RegistryWork.GetStringValue(commonPath, "Password", string.Empty);
            this.proxyControl.Exceptions.Text = RegistryWork.GetStringValue(commonPath, "Exceptions", string.Empty);
        }
    }

    /// <summary>
    /// Proxy server, port, credentials and exceptions, each a labelled text box.
    /// </summary>
    internal class ProxyControl : GroupBox
    {
        /// <summary>
        /// The owning form reads and fills these controls directly. The references are fixed, but
        /// the controls' contents are not.
        /// </summary>
        public readonly CheckBox EnableProxy = new CheckBox();
        public readonly TextBox Server;
        public readonly TextBox Port;
        public readonly TextBox User;
        public readonly TextBox Password;
        public readonly TextBox Exceptions;

        public ProxyControl()
        {
            this.Text = "Proxy";
            this.Size = new Size(382, 160);
            this.EnableProxy.Text = "&Use a proxy server";
            this.EnableProxy.Location = new Point(10, 18);
            this.EnableProxy.Size = new Size(200, 17);
            this.Controls.Add(this.EnableProxy);
            this.Server = this.AddTextBox("&Server", 40);
            this.Port = this.AddTextBox("P&ort", 63);
            this.User = this.AddTextBox("User&name", 86);
            this.Password = this.AddTextBox("Pass&word", 109);
            // Only the display is masked; Text still returns the plain password.
            this.Password.PasswordChar = '*';
            this.Exceptions = this.AddTextBox("&Exceptions", 132);
        }

        /// <summary>
        /// Puts a caption label and a 275-pixel text box on one row at the given top and returns
        /// the box. The label sits 3 pixels lower so it lines up with the text. The constructor
        /// spaces its rows 23 pixels apart, from 40 to 132.
        /// </summary>
        private TextBox AddTextBox(string caption, int top)
        {
            Label label = new Label();
            label.Text = caption;
            label.Location = new Point(10, top + 3);
            label.AutoSize = true;
            TextBox text = new TextBox();
            text.Location = new Point(95, top);
            text.Size = new Size(275, 21);
            this.Controls.Add(label);
            this.Controls.Add(text);
            return text;
        }
    }
}
