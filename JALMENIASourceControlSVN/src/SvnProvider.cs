/*
 * Implements a Subversion source-control provider on top of BaseSourceControl. The constructor
 * builds a WinForms connection panel, and its controls hold all connection state: protocol,
 * server, port, login and password. Properties read that state back by looking controls up by
 * name. LongServerName joins protocol, server and port into a base URL, and GetFullPath puts that
 * URL in front of repository paths before each call to the SvnClient instance. The client reports
 * failures through an out error string, which this class turns into SCResult errors. Tool and
 * proxy settings are kept in the registry, connection parameters go to and from XML attributes
 * with the password protected for the current Windows user, and labels are made as copies under a
 * tags folder.
 */
namespace JALMENIA.SourceControl.SVN
{
	#region using

	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.IO;
	using System.Security.Cryptography;
	using System.Text;
	using System.Windows.Forms;
	using System.Xml;

	using JALMENIA.SourceControl.Gui;
	using Workers;

	#endregion

	/// <summary>
	/// Subversion Server
	/// </summary>
	public class SvnProvider : BaseSourceControl
	{
		public override string ProviderName
		{
			get
			{
				// A fixed display name that does not depend on any connection setting.
				return "Subversion Server";
			}
		}	

		/// <summary>
		/// Holds the root found by the last GetRoot call and is exposed through RootRepositories.
		/// It is empty until GetRoot runs, and a failed lookup clears it back to empty.
		/// </summary>
		string RootDir = string.Empty;

		/// <summary>
		/// Shared by ExtractionTypesForFile and ExtractionTypesForFolder, so both offer the same
		/// three choices. Labels are absent, and the label load methods throw
		/// NotImplementedException.
		/// </summary>
		private ExtractionType[] _ExtractionTypes = new ExtractionType[] {
				new ExtractionType("Latest", VersionFilter.Latest),
				new ExtractionType("By date", VersionFilter.Date),
				new ExtractionType("By revision", VersionFilter.VersionID),			
			};

		/// <summary>
		/// Created in the constructor with a reference back to this provider, before any
		/// panel-based property can be used.
		/// </summary>
		private SvnClient SVNClient;

		/// <summary>
		/// Builds the connection panel in code. Every later read or write of server, port,
		/// protocol, login or password depends on the control names set here through the constants,
		/// because the properties look controls up by name in GroupParams.Controls.
		/// </summary>
		public SvnProvider()
		{
			SVNClient = new SvnClient(this);
			//===Initializing Panel
			_Panel = new Panel();

			TextBox textServer = new TextBox();
			textServer.Anchor = ((AnchorStyles)(((AnchorStyles.Top 
				| AnchorStyles.Left)
				| AnchorStyles.Right)));
			textServer.Location = new System.Drawing.Point(91, 50);
			textServer.Name = TEXT_SERVER_NAME;
			textServer.Size = new System.Drawing.Size(205, 21);
			textServer.TabIndex = 7;

			TextBox textPort = new TextBox();
			textPort.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left)));
			textPort.Location = new System.Drawing.Point(91, 75);
			textPort.Name = TEXT_PORT;
			textPort.Size = new System.Drawing.Size(45, 21);
			textPort.TabIndex = 10;
			textPort.Text=string.Empty;
			// Typed characters are filtered by textPort_KeyPress, which lets only digits and
			// backspace through.
			textPort.KeyPress += new KeyPressEventHandler(textPort_KeyPress);

			Label labelServerName = new Label();
			labelServerName.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left)));
			labelServerName.AutoSize = true;
			labelServerName.Location = new System.Drawing.Point(14, 53);
			labelServerName.Name = "labelServerName";
			labelServerName.Size = new System.Drawing.Size(69, 13);
			labelServerName.TabIndex = 6;
			labelServerName.Text = "&Server name";

			Label labelPort = new Label();
			labelPort.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left)));
			labelPort.AutoSize = true;
			labelPort.Location = new System.Drawing.Point(14, 78);
			labelPort.Name = "labelPort";
			labelPort.Size = new System.Drawing.Size(67, 13);
			labelPort.TabIndex = 9;
			labelPort.Text = "Port &number";

			Label labelProtocol = new Label();
			labelProtocol.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left)));
			labelProtocol.AutoSize = true;
			labelProtocol.Location = new System.Drawing.Point(14, 28);
			labelProtocol.Name = "labelProtocol";
			labelProtocol.Size = new System.Drawing.Size(46, 13);
			labelProtocol.TabIndex = 1;
			labelProtocol.Text = "Pro&tocol";

			RadioButton radioHttp = new RadioButton();
			radioHttp.AutoSize = true;
			radioHttp.Location = new System.Drawing.Point(91, 26);
			radioHttp.Name = RADIO_HTTP;
			radioHttp.Size = new System.Drawing.Size(46, 17);
			radioHttp.TabIndex = 2;
			radioHttp.TabStop = true;
			radioHttp.Text = "http";
			radioHttp.UseVisualStyleBackColor = true;
			// http starts checked, matching the value the Protocol getter falls back to when no
			// radio is checked.
			radioHttp.Checked=true;

			RadioButton radioHttps = new RadioButton();
			radioHttps.AutoSize = true;
			radioHttps.Location = new System.Drawing.Point(148, 26);
			radioHttps.Name = RADIO_HTTPS;
			radioHttps.Size = new System.Drawing.Size(51, 17);
			radioHttps.TabIndex = 3;
			radioHttps.TabStop = true;
			radioHttps.Text = "https";
			radioHttps.UseVisualStyleBackColor = true;

			RadioButton radioSvn = new RadioButton();
			radioSvn.AutoSize = true;
			radioSvn.Location = new System.Drawing.Point(205, 26);
			radioSvn.Name = RADIO_SVN;
			radioSvn.Size = new System.Drawing.Size(51, 17);
			radioSvn.TabIndex = 4;
			radioSvn.TabStop = true;
			radioSvn.Text = "svn";
			radioSvn.UseVisualStyleBackColor = true;


			RadioButton radioSvnSsh = new RadioButton();
			radioSvnSsh.AutoSize = true;
			radioSvnSsh.Location = new System.Drawing.Point(330, 26);
			radioSvnSsh.Name = RADIO_SVNSSH;
			radioSvnSsh.Size = new System.Drawing.Size(51, 17);
			radioSvnSsh.TabIndex = 6;
			radioSvnSsh.TabStop = true;
			radioSvnSsh.Text = "svn+ssh";
			radioSvnSsh.UseVisualStyleBackColor = true;
			// svn+ssh is hidden from the user but still exists, so Protocol can still be set to it
			// from code or from a loaded XML node.
			radioSvnSsh.Visible = false;

			RadioButton radioFile = new RadioButton();
			radioFile.AutoSize = true;
			radioFile.Location = new System.Drawing.Point(262, 26);
			radioFile.Name = RADIO_FILE;
			radioFile.Size = new System.Drawing.Size(51, 17);
			radioFile.TabIndex = 5;
			radioFile.TabStop = true;
			radioFile.Text = "file";
			radioFile.UseVisualStyleBackColor = true;
			radioFile.Visible = true;
			// Only the file button is wired to radioProtocol_CheckedChanged. The radios share one
			// container, so picking any other protocol unchecks file and fires the handler again,
			// which is enough to switch the file-only layout on and off.
			radioFile.CheckedChanged += new EventHandler(radioProtocol_CheckedChanged);
		
			Button buttonBrowse = new Button();
			buttonBrowse.Location = new System.Drawing.Point(310, 46);
			buttonBrowse.Name = BUTTON_BROWSE;
			buttonBrowse.Size = new System.Drawing.Size(75, 23);
			buttonBrowse.TabIndex = 8;
			buttonBrowse.Text = "&Browse";
			buttonBrowse.UseVisualStyleBackColor = true;
			// Hidden until the file protocol is chosen; radioProtocol_CheckedChanged makes it
			// visible.
			buttonBrowse.Visible = false;
			buttonBrowse.Click += new EventHandler(buttonBrowse_Click);

			Label labelLogin = new Label();
			labelLogin.Enabled = true;
			labelLogin.FlatStyle = FlatStyle.System;
			labelLogin.Location = new System.Drawing.Point(15, 103);
			labelLogin.Name = "labelLogin";
			labelLogin.Size = new System.Drawing.Size(60, 16);
			labelLogin.TabIndex = 11;
			labelLogin.Text = "&Username";

			TextBox textLogin = new TextBox();
			textLogin.Anchor = ((AnchorStyles)(((AnchorStyles.Top 
				| AnchorStyles.Left)
				| AnchorStyles.Right)));
			textLogin.Enabled = true;
			textLogin.Location = new System.Drawing.Point(91, 100);
			textLogin.Name = TEXT_LOGIN;
			textLogin.Size = new System.Drawing.Size(205, 20);
			textLogin.TabIndex = 12;

			Label labelPwd = new Label();
			labelPwd.Enabled = true;
			labelPwd.FlatStyle = FlatStyle.System;
			labelPwd.Location = new System.Drawing.Point(15, 128);
			labelPwd.Name = "labelPwd";
			labelPwd.Size = new System.Drawing.Size(55, 16);
			labelPwd.TabIndex = 13;
			labelPwd.Text = "&Password";

			TextBox textPwd = new TextBox();
			textPwd.Anchor = ((AnchorStyles)(((AnchorStyles.Top  | AnchorStyles.Left) | AnchorStyles.Right)));
			textPwd.Enabled = true;
			textPwd.Location = new System.Drawing.Point(91, 125);
			textPwd.Name = TEXT_PWD;
			textPwd.PasswordChar = '*';
			textPwd.Size = new System.Drawing.Size(205, 20);
			textPwd.TabIndex = 14;

			// Every connection control lives in this group box, and the GroupParams property finds
			// it again by GROUP_PARAMS_NAME.
			GroupBox groupParams = new GroupBox();
			groupParams.Anchor = ((AnchorStyles)((((AnchorStyles.Top
				| AnchorStyles.Bottom)
				| AnchorStyles.Left)
				| AnchorStyles.Right)));
			groupParams.Location = new System.Drawing.Point(0, 0);
			groupParams.Name = GROUP_PARAMS_NAME;
			groupParams.Size = new System.Drawing.Size(404, 160);
			groupParams.TabIndex = 1;
			groupParams.TabStop = false;
			groupParams.Text = "Connection Details";
		
			
			groupParams.Controls.Add(labelLogin);
			groupParams.Controls.Add(textLogin);
			groupParams.Controls.Add(labelPwd);
			groupParams.Controls.Add(textPwd);
			groupParams.Controls.Add(radioHttps);
			groupParams.Controls.Add(radioHttp);
			groupParams.Controls.Add(radioSvn);
			groupParams.Controls.Add(radioSvnSsh);
			groupParams.Controls.Add(radioFile);
			groupParams.Controls.Add(labelProtocol);
			groupParams.Controls.Add(textPort);
			groupParams.Controls.Add(labelPort);
			groupParams.Controls.Add(textServer);
			groupParams.Controls.Add(labelServerName);
			groupParams.Controls.Add(buttonBrowse);

			this._Panel.Anchor = ((AnchorStyles)((((AnchorStyles.Top 
				| AnchorStyles.Bottom)
				| AnchorStyles.Left)
				| AnchorStyles.Right)));
			this._Panel.Location = new System.Drawing.Point(12, 74);
			this._Panel.Size = new System.Drawing.Size(404, 160);
			this._Panel.TabIndex = 3;
 			// The panel holds only the group box, so Panel.Controls[GROUP_PARAMS_NAME] is the one
 			// way to reach the connection controls.
 			this._Panel.Controls.Add(groupParams);
		}

		/// <summary>
		/// Lets the user pick a local repository folder for the file protocol. The current server
		/// text seeds the dialog only when it names an existing directory. Cancelling leaves the
		/// server name unchanged.
		/// </summary>
		private void buttonBrowse_Click(object sender, EventArgs e)
		{
			FolderBrowserDialog dBrowser = new FolderBrowserDialog();
			dBrowser.ShowNewFolderButton = false;
			dBrowser.Description = "Please specify a repository path.";

			// Slashes are flipped so that a stored C:/repo, as left by Connect, opens the dialog
			// at C:\repo.
			string path = ServerName.Replace('/', '\\').Trim();
			if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
			{
				dBrowser.SelectedPath = path;
			}
			
			if (dBrowser.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			// The chosen path keeps Windows backslashes at this point; Connect converts them to
			// forward slashes for the file protocol.
			ServerName = dBrowser.SelectedPath;
		}

		/// <summary>
		/// Switches the panel between server mode and local-repository mode. When file is checked,
		/// the server label reads Repository, the port box is disabled and Browse is shown. Any
		/// other state restores the server layout. The port text itself is never cleared here.
		/// </summary>
		private void radioProtocol_CheckedChanged(object sender, EventArgs e)
		{
			RadioButton sendingButton = (RadioButton)sender;
			if (sendingButton.Checked && sendingButton.Text == "file")
			{
				GroupParams.Controls["labelServerName"].Text = "&Repository";
				GroupParams.Controls[TEXT_PORT].Enabled = false;
				GroupParams.Controls[BUTTON_BROWSE].Visible = true;
			}
			else
			{
				GroupParams.Controls["labelServerName"].Text = "&Server name";
				GroupParams.Controls[TEXT_PORT].Enabled = true;
				GroupParams.Controls[BUTTON_BROWSE].Visible = false;
			}
		}

		/// <summary>
		/// Marks every typed key other than a digit or backspace as handled so it never reaches the
		/// box. For example, typing 8, a, 0 leaves 80.
		/// </summary>
		private void textPort_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (!Char.IsDigit(e.KeyChar)&&(e.KeyChar!='\b'))
			{
				e.Handled=true;
			}
		}

		/// <summary>
		/// These names are used both when building the panel and when looking controls up later.
		/// Renaming a control without its constant makes every property that casts the lookup
		/// result fail.
		/// </summary>
		private const string
			TEXT_SERVER_NAME    = "textServer",

			RADIO_HTTP   = "radioHttp",
			RADIO_HTTPS  = "radioHttps",
			RADIO_SVN    = "radioSvn",
			RADIO_SVNSSH = "radioSvnSsh",
            RADIO_FILE   = "radioFile",

			TEXT_PORT            = "textPort",
			GROUP_PARAMS_NAME    = "groupParams",

			TEXT_LOGIN           = "textLogin",
			TEXT_PWD             = "textPwd",
            BUTTON_BROWSE        = "buttonBrowse";

		/// <summary>
		/// Built by the constructor and replaceable through Panel. All connection properties read
		/// their controls from whichever panel is current.
		/// </summary>
		private Panel _Panel;

		public override string Name
		{
			get
			{
				// The provider's name is the current server text. Setting it always throws, which
				// matches NamingSupported returning false.
				return ServerName;
			}
			set
			{
				throw new NotSupportedException("naming not supported");
			}
		}

		/// <summary>
		/// Set by CreateMapping and cleared by DeleteMapping; no mapping paths are stored alongside
		/// it.
		/// </summary>
		private bool _Mapped;

	    public override Panel Panel
		{
			get
			{
				return _Panel;
			}
			set
			{
				_Panel = value;
			}
		}

		public override string Type
		{
			get
			{
				return "SVN";
			}
		}

		public override string Description
		{
			get
			{
				// Returns the full URL built from protocol, server and port, unlike Name, which
				// returns only the bare server text.
				return LongServerName;
			}
		}

		public override bool CanOperateOneFile
		{
			get
			{
				// The array overloads of Checkin, Checkout and UndoCheckout throw
				// NotImplementedException, so work is done on whole folders.
				return false;
			}
		}

		public override bool NamingSupported
		{
			get
			{
				return false;
			}
		}

        public override bool ChangesetSupported
        {
            get
            {
                return true;
            }
        }

		public override bool NeedMapping
		{
			get
			{
				// Mapping is required by callers, but for this provider it only toggles the
				// _Mapped flag.
				return true;
			}
		}

		public override bool Mapped
		{
			get
			{
				return _Mapped;
			}
		}

        private GroupBox GroupParams
        {
			get
			{
                // Reached through the Panel property. A panel set through the Panel setter must
                // contain a group box with this name, or the lookup yields null and every
                // connection property throws.
                return (GroupBox)Panel.Controls[GROUP_PARAMS_NAME];
			}
		}

        public override string RootRepositories
        {
            get
            {
                // Returns the root cached by the last GetRoot call.
                return RootDir;
            }
        }

		public override void Connect()
		{
			// Checks reachability according to the protocol. For http and https it fetches the
			// page at LongServerName. For file it asks the client for info on the repository URL
			// and throws on any reported error. svn and svn+ssh get no check here.
			string error = string.Empty;

			if (string.Compare(Protocol, "http", true) == 0 ||
				string.Compare(Protocol, "https", true) == 0)
			{
				// The returned page text is not used.
				SVNClient.GetURLPageText(this.LongServerName);
			}
            else if (string.Compare(Protocol, "file", true) == 0)
            {
                // check validity only
                SVNClient.info((LongServerName).Replace('\\', '/'), out error);
                if (!string.IsNullOrEmpty(error))
                {
                    throw new Exception(error);
                }

                ServerName = ServerName.Replace('\\', '/');
            }
        }

        public override void TestMethod()
        {

        }

        public override bool Validate(Panel validatingPanel, out string sError)
		{
			// Validates the panel passed in, not this provider's own panel. A panel without the
			// expected group box or server box raises ArgumentException. Empty server text returns
			// false with a message. Port, protocol and login are not checked.
			sError = null;
			TextBox textServer;
			try
			{
                GroupBox gbox = (GroupBox)validatingPanel.Controls[GROUP_PARAMS_NAME];
                textServer = (TextBox)gbox.Controls[TEXT_SERVER_NAME];
			}
			catch
			{
				throw new ArgumentException("wrong panel");
			}
			if (string.IsNullOrEmpty (textServer.Text))
			{
				sError = "Please specify the server name.";
				return false;
			}

			return true;
		}

		internal string LongServerName
		{
			get
			{
                if (this.Protocol!="file")
                {
                    string res = this.Protocol + "://" + ServerName;
                    if (!string.IsNullOrEmpty(Port))
                    {
                        res += ':' + Port;
                    }

                    return res;
                }
                else
                {
                    return (this.Protocol + ":///" + ServerName);
                }
			}
		}

		internal string ServerName
		{
			get
			{
                // Trimmed both when read and when written, so surrounding spaces never reach a
                // URL. Because of the Trim, a null value makes the setter throw.
                return ((TextBox)GroupParams.Controls[TEXT_SERVER_NAME]).Text.Trim();
			}
			set
			{
                TextBox text = (TextBox) this.GroupParams.Controls[TEXT_SERVER_NAME];
				text.Text = value.Trim();
			}
		}

		internal string Protocol
		{
			get
			{
				// Reports the first checked radio in the order http, https, svn, svn+ssh, file,
				// and falls back to http when none is checked.
				if (((RadioButton)GroupParams.Controls[RADIO_HTTP]).Checked)
				{
					return "http";
				}
				if (((RadioButton)GroupParams.Controls[RADIO_HTTPS]).Checked)
				{
					return "https";
				}
				if (((RadioButton)GroupParams.Controls[RADIO_SVN]).Checked)
				{
					return "svn";
				}
				if (((RadioButton)GroupParams.Controls[RADIO_SVNSSH]).Checked)
				{
					return "svn+ssh";
				}
				if (((RadioButton)GroupParams.Controls[RADIO_FILE]).Checked)
				{
					return "file";
				}
				return "http";
			}
			set
			{
				// Matching is case-sensitive, so any other string, including HTTP in capitals,
				// checks http. LoadFromXmlNode lowercases the value before calling this setter.
				switch (value)
				{
					case "http":
						((RadioButton)GroupParams.Controls[RADIO_HTTP]).Checked=true;
						break;
					case "https":
						((RadioButton)GroupParams.Controls[RADIO_HTTPS]).Checked=true;
						break;
					case "svn":
						((RadioButton)GroupParams.Controls[RADIO_SVN]).Checked=true;
						break;
					case "svn+ssh":
						((RadioButton)GroupParams.Controls[RADIO_SVNSSH]).Checked=true;
						break;
                    case "file":
                        ((RadioButton)GroupParams.Controls[RADIO_FILE]).Checked = true;
                        break;
					default:
						((RadioButton)GroupParams.Controls[RADIO_HTTP]).Checked=true;
						break;

				};
			}
		}

        internal string Port
		{
			// Returns the raw text of the port box, with no trimming or number check.
			// LoadFromXmlNode trims and parses a port before setting it.
			get
			{
                TextBox text = (TextBox)this.GroupParams.Controls[TEXT_PORT];
                return text.Text;
			}

			set
			{
                TextBox text = (TextBox)this.GroupParams.Controls[TEXT_PORT];
				text.Text = value;
			}
		}

		public string Username
		{
			get
			{
				// A null or empty login box is mapped to String.Empty, so callers never receive
				// null.
				if (String.IsNullOrEmpty(GroupParams.Controls[TEXT_LOGIN].Text))
				{
					return String.Empty;
				}
				return GroupParams.Controls[TEXT_LOGIN].Text;
			}
			set
			{
				GroupParams.Controls[TEXT_LOGIN].Text = value;
			}
		}

		public string Password
		{
			get
			{
				// Like Username, this maps a null or empty box to String.Empty.
				if (String.IsNullOrEmpty(GroupParams.Controls[TEXT_PWD].Text))
				{
					return String.Empty;
				}
				return GroupParams.Controls[TEXT_PWD].Text;
			}
			set
			{
				GroupParams.Controls[TEXT_PWD].Text = value;
			}
		}

		public override string GetRoot(string path, out string error)
		{
			// Wraps _GetRoot and normalizes its answer into RootDir. On success, an empty or null
			// root becomes / and / stays as it is. Any other root loses its leading slashes, so
			// svn stays svn and /a/b becomes a/b. On error the root is set to empty. The error
			// text is passed through unchanged.
			string dir = _GetRoot(path, out error);
            if (string.IsNullOrEmpty(error))
            {
                if (string.IsNullOrEmpty(dir))
                {
                    dir = "/";
                }
                else if (dir != "/")
                {
                    dir = dir.TrimStart('/');
                }
            }
            else
            {
                dir = string.Empty;
            }
            RootDir = dir;

            return RootDir;
		}

		private string _GetRoot(string path, out string error)
		{
			// Finds the shortest form of the path that the server accepts. With an empty path over
			// http or https, it tries the server itself and then /svn/. For other protocols it
			// lists the server root and returns / whatever the listing reports. With a path, it
			// walks prefixes from the root downward and returns the first that lists, without its
			// leading slash. If none lists, it sets a fixed error and returns null.
			error = string.Empty;
			List<string> dirs = null;
            // emptyPath
            path = to_SC_format(path);
            if (String.IsNullOrEmpty(path))
            {
                if (Protocol == "http" || Protocol == "https")
                {
                    // should be one repository
                    error = SVNClient.GetRepositories(LongServerName, out dirs);
                    if (string.IsNullOrEmpty(error))
                    {
                        return "/";
                    }
                    // Second try at an /svn/ location. The returned root, svn, is relative to the
                    // server URL.
                    error = SVNClient.GetRepositories(LongServerName + "/svn/", out dirs);
                    if (string.IsNullOrEmpty(error))
                    {
                        return "svn";
                    }
                }
                else
                {
                    // try to get the list of files
                    List<SCItemVersion> items = this.SVNClient.GetFilesList(LongServerName, VersionFilter.Latest, null, false, out error);
                    return "/";
                }
            }
            else
            {
                // An empty first entry is placed before the path segments, so the first prefix
                // tried is the root itself. For example, a/b/c gives tokens empty, a, b, c and the
                // prefixes /, /a, /a/b and /a/b/c.
                string[] pathTokens = new string[path.Split("/".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Length + 1];
                pathTokens[0] = "";
                Array.Copy(path.Split("/".ToCharArray(), StringSplitOptions.RemoveEmptyEntries), 0, pathTokens, 1, pathTokens.Length - 1);

                string partPath = string.Empty;
                foreach (string token in pathTokens)
                {
                    // Trimming first keeps the root prefix / from turning into //a on the next
                    // step.
                    partPath = partPath.TrimEnd('/');
                    partPath += "/" + token;

                    if (Protocol == "http" || Protocol == "https")
                    {
                        // should be one repository for partial path
                        error = SVNClient.GetRepositories(this.LongServerName + partPath + "/", out dirs);
                        if (string.IsNullOrEmpty(error))
                        {
                            // Substring(1) drops the leading slash, so a match at /a returns a. A
                            // match at the root returns empty, which GetRoot turns into /.
                            return partPath.Substring(1);
                        }
                    }
                    // try to get the list of files for partial path
                    List<SCItemVersion> items = this.SVNClient.GetFilesList(this.LongServerName + partPath, VersionFilter.Latest, null, false, out error);
                    if (string.IsNullOrEmpty(error))
                    {
                        return partPath.Substring(1);
                    }
                }
            }
            error = "Unable to retrieve the list of repositories from the server. Please specify the full path to Subversion repository.";
			return null;
		}

		private string GetFullPath (string shortPath)
        {
            // Turns a repository-relative path into a full URL under LongServerName. Input that
            // already starts with the server URL is returned as it is. Otherwise each // pair
            // becomes /, and a single slash joins the two parts, so a/b and /a/b both give
            // LongServerName/a/b.
            shortPath = to_SC_format(shortPath);

            // This test runs before the slash replacement, so the :// inside an already full URL
            // is never collapsed.
            if (shortPath.StartsWith(LongServerName))
			{
				return shortPath;
			}
            shortPath = shortPath.Replace("//", "/");

            if (shortPath.StartsWith("/"))
            {
                return LongServerName + shortPath;
            }

            return LongServerName + '/' + shortPath;   
		}

		public SvnProvider(string name, string port, string protocol) : this()
		{
			// The delegated parameterless constructor has already built the panel these setters
			// write into. An unknown protocol string ends up as http.
			this.ServerName = name;
			this.Port=port;
			this.Protocol=protocol;
		}

		public override void LoadFromXmlNode(XmlNode initNode, out string sError)
		{
			// Reads attributes in a fixed order and stops at the first problem. When it stops,
			// sError is set, and the fields read before the problem are already applied to the
			// panel. A missing ServerName gives 1200, a missing Protocol 1201, an unknown protocol
			// 1202, a port that does not parse as an int 1204, a missing Login 1301, and a missing
			// Password while a login is present 1302. The base class load runs only when every
			// check passes, and it sets sError on that path.
			XmlAttribute attr = initNode.Attributes["ServerName"];
			if (attr==null)
			{
				sError = "Error 1200. Unable to load source control connection parameters.";
				return;
			}
			ServerName = attr.InnerText;
			attr = initNode.Attributes["Protocol"];
			if (attr==null)
			{
				sError = "Error 1201. Unable to load source control connection parameters.";
				return;
			}
			// Lowercased so that HTTP or Svn in a saved file is accepted, even though the Protocol
			// setter matches case-sensitively.
			string protocol = attr.InnerText.ToLower();
            if (protocol == "http" || protocol == "https" || protocol == "svn" || protocol == "svn+ssh" || protocol == "file")
			{
				Protocol = protocol;
			}
			else
			{
				sError = "Error 1202. Unable to load source control connection parameters.";
				return;
			}
			attr = initNode.Attributes["Port"];
			string port;
			// A missing or blank Port attribute leaves the port empty, which LongServerName treats
			// as no port at all.
			if (attr==null)
			{
				port = string.Empty;
			}
			else
			{
                port = attr.InnerText.Trim();
				if (!string.IsNullOrEmpty(port))
				{
					try
					{
						// The port is parsed only to validate it. The trimmed text is stored, not
						// the number, so 080 stays 080.
						int.Parse(port);
					}
					catch (ArgumentNullException)
					{
						sError = "Error 1204. Unable to load source control connection parameters.";
						return;
					}
					catch (OverflowException)
					{
						sError = "Error 1204. Unable to load source control connection parameters.";
						return;
					}
					catch (FormatException)
					{
						sError = "Error 1204. Unable to load source control connection parameters.";
						return;
					}
				}
			}
			Port = port;
			attr = initNode.Attributes["Login"];
			if (attr==null)
			{
				sError = "Error 1301. Unable to load source control connection parameters.";
				return;
			}
			else
			{
				Username = attr.InnerText.Trim();
			}
			// With an empty login, the Password attribute is neither required nor read, and the
			// password box keeps whatever it already held.
			if (!string.IsNullOrEmpty (Username))
			{
				attr = initNode.Attributes["Password"];
				if (attr==null)
				{
					sError = "Error 1302. Unable to load source control connection parameters.";
					return;
				}
				else
				{
					Password = attr.InnerText.Trim();
					// SaveToXmlNode encrypts the password; one saved in plain text is taken as it is.
					try
					{
						// Text that is not Base64, or that cannot be decrypted for the current
						// Windows user, keeps the raw attribute value. Because the scope is
						// CurrentUser, a password saved under another user account falls into the
						// second case.
						Password = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(Password), null, DataProtectionScope.CurrentUser));
					}
					catch (FormatException)
					{
					}
					catch (CryptographicException)
					{
					}
				}
			}

            base.LoadFromXmlNode(initNode, out sError);
		}

		public override void SaveToXmlNode(XmlWriter writer)
		{
			// Writes the same attribute names that LoadFromXmlNode reads, so a round trip restores
			// the panel. An empty login written here means the Password attribute is skipped on
			// load. The writer must already be inside an open element for attributes to be
			// written.
			writer.WriteAttributeString ("ServerName", this.ServerName);
			writer.WriteAttributeString ("Protocol", this.Protocol);
			writer.WriteAttributeString ("Port", this.Port);
			writer.WriteAttributeString("Login", this.Username);
			// The password is saved encrypted for the current user.
			writer.WriteAttributeString("Password", string.IsNullOrEmpty(this.Password) ? string.Empty :
				Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(this.Password), null, DataProtectionScope.CurrentUser)));

            // Base class attributes are written after the provider's own.
            base.SaveToXmlNode(writer);
        }

		private SCResult LoadVersion(
			string sourceFile,
			string localFolder,
			VersionFilter filterType, object filterObject,
			out SCLoadedVersion loadedVersion)
		{
			// Downloads one file at the chosen version. The listing must return exactly one item
			// whose full path equals the requested one; otherwise the path is rejected. The whole
			// parent folder is then downloaded into localFolder, and the result records the file's
			// local path. Returns null on success, and any exception becomes an SCResult.
			sourceFile = this.GetFullPath (sourceFile);
			bool directoryUpdate = false;
			loadedVersion = null;
			string error = null;
			try
			{
				List <SCItemVersion> files = SVNClient.GetFilesList(sourceFile, filterType, filterObject, false, out error);
				if (!string.IsNullOrEmpty (error))
				{
					return new SCResult(error, ResultType.Error);
				}

                SCItemVersion file = null;
                if (files != null && files.Count == 1)
				{
                    file = files[0];
					if (this.GetFullPath(files[0].SourceFile) != sourceFile)
					{
						return new SCResult("Specified path is incorrect. Please specify the correct one.", ResultType.Error);
					}
				}
				else
				{
                    return new SCResult("Specified path is incorrect. Please specify the correct one.", ResultType.Error);
				}

                // For example, sourceFile ending in /trunk/a.txt and localFolder C:\w give the
                // local file C:\w\a.txt and a parent folder ending in /trunk/, trailing slash
                // included.
                string localFile = Path.Combine(localFolder, sourceFile.Substring(sourceFile.LastIndexOf('/') + 1));
                string parentFolder = sourceFile.Substring(0, sourceFile.LastIndexOf('/') + 1);

				// directoryUpdate is always false on this path, because only the file's folder
				// itself is fetched.
				SVNClient.DownloadFolder(parentFolder, filterType, filterObject, localFolder, directoryUpdate, out error);
				if (!string.IsNullOrEmpty(error))
				{
					return new SCResult(error, ResultType.Error);
				}

				loadedVersion = new SCLoadedVersion(file.SourceFile, file.VersionID, localFile);
			}
			catch (Exception e)
			{
				return new SCResult(e);
			}
			return null;
		}

		public override SCResult LoadLastVersion(string sourceFile, out SCLoadedVersion loadedVersion)
		{
		    // Each load uses the folder picked by GetLocalRootFolder under LocalFolder\svn.
		    string localFolder = GetLocalRootFolder();
		    return LoadVersion(sourceFile, localFolder, VersionFilter.Latest, null, out loadedVersion);
		}

		public override SCResult LoadVersionByDate(string sourceFile, DateTime Date, out SCLoadedVersion loadedVersion)
		{
            string localFolder = GetLocalRootFolder();
            return LoadVersion(sourceFile, localFolder, VersionFilter.Date, Date, out loadedVersion);
		}

		public override SCResult LoadVersionByLabel(string sourceFile, string labelName, out SCLoadedVersion loadedVersion)
		{
			throw new NotImplementedException("SVN");
		}

		public override SCResult LoadVersionByVersionID(string sourceFile, int versionID, out SCLoadedVersion loadedVersion)
		{
            string localFolder = GetLocalRootFolder();
            return LoadVersion(sourceFile, localFolder, VersionFilter.VersionID, versionID, out loadedVersion);
		}

		public override SCResult LoadLables(string _sourcePath, out List<SCLabel> labels)
		{
			throw new NotImplementedException("SVN");
		}

		bool IsIncluded(int testType, SCItemType includeType)
		{
			// Returns true only when includeType is SCItemType.Any, whatever testType holds.
			if (includeType==SCItemType.Any)
			{
				return true;
			}
			return false;
		}

		string GetLocalPathToFile (string sourceFile, string sourceFolder, string localFolder)
		{
			// Maps a repository file under sourceFolder to its local path by removing the folder
			// URL prefix and passing the rest through to_DOS_format. A file outside sourceFolder
			// throws. For example, a folder URL ending in /trunk and a file ending in
			// /trunk/src/a.cs map to localFolder plus the converted /src/a.cs.
			sourceFile = this.GetFullPath (sourceFile);
			if (!sourceFile.StartsWith (sourceFolder))
			{
				throw new Exception(sourceFolder + ": Incorrect path.");
			}
            return localFolder + to_DOS_format(sourceFile.Remove(0, sourceFolder.Length));
		}

        public SCResult LoadFolder
		(
            string sourceFolder, string localFolder, VersionFilter filterType, object filterObject,
            bool bIncludeSubfolders, out List<SCLoadedVersion> loadedVersions)
        {
			// Lists and downloads a folder at the chosen version. A path whose listing is a single
			// file equal to the path itself is rejected. loadedVersions is filled only when
			// subfolders are included, so without them it stays empty even though files are
			// downloaded.
			sourceFolder = this.GetFullPath (sourceFolder);
			loadedVersions = new List<SCLoadedVersion>();
			string error = null;
			try
			{
				List <SCItemVersion> items = SVNClient.GetFilesList(sourceFolder, filterType, filterObject, bIncludeSubfolders, out error);
				if (!string.IsNullOrEmpty(error))
				{
					return new SCResult(error, ResultType.Error);
				}

                if ((items.Count == 1) && (items[0].Type == SCItemType.File) &&
                    (sourceFolder == this.GetFullPath(items[0].SourceFile)))
                {
                    return new SCResult("Specified path is incorrect. Please specify the correct one.", ResultType.Error);
                }

                string localFile;
				if (bIncludeSubfolders)
				{
					foreach (SCItemVersion item in items)
					{
						if (item.Type != SCItemType.Folder)
						{
							localFile = GetLocalPathToFile(item.SourceFile, sourceFolder, localFolder);
							loadedVersions.Add(new SCLoadedVersion(item.SourceFile, item.VersionID, localFile));							
						}
					}
				}

				// The list is built before the download, so after a download error the caller
				// still receives loadedVersions already filled.
				SVNClient.DownloadFolder(sourceFolder, filterType, filterObject, localFolder, bIncludeSubfolders, out error);
				if (!string.IsNullOrEmpty(error))
				{
					return new SCResult(error, ResultType.Error);
				}
			}
			catch (Exception e)
			{
				return new SCResult(e);
			}
			return null;
		}

        public override SCResult LoadFilesList(string _rootPath, SCItemType includedType, out List<SCItemVersion> loadedFiles)
        {
			// Lists the latest items at a path. If listing fails, it falls back to a repository
			// listing and returns those names as folders. If both fail, an error ending in
			// "non-existent in that revision" or containing W160013 is returned as EverythingOk
			// with an empty list, so a missing path reads as empty rather than as a failure.
			string rootPath = GetFullPath(_rootPath);
			loadedFiles = new List<SCItemVersion>();
			try
			{				
				string error;
				List <SCItemVersion> items = SVNClient.GetFilesList(rootPath, VersionFilter.Latest, null, false, out error);
				if (!string.IsNullOrEmpty(error))
				{
					List<string> repositories;
					string error2 = SVNClient.GetRepositories(rootPath, out repositories);
					if (!string.IsNullOrEmpty(error2))
					{
                        if (error.Trim().EndsWith("non-existent in that revision") || error.Contains("W160013"))
                        {
                            return new SCResult(error, ResultType.EverythingOk);
                        }
                        return new SCResult(error, ResultType.Error);
					}

					foreach (string r in repositories)
					{
						loadedFiles.Add(new SCItemVersion(r, SCItemType.Folder));
					}

					return null;
				}

				if (includedType== SCItemType.Any)
				{
					// For Any, the client's list object itself is handed to the caller rather than
					// copied; other types are filtered into the new list.
					loadedFiles = items;
					return null;
				}

				foreach (SCItemVersion item in items)
				{
					if (item.Type==includedType)
					{
						loadedFiles.Add(item);
					}				
				}

			}
			catch (Exception e)
			{
				return new SCResult(e);
			}
			return null;
		}

		private string GetLocalRootFolder()
        {
            // Every load targets a folder named svn under LocalFolder, passed through
            // GetVacantFolder first.
            return GetVacantFolder(Path.Combine(this.LocalFolder, "svn"));
        }

		public override SCResult LoadFolderLatest(string sourceRootFolder, bool bIncludeSubfolders, out List<SCLoadedVersion> loadedVersions, out string localRootFolder)
		{
            // localRootFolder is assigned before the load, so the caller receives it even when the
            // load fails.
            localRootFolder = GetLocalRootFolder();
            return LoadFolder(sourceRootFolder, localRootFolder, VersionFilter.Latest, null, bIncludeSubfolders, out loadedVersions);
		}

		public override SCResult LoadFolderByDate(string sourceRootFolder, DateTime Date, bool bIncludeSubfolders, out List<SCLoadedVersion> loadedVersions, out string localRootFolder)
		{
			localRootFolder = GetLocalRootFolder();
            return LoadFolder(sourceRootFolder, localRootFolder, VersionFilter.Date, Date, bIncludeSubfolders, out loadedVersions);
		}

		public override SCResult LoadFolderByLabel(string sourceRootFolder, string Label, bool bIncludeSubfolders, out List<SCLoadedVersion> loadedVersions, out string localRootFolder)
		{
			throw new NotImplementedException("SVN");
		}

		public override SCResult LoadFolderByVersionID(string sourceRootFolder, int versionID, bool bIncludeSubfolders, out List<SCLoadedVersion> loadedVersions, out string localRootFolder)
		{
			localRootFolder = GetLocalRootFolder();
            return LoadFolder(sourceRootFolder, localRootFolder, VersionFilter.VersionID, versionID, bIncludeSubfolders, out loadedVersions);
		}

		public override SCResult LoadHistory(string sourcePath, out List<SCItemVersion> versions)
		{
			// On error, versions holds whatever the client returned alongside the error text.
			sourcePath = this.GetFullPath (sourcePath);
			string error;
			versions = SVNClient.GetHistory (sourcePath, out error);
			if (!string.IsNullOrEmpty(error))
			{
				return new SCResult(error, ResultType.Error);
			}
			return null;
		}

		public override bool IsHistorySupportedMessage
		{
			get
			{
				return true;
			}
		}
				
		public override char[] InvalidPathChars
		{
			get
			{
				// A new array is returned on each call, so a caller can change it without effect
				// here. It includes / and \, so it applies to single path segments, which is how
				// CheckPath uses it.
				return new char[] {
					'\u002A', // *
					'\u007C', // |
					'\\', // \
					'\u0022', // "
					'\u003A', // :
					'\u003F', // ?
					'\u002F', // /
					'\u003E', // >
					'\u003C', // <
				};
			}
		}

        public override bool UnicodePathsSupported
        {
            get
            {
                return true;
            }
        }

		public override bool ValidateFileName (string file)
		{
			// A segment of any length, including an empty one, passes when it contains none of the
			// invalid characters.
			return file.IndexOfAny (InvalidPathChars) == -1;

		}

		// replace symbol by its code (for example, filename*.txt => filename$2A.txt)
		// http://www.asciitable.com/
		public override string CorrectFileName(string file, char REPLACE_CHAR)
		{
			// Each invalid character becomes REPLACE_CHAR followed by its code in uppercase hex,
			// unpadded. For example, with $ the character ? becomes $3F and / becomes $2F.
			foreach(char invSymbol in InvalidPathChars)
			{
                if (file.IndexOf(invSymbol) != -1)
                {
                    string oldSymbol = invSymbol.ToString();
                    string newSymbol = string.Format("{0}{1:X}", REPLACE_CHAR, (int)invSymbol);
                    file = file.Replace(oldSymbol, newSymbol);
                }
			}
			return file;
		}

        public override char[] InvalidLabelChars
        {
            get
            {
                // The same set of characters as InvalidPathChars, used by CheckLabelName.
                return new char[] {
					'\u002A', // *
					'\u007C', // |
                    '\u005C', // \
					'\u0022', // "
					'\u003A', // :
					'\u003F', // ?
					'\u002F', // /
					'\u003E', // >
					'\u003C', // <
				};
            }
        }

        public override string CheckLabelName(string label)
        {
            // Returns null for a null label or an accepted one, and a message for a label that
            // holds an invalid character or ends in a space.
            if (label == null)
            {
                return null;
            }

            if ((label.IndexOfAny(InvalidLabelChars) != -1) || label.EndsWith(" "))
            {
                return String.Format("The label name '{0}' is not supported. It must be less than 255 characters, cannot end with a space or period, and cannot contain any of the following characters: {1}.", label, new string(InvalidLabelChars));
            }
            else
            {
                return null;
            }
        }

        public override string CanCreateLabelOn(string sourcePath)
        {
            // Allows a label, by returning an empty string, only when some path segment is exactly
            // trunk or branches. This test is case-sensitive, while CreateLabel matches the same
            // names ignoring case.
            string[] lst = sourcePath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            List<string> names = new List<string>(lst);
            if (names.Contains("trunk") || names.Contains("branches"))
            {
                return string.Empty;
            }

            return "Unable to create the label (tag). The selected Subversion repository doesn’t contain typical trunk/branches/tags directories.";
        }

        public override bool WarnWhenUpdating(string sourcePath)
        {
            // this function is very important!!!
            // according to http://svnbook.ru/svnbook?s=99#branchesandtags
            // you should use 'svn://host.name/repository/trunk' URL to check out a working copy which is up-to-date with the upstream jakarta-commons code
            if (sourcePath.Contains("/tags/"))
            {
                DialogResult res = MessageBox.Show("Do you really want to update files in the tags folder? Commonly this folder contains stable snapshots and should remain unchanged.", Application.ProductName, MessageBoxButtons.YesNo);
                if (res == DialogResult.No)
                {
                    return false;
                }
            }

            return true;
        }

        // returns error messages if the path is not correct.
        // or null
        public override string CheckPath(string path, bool isFolder)
        {
            // Returns null when the path is acceptable, or a message otherwise. Folder paths over
            // 248 characters fail at once. A file path longer than LongPathWorker.I_MAX_LENGTH is
            // replaced by whatever ValidatePathLength returns when that is non-empty. The result
            // is then checked one segment at a time.
            path = to_SC_format(path);
            if (isFolder)
            {
                if (path.Length > 248)
                {
                    return string.Format("The path for '{0}' exceeded the limit of {1} characters for directory.", path, 248);
                }
            }
            else
            {
                if (path.Length > LongPathWorker.I_MAX_LENGTH)
                {
                    string errPath = LongPathWorker.ValidatePathLength(path);
                    if (!string.IsNullOrEmpty(errPath))
                    {
                        path = errPath;
                    }
                }
            }

            // Subversion ignores '$' at the first place...
            string ignSvnPath = path.StartsWith("$/") ? path.Substring(2) : path;

            // Each segment between slashes must pass ValidateFileName, so a/b:c fails. An empty
            // segment from // passes, since it holds no invalid character.
            string[] files = ignSvnPath.Split('/');
            foreach (string file in files)
            {
                if (!ValidateFileName(file))
                {
                    return string.Format("Specified path is incorrect. Please specify the correct one.", path);
                }
            }
            return null;
        }

		#region recursive part

		/// <summary>
		/// creates the mapping
		/// </summary>
		/// <param name="sourcePath">source path</param>
		/// <param name="localPath">local folder</param>
		/// <returns>occured errors</returns>
		public override SCResult CreateMapping(string sourcePath, string localPath)
		{
            // sourcePath and localPath are not stored; only the Mapped flag changes.
            this._Mapped = true;
			return null;
		}

		public override SCResult DeleteMapping()
		{
            this._Mapped = false;
			return null;
		}

		public override bool IsExist(string sourcePath)
		{
			sourcePath = this.GetFullPath (sourcePath);
			string error;
			// Any error from the info call counts as absence, so a failed connection also reads as
			// not existing.
			SVNClient.info(sourcePath, out error);
			return String.IsNullOrEmpty(error);
		}

        public override SCResult Checkin(string[] sourceFiles, string[] localFiles, string sComment)
		{
			throw new NotImplementedException("SVN");
		}

		public override SCResult UndoCheckout(string[] sourceFiles)
		{
			throw new NotImplementedException("SVN");
		}

        public override SCResult Checkin(string sourceFolder, string localFolder, string sComment)
		{
            // Empty working-copy folders are first removed through Delete; then localFolder is
            // committed with the comment.
            this._DeleteEmptyFoldersWF(localFolder);

			string error;
			bool result = SVNClient.CheckIn(localFolder, sComment,out error);
			if (!result)
			{
				return new SCResult(error, ResultType.Error);
			}
			return null;
		}

		public override SCResult UndoCheckout(string sourceFolder, string localFolder)
		{
			string error;
			bool result = SVNClient.UndoCheckOut(localFolder, out error);
			if (!result)
			{
				return new SCResult(error, ResultType.Error);
			}
			return null;
		}

		public override bool IsCheckedOut(string sourceFile)
		{
			sourceFile = GetFullPath (sourceFile);
			// Checked-out state is taken from the client's lock status for the full URL.
			return SVNClient.IsLocked (sourceFile);
		}

		#region location contol(check in, check out)

		private string GetDirectoryName (string sFileName, string separator)
		{
			int position=sFileName.LastIndexOf(separator);
			if (position<0) 
			{
				throw new Exception(sFileName + ": Incorrect path.");
			}
			return sFileName.Substring(0, position);
		}

		public override SCResult Checkout(string[] sourceFiles, string[] localFiles, VersionFilter filter, object sync)
		{
			throw new NotImplementedException("SVN");
		}

		public override SCResult Checkout(string sourceFolder, string localFolder, VersionFilter filter, object sync)
		{
			// Climbs from the requested folder to the nearest existing ancestor and checks that
			// out. directoryUpdate stays true only when the requested folder itself exists. If no
			// ancestor exists, the climb ends with the exception from GetDirectoryName once no
			// slash is left.
			sourceFolder = this.GetFullPath (sourceFolder);
			string error;
			bool directoryUpdate = true;
			while (!this.IsExist(sourceFolder))
			{
				sourceFolder = GetDirectoryName(sourceFolder, "/");
				directoryUpdate = false;
			}

            bool result = SVNClient.CheckOut(sourceFolder, localFolder, directoryUpdate, out error);
			
			if (!result)
			{
				return new SCResult(error, ResultType.Error);
			}
			return null;

		}

		private string getStatusItem (string Path, out string sError)
		{
			// Returns the item attribute of the first wc-status element in the client's XML
			// status, such as unversioned. Returns null when there is no document or no such
			// element. sError is whatever the status call reported.
			XmlDocument status = this.SVNClient.status (Path, out sError);

			if (status!=null)
			{
				XmlNode resultNode = status.SelectSingleNode("/status/target/entry/wc-status");
				if (resultNode!=null)
				{
					return resultNode.Attributes["item"].InnerText;
				}
				return null;
			}
			return null;
		}

		public override bool NeedCheckOutForCreate
		{
			get
			{
				return true;
			}
		}

		public override SCResult Create(string sourceFile, string localFile)
		{
			string error;
			string res = this.getStatusItem (localFile, out error);
			// The file is added only when its status reads unversioned or the status lookup
			// reported an error. Any other status, including no status entry at all, returns null
			// without adding.
			if (string.IsNullOrEmpty (error) && string.Compare (res, "unversioned", true)!=0)
			{
				return null;
			}
			bool result = SVNClient.AddFile(localFile, out error);
			
			if (!result)
			{
				return new SCResult(error, ResultType.Error);
			}
			return null;
		}

        public override SCResult Create(string sourceFile, string localFile, string startPath, out string FirstCreated)
        {
            throw new Exception("SVN");
        }

		public override SCResult Delete(string sourceFile, string localFile)
		{
            string error;
            // A non-empty local path is deleted in the working copy; otherwise the repository file
            // is deleted by its full URL.
            if ((!string.IsNullOrEmpty(localFile)))
            {
                if (!SVNClient.DeleteFile(localFile, out error))
                {
                    return new SCResult(error, ResultType.Error);
                }
                return null;
            }
            else
            {
                if (!SVNClient.DeleteFileSC(this.GetFullPath(sourceFile), out error))
                {
                    return new SCResult(error, ResultType.Error);
                }
                return null;
            }
		}

		public override SCResult Undelete(string sourceFile)
		{
                throw new NotImplementedException ("SVN");
		}

		public override SCResult Destroy(string sourcePath)
		{
                throw new NotImplementedException ("SVN");
		}
		#endregion

		public override void DeleteEmptyFolders(string sourceDir, bool deleteRoot)
		{
			// don't work with repository
		}

        private bool _DeleteEmptyFoldersWF(string localFolder)
        {
            // Returns true when the folder tree holds no files outside .svn folders. Any file
            // returns false at once. Each subfolder other than .svn is checked recursively. Empty
            // subfolders are removed only when the current folder as a whole is not empty, so a
            // wholly empty tree is left to the level above. Any exception yields false.
            try
            {
                bool empty = true;

                // delete empty folders recursively
                DirectoryInfo dirInfo = new DirectoryInfo(localFolder);
                FileInfo[] files = dirInfo.GetFiles();
                foreach (FileInfo file in files)
                {
                    // A single file is enough to make the folder non-empty, so the loop returns on
                    // its first entry.
                    return false;
                }

                List<string> foldersToRemove = new List<string>();
                foreach (DirectoryInfo dir in dirInfo.GetDirectories())
                {
                    if (string.Compare(dir.Name, ".svn", true) != 0)
                    {
                        bool res = _DeleteEmptyFoldersWF(dir.FullName);
                        if (res)
                        {
                            foldersToRemove.Add(dir.FullName);
                        }
                        else
                        {
                            empty = false;
                        }
                    }
                }
                if (!empty)
                {
                    foreach (string folderToRemove in foldersToRemove)
                    {
                        try
                        {
                            // Passing the folder as localFile sends Delete down its working-copy
                            // branch rather than the repository branch.
                            this.Delete(string.Empty, folderToRemove);
                        }
                        catch { }
                    }
                }
                return empty;
            }
            catch { }
            return false;
        }

		#endregion

        public override bool IsLastVersion(string sourcePath, int versionID)
        {
            // The first history entry is taken as the newest revision and compared with versionID.
            // Any history error returns false.
            sourcePath = GetFullPath(sourcePath);

			string error;
			List<SCItemVersion> versions = this.SVNClient.GetHistory (sourcePath, out error);

            if (!string.IsNullOrEmpty(error))
            {
                return false;
            }

            return (versions[0].VersionID == versionID);                
        }

		public override string CreateLabel(string Name, string Path, string Comment)
		{
			// Copies trunk, or branches or one branch below it, into a tags folder at the same
			// level. For example, proj/trunk/src with Name v1 copies proj/trunk to proj/tags/v1,
			// and proj/branches/b2/x copies proj/branches/b2. Returns null on success, or a
			// message when the tag exists or the copy fails.
			string[] pathTokens = Path.Split("/".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			int depth = 0;
			string sourceFolder = string.Empty;

			// different ways
			for (int i = 0; i < pathTokens.Length; i++)
			{
				// depth counts segments up to and including the first trunk or branches match,
				// ignoring case. With no match it equals the segment count, so a/b/c copies a/b/
				// to a/b/tags/Name.
				depth++;
				if (string.Compare (pathTokens[i], "trunk", true) == 0)
				{
					sourceFolder = "trunk";
					break;
				}
				else if(String.Compare(pathTokens[i], "branches", true) == 0)
				{
					sourceFolder = "branches";
					if (i < pathTokens.Length - 1) // create label from subfolder
					{
						sourceFolder += '/' + pathTokens[i + 1];
					}
					break;
				}
			}

            // build the local url
			string baseUrl = null;
			for (int i = 0; i < depth-1; i++)
			{
				baseUrl += pathTokens[i] + '/';
			}

            string sourcePath = baseUrl + sourceFolder;
            string targetPath = string.Format("{0}tags/{1}", baseUrl, Name);

            sourcePath = GetFullPath(sourcePath);
            targetPath = GetFullPath(targetPath);

            if (this.IsExist(targetPath))
            {
                return string.Format("The '{0}' label already exists.", targetPath);
            }

			string error;
			bool result = this.SVNClient.copy(sourcePath, targetPath, Comment, out error);
			if (!result)
			{
				return error;
			}
			return null;
		}

		public override bool Equals(object obj)
		{
			// Server name and protocol are compared ignoring case, but the port text must match
			// exactly, so port 80 and an empty port differ.
			SvnProvider p = obj as SvnProvider;
			if (p == null)
			{
				return false;
			}

			if ((String.Compare(this.ServerName, p.ServerName, true) != 0) || (String.Compare(this.Protocol, p.Protocol, true) != 0) || (this.Port != p.Port))
			{
				return false;
			}
			
			return true;
		}

		public override int GetHashCode()
		{
			// The fields that Equals compares, without regard to case.
			return StringComparer.CurrentCultureIgnoreCase.GetHashCode(this.ServerName + "|" + this.Protocol + "|" + this.Port);
		}

		public override string VersionUnitName
		{
			get
			{
				return "revision";
			}
		}

		public override ExtractionType[] ExtractionTypesForFile
		{
			get
			{
				// Both extraction getters return this same array instance, not a copy.
				return this._ExtractionTypes;
			}
		}
        
		public override ExtractionType[] ExtractionTypesForFolder
		{
			get
			{
				return this._ExtractionTypes;
			}
		}

        #region IConfigurable Members

        public override bool IsSettingsSupported
        {
            get
            {
                return true;
            }
        }

        public override void ShowSettingsForm(string registryKey)
        {
            // Seeds the dialog with the stored svn.exe path, or the default install path when none
            // is stored. On OK, it writes the executable and proxy values under
            // registryKey\Subversion, points the static SvnClient.UtilExe at the new executable
            // and reloads settings so cfgProxy matches what was saved. Cancel changes nothing.
            using (SvnSettingsForm frmSettings = new SvnSettingsForm("svn.exe"))
            {
                frmSettings.textExe.Text = RegistryWork.GetStringValue(registryKey+ @"\Subversion", "SvnExe", DefaultUtilPath);
                frmSettings.Text = "Subversion Settings";
                frmSettings.LoadSettings(registryKey);

                if (frmSettings.ShowDialog() == DialogResult.OK)
                {
                    string commonPath = @"\Subversion";

                    // save common settings               
                    RegistryWork.SetValue("SvnExe", registryKey + commonPath, frmSettings.textExe.Text);                
                    // save proxy settings
                    RegistryWork.SetValue("EnableProxy", registryKey + commonPath, frmSettings.proxyControl.EnableProxy.Checked);
                    RegistryWork.SetValue("ProxyServer", registryKey + commonPath, frmSettings.proxyControl.Server.Text);                
                    RegistryWork.SetValue("Port", registryKey + commonPath, frmSettings.proxyControl.Port.Text);
                    RegistryWork.SetValue("Username", registryKey + commonPath, frmSettings.proxyControl.User.Text);
                    RegistryWork.SetValue("Password", registryKey + commonPath, frmSettings.proxyControl.Password.Text);
                    RegistryWork.SetValue("Exceptions", registryKey + commonPath, frmSettings.proxyControl.Exceptions.Text);

                    // UtilExe is set through the type, so the new path applies to every SvnClient,
                    // not only this provider's.
                    SvnClient.UtilExe = frmSettings.textExe.Text;
                    LoadSettings(registryKey);
                }
            }
        }

        /// <summary>
        /// Built by LoadSettings and null until LoadSettings first runs.
        /// </summary>
        internal ConfigInfo cfgProxy;
        public override void LoadSettings(string registryKey)
        {
            // Uses the default install path for a missing executable and empty strings for missing
            // proxy values. The proxy counts as enabled only when EnableProxy reads true, in any
            // letter case.
            string commonPath = @"\Subversion";
            // laod common settings
            SvnClient.UtilExe   = RegistryWork.GetStringValue(registryKey + commonPath, "SvnExe", DefaultUtilPath);

            // load proxy settings
            bool proxyEnabled  = string.Compare(RegistryWork.GetStringValue(registryKey + commonPath, "EnableProxy", string.Empty), "true", true) == 0;
            string server      = RegistryWork.GetStringValue(registryKey + commonPath, "ProxyServer", string.Empty);
            string port        = RegistryWork.GetStringValue(registryKey + commonPath, "Port", string.Empty);
            string username    = RegistryWork.GetStringValue(registryKey + commonPath, "Username", string.Empty);
            string password    = RegistryWork.GetStringValue(registryKey + commonPath, "Password", string.Empty);
            string exceptions  = RegistryWork.GetStringValue(registryKey + commonPath, "Exceptions", string.Empty);
            this.cfgProxy = new ConfigInfo(proxyEnabled, server, port, username, password, exceptions);
        }

        private string DefaultUtilPath
        {
            get
            {
                // For example, a Program Files folder of C:\Program Files gives C:\Program
                // Files\Subversion\bin\svn.exe.
                string PFDir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                return PFDir + @"\Subversion\bin\svn.exe";
            }
        }

		private bool IsSvnUtil(string path)
		{
			// Sets the shared executable path even when the check then fails. The executable is
			// accepted only when the out attribute of the /text node starts with "svn,", in any
			// case. Any client error counts as not svn.
			SvnClient.UtilExe = path;
			string error;
			XmlDocument versionClient = this.SVNClient.GetVersionClient (out error);
			if (!string.IsNullOrEmpty (error))
			{
				return false;
			}
			XmlNode versionNode = versionClient.SelectSingleNode("/text");
			if (!versionNode.Attributes["out"].Value.StartsWith("svn,", StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}
			return true;
		}

        public override bool VerifySettings(out string error)
        {
            // Checks in order that a path is set, that the file exists and that it reports itself
            // as svn; the first failure supplies the message.
            if (string.IsNullOrEmpty(SvnClient.UtilExe) ||
                !File.Exists(SvnClient.UtilExe))
            {
                error = "The executable file svn.exe was not found. Please specify the correct path in the Tools -> Options -> Source Control Providers.";
                return false;
            }
			
			if (!IsSvnUtil(SvnClient.UtilExe))
			{
				error = "The specified version of svn.exe is not supported.";
				return false;
			}
            
            error = String.Empty;
            return true;
        }

        #endregion

        public override SCResult CreatePossible(string sourcePath)
        {
            // Walks up from the full URL to the nearest existing ancestor and succeeds if one is
            // found. The walk stops once no slash is left, so this method returns an error instead
            // of throwing.
            string fullPath = this.GetFullPath(sourcePath);
            bool isPossible = false;
            while (!(isPossible = this.IsExist(fullPath)) && fullPath.Contains("/"))
            {
                fullPath = GetDirectoryName(fullPath, "/");
            }

            if (!isPossible)
            {
                return new SCResult(string.Format("Impossible to create root folder for path '{0}'. Please create the repository first.", sourcePath), ResultType.Error);
            }

            return null;
        }

        public override SCResult CheckoutFolder(string folderInRepo, string localFolder, VersionFilter filter, object sync, bool includeSubfolder)
        {
            // Checks out the nearest existing ancestor, as Checkout does. includeSubfolder is
            // dropped whenever it had to climb, so subfolders are included only when the requested
            // folder itself exists.
            folderInRepo = this.GetFullPath(folderInRepo);
            while (!this.IsExist(folderInRepo))
            {
                folderInRepo = GetDirectoryName(folderInRepo, "/");
                includeSubfolder = false;
            }

            string error;
            bool result = SVNClient.CheckOut(folderInRepo, localFolder, includeSubfolder, out error);

            if (!result)
            {
                return new SCResult(error, ResultType.Error);
            }

            return null;
        }

        public override string CorrectPath(string path)
        {
            if (path == null)
            {
                // Null becomes empty. Pairs of slashes are replaced left to right without overlap,
                // so a//b becomes a/b and a///b becomes a//b.
                return string.Empty;
            }
            return path.Replace("//", "/");
        }
    }
}
