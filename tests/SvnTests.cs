/*
 * Exercises the Subversion provider end to end: its connection panel and saved connection XML, the
 * settings dialog and registry values, browsing, getting files and folders by revision or date,
 * history, working-copy changes, tags, and path rules. The tests run against repositories supplied
 * by the shared fixture, reached over file URLs and over http. From their assertions, the shared
 * repository has trunk/db/a.sql, trunk/db/b.sql and trunk/db/sub/c.sql. These were added in
 * revision 2, and revision 3 edits a.sql. Tests that commit work on a fresh repository from
 * NewRepository so the shared one stays unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using JALMENIA.SourceControl;
using JALMENIA.SourceControl.Gui;
using JALMENIA.SourceControl.SVN;
using Microsoft.Win32;
using Xunit;

namespace JALMENIA.Tests
{
	/// <summary>
	/// IClassFixture makes xUnit build one SvnFixture and hand it to every test in this class, so
	/// the repositories and server it prepares are set up once.
	/// </summary>
	public class SvnTests : IClassFixture<SvnFixture>
	{
		/// <summary>
		/// Shared fixture, giving repository paths and ready-made connections; tests only read from
		/// it.
		/// </summary>
		private readonly SvnFixture fixture;

		public SvnTests(SvnFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>
		/// Reduces a listing to the repository paths it holds, so a whole listing can be compared
		/// in one assertion.
		/// </summary>
		private static List<string> Names(List<SCItemVersion> items)
		{
			return items.ConvertAll(item => item.SourceFile);
		}

		[Fact]
		public void Panel_ProtocolsPortDigitsFileRepository_AndValidate()
		{
			SvnProvider provider = new SvnProvider();
			// The panel has to sit on a shown form before its controls answer to the radio-button
			// changes below.
			using (Form form = new Form())
			{
				form.Controls.Add(provider.Panel);
				form.Show();
				// Every parameter control is looked up by name inside the "groupParams" group, so
				// renaming a control in the panel breaks this test.
				Control group = provider.Panel.Controls["groupParams"];
				RadioButton http = (RadioButton)group.Controls["radioHttp"];
				RadioButton file = (RadioButton)group.Controls["radioFile"];
				TextBox port = (TextBox)group.Controls["textPort"];
				// Http is the default protocol. The svn+ssh choice is hidden while https, svn and
				// file are offered.
				Assert.True(http.Checked);
				Assert.True(group.Controls["radioHttps"].Visible && group.Controls["radioSvn"].Visible && file.Visible);
				Assert.False(group.Controls["radioSvnSsh"].Visible);

				// OnKeyPress is protected, so reflection is used to feed keys to the port box. 'a'
				// must come back Handled (rejected), while the digit '7' and backspace (char 8)
				// must pass through.
				MethodInfo onKeyPress = typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance);
				foreach (char key in new char[] { 'a', '7', (char)8 })
				{
					KeyPressEventArgs e = new KeyPressEventArgs(key);
					onKeyPress.Invoke(port, new object[] { e });
					Assert.Equal(key == 'a', e.Handled);
				}

				// Choosing the file protocol relabels the server box as a repository path,
				// disables the port and shows the browse button. Going back to http undoes all
				// three.
				file.Checked = true;
				Assert.Equal("&Repository", group.Controls["labelServerName"].Text);
				Assert.False(port.Enabled);
				Assert.True(group.Controls["buttonBrowse"].Visible);
				http.Checked = true;
				Assert.Equal("&Server name", group.Controls["labelServerName"].Text);
				Assert.True(port.Enabled);
				Assert.False(group.Controls["buttonBrowse"].Visible);

				string error;
				// An empty server name fails validation with this exact message. Any name at all
				// then passes.
				Assert.False(provider.Validate(provider.Panel, out error));
				Assert.Equal("Please specify the server name.", error);
				group.Controls["textServer"].Text = "svn.example";
				Assert.True(provider.Validate(provider.Panel, out error));
				// Validate refuses a panel that is not the provider's own with an
				// ArgumentException.
				Assert.Throws<ArgumentException>(() => provider.Validate(new Panel(), out error));
			}
		}

		[Fact]
		public void ConnectionXml_SavesLoadsAndEquals()
		{
			// The constructor arguments are server, port and protocol, as the two inequality
			// checks below show by changing the port and then the protocol.
			SvnProvider provider = new SvnProvider("svn.example", "8443", "https");
			provider.Username = "user";
			provider.Password = "secret";
			SvnProvider loaded = new SvnProvider();
			string error;
			XmlElement saved = TestSupport.SaveConnection(provider);
			// The password must not appear as plain text in the saved XML, yet it has to come back
			// intact on load.
			Assert.DoesNotContain("secret", saved.OuterXml);
			loaded.LoadFromXmlNode(saved, out error);
			Assert.Equal(string.Empty, error);
			Assert.True(provider.Equals(loaded));
			Assert.Equal("secret", loaded.Password);
			Assert.Equal("svn.example", loaded.Name);
			// Equality depends on port and protocol as well as server, so changing either one
			// alone makes the providers unequal.
			Assert.False(provider.Equals(new SvnProvider("svn.example", "8080", "https")));
			Assert.False(provider.Equals(new SvnProvider("svn.example", "8443", "http")));
			// A Password attribute written as plain text is still accepted and read as it stands.
			loaded.LoadFromXmlNode(TestSupport.Connection("<connection ServerName=\"s\" Protocol=\"http\" Login=\"u\" Password=\"plain\" />"), out error);
			Assert.Equal("plain", loaded.Password);
		}

		/// <summary>
		/// Each row breaks one attribute, and the error must start with that attribute's code: no
		/// ServerName gives 1200, no Protocol 1201, an unknown protocol 1202, a non-numeric port
		/// 1204, no Login 1301, and a Login without a Password 1302. Rows with Login="" need no
		/// password.
		/// </summary>
		[Theory]
		[InlineData("Protocol=\"http\" Login=\"\"", 1200)]
		[InlineData("ServerName=\"s\" Login=\"\"", 1201)]
		[InlineData("ServerName=\"s\" Protocol=\"ftp\" Login=\"\"", 1202)]
		[InlineData("ServerName=\"s\" Protocol=\"http\" Port=\"80a\" Login=\"\"", 1204)]
		[InlineData("ServerName=\"s\" Protocol=\"http\" Port=\"80\"", 1301)]
		[InlineData("ServerName=\"s\" Protocol=\"http\" Port=\"80\" Login=\"u\"", 1302)]
		public void LoadFromXmlNode_ReportsEachMissingOrBadAttribute(string attributes, int code)
		{
			string error;
			new SvnProvider().LoadFromXmlNode(TestSupport.Connection("<connection " + attributes + " />"), out error);
			Assert.StartsWith("Error " + code + ".", error);
		}

		/// <summary>
		/// Reads one text box of the dialog's proxy control through public fields found by
		/// reflection: proxyControl on the form, then the named field on it.
		/// </summary>
		private static TextBox ProxyBox(Form form, string name)
		{
			object proxy = form.GetType().GetField("proxyControl").GetValue(form);
			return (TextBox)proxy.GetType().GetField(name).GetValue(proxy);
		}

		/// <summary>
		/// Same route as ProxyBox, for the check box that switches the proxy on.
		/// </summary>
		private static CheckBox EnableProxy(Form form)
		{
			object proxy = form.GetType().GetField("proxyControl").GetValue(form);
			return (CheckBox)proxy.GetType().GetField("EnableProxy").GetValue(proxy);
		}

		[Fact]
		public void SettingsDialog_SavesExeAndProxy_LoadSettingsAndVerifySettings()
		{
			// A subkey with a fresh GUID keeps this test's saved settings apart from other tests
			// and earlier runs.
			string key = SvnFixture.SETTINGS_KEY + @"\Settings-" + Guid.NewGuid().ToString("N");
			string folder = TestSupport.NewFolder("s3");
			string svnExe = Path.Combine(folder, "svn.exe");
			// Links a file named svn.exe to the system svn, so the path carries the expected file
			// name and still runs a real client.
			TestSupport.Run("ln", "-s /usr/bin/svn \"" + svnExe + "\"");
			SvnProvider provider = new SvnProvider();
			provider.LoadSettings(key);
			Assert.True(provider.IsSettingsSupported);

			string[] proxyValues = { "127.0.0.1", "3128", "proxyuser", "proxypassword", "localhost" };
			string[] proxyFields = { "Server", "Port", "User", "Password", "Exceptions" };
			// ShowSettingsForm is modal and blocks, so the typing is queued first. The step
			// returns false until the dialog is visible, then fills the executable and proxy
			// fields and clicks OK.
			TestSupport.Drive(delegate
			{
				SettingsForm form = TestSupport.OpenForms<SettingsForm>().Find(f => f.Text == "Subversion Settings");
				if (form == null)
					return false;
				form.textExe.Text = svnExe;
				EnableProxy(form).Checked = true;
				for (int i = 0; i < proxyFields.Length; i++)
					ProxyBox(form, proxyFields[i]).Text = proxyValues[i];
				form.AcceptButton.PerformClick();
				return true;
			});
			provider.ShowSettingsForm(key);
			string error;
			// The error text is given as the assertion message, so a failed check shows why.
			Assert.True(provider.VerifySettings(out error), error);

			// The saved values come back into the dialog through its LoadSettings.
			string exeShown = null;
			bool proxyShown = false;
			List<string> shown = new List<string>();
			// A second run of the dialog only reads the fields back and cancels, so nothing is
			// saved again.
			TestSupport.Drive(delegate
			{
				SettingsForm form = TestSupport.OpenForms<SettingsForm>().Find(f => f.Text == "Subversion Settings");
				if (form == null)
					return false;
				exeShown = form.textExe.Text;
				proxyShown = EnableProxy(form).Checked;
				foreach (string field in proxyFields)
					shown.Add(ProxyBox(form, field).Text);
				form.CancelButton.PerformClick();
				return true;
			});
			provider.ShowSettingsForm(key);
			Assert.Equal(svnExe, exeShown);
			Assert.True(proxyShown);
			Assert.Equal(proxyValues, shown.ToArray());
		}

		[Fact]
		public void VerifySettings_RefusesAMissingFileAndAProgramThatIsNotSvn()
		{
			string key = SvnFixture.SETTINGS_KEY + @"\Settings-" + Guid.NewGuid().ToString("N");
			SvnProvider provider = new SvnProvider();
			string error;
			// LoadSettings reads SvnExe from the Subversion subkey under the key it is given, so
			// writing the value there directly sets the executable.
			RegistryWork.SetValue("SvnExe", key + @"\Subversion", "/no/such/svn.exe");
			provider.LoadSettings(key);
			Assert.False(provider.VerifySettings(out error));
			Assert.StartsWith("The executable file svn.exe was not found.", error);

			// /bin/echo exists and runs, but its output is not an svn version, so the check fails
			// on the version rather than on the path.
			RegistryWork.SetValue("SvnExe", key + @"\Subversion", "/bin/echo");
			provider.LoadSettings(key);
			Assert.False(provider.VerifySettings(out error));
			Assert.Equal("The specified version of svn.exe is not supported.", error);
		}

		[Fact]
		public void Connect_AndGetRoot_OverFileAndHttp()
		{
			SvnProvider local = fixture.Connect(fixture.Shared);
			string error;
			// A file-URL connection reports "/" as its root for any path, with an empty error
			// string rather than null.
			Assert.Equal("/", local.GetRoot("trunk/db", out error));
			Assert.Equal(string.Empty, error);
			// Connecting to a repository path that does not exist must throw.
			Assert.ThrowsAny<Exception>(() => fixture.Connect(Path.Combine(fixture.Root, "repos", "missing")));

			SvnProvider http = fixture.ConnectHttp();
			// Over http the root is the repository parent "svn", and RootRepositories reports the
			// same value.
			Assert.Equal("svn", http.GetRoot(string.Empty, out error));
			Assert.Equal(string.Empty, error);
			Assert.Equal("svn", http.RootRepositories);
			// FreePort gives a port with nothing listening, so connecting there must throw.
			Assert.ThrowsAny<Exception>(() => fixture.Connect("127.0.0.1", "http", SvnFixture.FreePort().ToString()));
		}

		[Fact]
		public void LoadFilesList_FiltersByType_ListsRepositories_AndMissingPathIsOk()
		{
			SvnProvider provider = fixture.Connect(fixture.Shared);
			List<SCItemVersion> items;
			// Success is a null result. The File filter yields the two files in name order, the
			// Folder filter yields only sub, and Any yields all three.
			Assert.Null(provider.LoadFilesList("trunk/db", SCItemType.File, out items));
			Assert.Equal(new[] { "trunk/db/a.sql", "trunk/db/b.sql" }, Names(items).ToArray());
			// a.sql was last changed in revision 3, so its listed version is 3.
			Assert.Equal(3, items[0].VersionID);
			Assert.Null(provider.LoadFilesList("trunk/db", SCItemType.Folder, out items));
			Assert.Equal(new[] { "trunk/db/sub" }, Names(items).ToArray());
			Assert.Null(provider.LoadFilesList("trunk/db", SCItemType.Any, out items));
			Assert.Equal(3, items.Count);

			// A missing path under a reachable repository is not an error: the result is
			// EverythingOk with an empty list, not null.
			SCResult result = provider.LoadFilesList("trunk/nothere", SCItemType.Any, out items);
			Assert.Equal(ResultType.EverythingOk, result.Type);
			Assert.Empty(items);

			SvnProvider http = fixture.ConnectHttp();
			// Listing the http parent shows each repository as a folder. A top-level name that
			// does not exist is an error there.
			Assert.Null(http.LoadFilesList("svn", SCItemType.Any, out items));
			Assert.Contains("shared", Names(items));
			Assert.Contains("empty", Names(items));
			Assert.Equal(SCItemType.Folder, items[0].Type);
			Assert.Equal(ResultType.Error, http.LoadFilesList("nothere", SCItemType.Any, out items).Type);
		}

		[Fact]
		public void GetFile_Latest_ByDate_ByRevision()
		{
			SvnProvider provider = fixture.Connect(fixture.Shared);
			SCLoadedVersion loaded;
			// The latest copy of a.sql is the revision 3 text, and its source path comes back
			// unchanged.
			Assert.Null(provider.LoadLastVersion("trunk/db/a.sql", out loaded));
			Assert.Equal("v2 a", File.ReadAllText(loaded.LocalPath));
			Assert.Equal(3, loaded.VersionID);
			Assert.Equal("trunk/db/a.sql", loaded.SourcePath);

			// 2020-01-04 falls after the revision 2 commit (2020-01-03 12:00 UTC, asserted in the
			// history test) and before revision 3, so the first text is returned.
			Assert.Null(provider.LoadVersionByDate("trunk/db/a.sql", new DateTime(2020, 1, 4), out loaded));
			Assert.Equal("v1 a", File.ReadAllText(loaded.LocalPath));
			Assert.Equal(2, loaded.VersionID);

			Assert.Null(provider.LoadVersionByVersionID("trunk/db/a.sql", 2, out loaded));
			Assert.Equal("v1 a", File.ReadAllText(loaded.LocalPath));
			// A copy taken by revision must not be placed directly in LocalFolder.
			Assert.NotEqual(Path.GetDirectoryName(loaded.LocalPath), provider.LocalFolder);
		}

		[Fact]
		public void GetFile_RefusesAFolderAndAMissingFile()
		{
			SvnProvider provider = fixture.Connect(fixture.Shared);
			SCLoadedVersion loaded;
			// A folder passed where a file is expected is refused with the generic incorrect-path
			// message.
			Assert.Equal("Specified path is incorrect. Please specify the correct one.", provider.LoadLastVersion("trunk/db", out loaded).Message);
			Assert.Equal(ResultType.Error, provider.LoadLastVersion("trunk/db/nothere.sql", out loaded).Type);
			Assert.Null(loaded);
			// A date before the first commit has no version to return, so it is an error.
			Assert.Equal(ResultType.Error, provider.LoadVersionByDate("trunk/db/a.sql", new DateTime(2019, 1, 1), out loaded).Type);
		}

		[Fact]
		public void GetFolder_Latest_ByDate_ByRevision_WithAndWithoutSubfolders()
		{
			SvnProvider provider = fixture.Connect(fixture.Shared);
			List<SCLoadedVersion> loaded;
			string localRoot;
			// Recursive loads list files in path order and mirror the folder tree under localRoot,
			// with paths taken relative to the loaded folder.
			Assert.Null(provider.LoadFolderLatest("trunk", true, out loaded, out localRoot));
			Assert.Equal(new[] { "trunk/db/a.sql", "trunk/db/b.sql", "trunk/db/sub/c.sql" }, loaded.ConvertAll(v => v.SourcePath).ToArray());
			Assert.Equal("v2 a", File.ReadAllText(loaded[0].LocalPath));
			Assert.Equal("v1 c", File.ReadAllText(Path.Combine(localRoot, "db", "sub", "c.sql")));

			Assert.Null(provider.LoadFolderByDate("trunk/db", new DateTime(2020, 1, 4), true, out loaded, out localRoot));
			Assert.Equal("v1 a", File.ReadAllText(Path.Combine(localRoot, "a.sql")));

			// With subfolders off, only the folder's own files are fetched and no sub folder is
			// created.
			Assert.Null(provider.LoadFolderByVersionID("trunk/db", 3, false, out loaded, out localRoot));
			Assert.Equal("v2 a", File.ReadAllText(Path.Combine(localRoot, "a.sql")));
			Assert.False(Directory.Exists(Path.Combine(localRoot, "sub")));

			// A file passed as a folder is refused with the same message as a folder passed as a
			// file.
			Assert.Equal("Specified path is incorrect. Please specify the correct one.",
				provider.LoadFolderLatest("trunk/db/a.sql", true, out loaded, out localRoot).Message);
		}

		[Fact]
		public void History_ActionsMessages_AndIsLastVersion()
		{
			SvnProvider provider = fixture.Connect(fixture.Shared);
			List<SCItemVersion> versions;
			// History runs newest first: revision 3 "Modified", then revision 2 "Added", with
			// commit messages, user and time.
			Assert.Null(provider.LoadHistory("trunk/db/a.sql", out versions));
			Assert.Equal(2, versions.Count);
			Assert.Equal(3, versions[0].VersionID);
			Assert.Equal("Modified", versions[0].Action);
			Assert.Equal("edit a", versions[0].Message);
			Assert.Equal("Added", versions[1].Action);
			Assert.Equal("first files", versions[1].Message);
			Assert.Equal(SCItemType.History, versions[1].Type);
			Assert.Equal(Environment.UserName, versions[1].User);
			// Compared in UTC, so the check does not depend on the machine's time zone.
			Assert.Equal(new DateTime(2020, 1, 3, 12, 0, 0, DateTimeKind.Utc), versions[1].ModifiedDate.ToUniversalTime());
			Assert.True(provider.IsHistorySupportedMessage);

			// IsLastVersion is true only for the newest revision. A missing file gives false
			// rather than an error.
			Assert.True(provider.IsLastVersion("trunk/db/a.sql", 3));
			Assert.False(provider.IsLastVersion("trunk/db/a.sql", 2));
			Assert.False(provider.IsLastVersion("trunk/db/nothere.sql", 3));
			Assert.Equal(ResultType.Error, provider.LoadHistory("trunk/db/nothere.sql", out versions).Type);
		}

		[Fact]
		public void WorkingCopy_CheckoutAddCheckinUndoDelete()
		{
			// A fresh repository, because this test commits and deletes.
			string repository = fixture.NewRepository("s9");
			SvnProvider provider = fixture.Connect(repository);
			string workingCopy = TestSupport.NewFolder("s9-wc");
			Assert.Null(provider.CreateMapping("trunk", workingCopy));
			Assert.True(provider.Mapped);
			// Checkout needs the mapping made first. Recursive checkout brings the latest a.sql
			// into db.
			Assert.Null(provider.CheckoutFolder("trunk", workingCopy, VersionFilter.Latest, null, true));
			Assert.Equal("v2 a", File.ReadAllText(Path.Combine(workingCopy, "db", "a.sql")));

			// A folder that does not exist yet is checked out through its parent, without subfolders.
			string partial = TestSupport.NewFolder("s9-partial");
			Assert.Null(provider.Checkout("trunk/db/new", partial, VersionFilter.Latest, null));
			Assert.True(File.Exists(Path.Combine(partial, "b.sql")));
			Assert.False(Directory.Exists(Path.Combine(partial, "sub")));

			string newFile = Path.Combine(workingCopy, "db", "new.sql");
			File.WriteAllText(newFile, "new");
			// Adding the same file a second time must also return null, so a repeated add is
			// accepted.
			Assert.Null(provider.Create("trunk/db/new.sql", newFile));
			Assert.Null(provider.Create("trunk/db/new.sql", newFile));
			string emptyFolder = Path.Combine(workingCopy, "empty");
			Directory.CreateDirectory(emptyFolder);
			Assert.Null(provider.Create("trunk/empty", emptyFolder));
			File.WriteAllText(Path.Combine(workingCopy, "db", "a.sql"), "v3 a");
			// Editing a file in the working copy does not make IsCheckedOut report it as checked
			// out.
			Assert.False(provider.IsCheckedOut("trunk/db/a.sql"));
			Assert.True(provider.CreatePossible("trunk/db/new.sql") == null);

			// Committing the mapped root sends the new file and the edit of a.sql together, so
			// a.sql moves to revision 4. The empty folder is expected not to exist afterwards.
			Assert.Null(provider.Checkin("trunk", workingCopy, "s9 commit"));
			Assert.True(provider.IsExist("trunk/db/new.sql"));
			Assert.False(provider.IsExist("trunk/empty"));
			Assert.True(provider.IsLastVersion("trunk/db/a.sql", 4));

			string fileB = Path.Combine(workingCopy, "db", "b.sql");
			File.WriteAllText(fileB, "changed");
			// UndoCheckout throws away the local edit and restores the committed text of b.sql.
			Assert.Null(provider.UndoCheckout("trunk/db/b.sql", fileB));
			Assert.Equal("v1 b", File.ReadAllText(fileB));

			// Deleting with a local file removes the file from disk, while the repository keeps
			// the item until a commit. Deleting with null removes it from the repository at once.
			Assert.Null(provider.Delete("trunk/db/new.sql", newFile));
			Assert.False(File.Exists(newFile));
			Assert.True(provider.IsExist("trunk/db/new.sql"));
			Assert.Null(provider.Delete("trunk/db/b.sql", null));
			Assert.False(provider.IsExist("trunk/db/b.sql"));

			// Removing the mapping clears Mapped.
			Assert.Null(provider.DeleteMapping());
			Assert.False(provider.Mapped);
		}

		[Fact]
		public void WorkingCopy_ErrorsComeBackAsResults()
		{
			SvnProvider provider = fixture.Connect(fixture.Shared);
			string outside = Path.Combine(TestSupport.NewFolder("s9-outside"), "x.sql");
			File.WriteAllText(outside, "x");
			// Each working-copy operation on a file outside any working copy, or on a missing
			// item, must return an Error result instead of throwing.
			Assert.Equal(ResultType.Error, provider.Create("trunk/x.sql", outside).Type);
			Assert.Equal(ResultType.Error, provider.Checkin("trunk", Path.GetDirectoryName(outside), "c").Type);
			Assert.Equal(ResultType.Error, provider.UndoCheckout("trunk/x.sql", outside).Type);
			Assert.Equal(ResultType.Error, provider.Delete("trunk/nothere.sql", null).Type);

			// A file connection to a repository that does not exist, with settings loaded from the
			// fixture's key. CreatePossible must then report that the root folder cannot be
			// created.
			SvnProvider missing = new SvnProvider(Path.Combine(fixture.Root, "repos", "missing"), "", "file");
			missing.LoadSettings(SvnFixture.SETTINGS_KEY);
			Assert.StartsWith("Impossible to create root folder", missing.CreatePossible("trunk/x.sql").Message);
		}

		[Fact]
		public void Tags_FromTrunkAndBranch_AndLabelRules()
		{
			string repository = fixture.NewRepository("s10");
			SvnProvider provider = fixture.Connect(repository);
			// Tagging trunk/db creates tags/REL1 with db as its top folder. Reusing the name is
			// refused with a message starting "The '".
			Assert.Null(provider.CreateLabel("REL1", "trunk/db", "first release"));
			Assert.True(provider.IsExist("tags/REL1/db/a.sql"));
			Assert.StartsWith("The '", provider.CreateLabel("REL1", "trunk/db", "again"));

			string url = "file://" + repository;
			// The branch is made with the svn client directly, so tagging from a branch is tested
			// on a branch the provider did not create.
			TestSupport.Run("svn", "copy -q -m branch " + url + "/trunk " + url + "/branches/b1");
			Assert.Null(provider.CreateLabel("REL2", "branches/b1/db", "from a branch"));
			Assert.True(provider.IsExist("tags/REL2/db/sub/c.sql"));

			// Labels may start from trunk or branches, shown by an empty string. A path under tags
			// is refused.
			Assert.Equal(string.Empty, provider.CanCreateLabelOn("trunk/db"));
			Assert.Equal(string.Empty, provider.CanCreateLabelOn("branches/b1"));
			Assert.StartsWith("Unable to create the label", provider.CanCreateLabelOn("tags/REL1"));
			Assert.Null(provider.CheckLabelName("REL-3"));
			// A colon and a trailing space make a label name invalid, while a hyphen is allowed.
			Assert.StartsWith("The label name 'a:b'", provider.CheckLabelName("a:b"));
			Assert.NotNull(provider.CheckLabelName("trailing "));
		}

		[Fact]
		public void PathRules()
		{
			SvnProvider provider = new SvnProvider();
			// A leading "$/" and backslash separators are both accepted. A '*' inside a name makes
			// the path incorrect.
			Assert.Null(provider.CheckPath("$/trunk/db/a.sql", false));
			Assert.Null(provider.CheckPath(@"trunk\db\a.sql", false));
			Assert.Equal("Specified path is incorrect. Please specify the correct one.", provider.CheckPath("trunk/a*b.sql", false));
			// A 245-character folder segment is refused with the second argument true, but
			// accepted with false and a file name appended.
			Assert.StartsWith("The path for '", provider.CheckPath("trunk/" + new string('d', 245), true));
			Assert.Null(provider.CheckPath("trunk/" + new string('d', 245) + "/dbo.t.Table.sql", false));
			Assert.True(provider.ValidateFileName("a.sql"));
			Assert.False(provider.ValidateFileName("a|b.sql"));
			// Each invalid character becomes the given marker followed by its code in hex: '*'
			// (0x2A) gives "$2A" and '?' (0x3F) gives "$3F".
			Assert.Equal("a$2Ab$3F.sql", provider.CorrectFileName("a*b?.sql", '$'));
			// Doubled separators collapse to one, and null becomes an empty string.
			Assert.Equal("trunk/db", provider.CorrectPath("trunk//db"));
			Assert.Equal(string.Empty, provider.CorrectPath(null));
			Assert.True(provider.WarnWhenUpdating("trunk/db"));
		}

		[Fact]
		public void ProxyOptionsReachHttpCommands_AndCommandsComeFromTheRegistry()
		{
			// The proxy settings point at a free port where nothing listens, so any http command
			// sent through the proxy must fail.
			string key = SvnFixture.SETTINGS_KEY + @"\Proxy-" + Guid.NewGuid().ToString("N");
			RegistryWork.SetValue("SvnExe", key + @"\Subversion", "/usr/bin/svn");
			RegistryWork.SetValue("EnableProxy", key + @"\Subversion", "True");
			RegistryWork.SetValue("ProxyServer", key + @"\Subversion", "127.0.0.1");
			RegistryWork.SetValue("Port", key + @"\Subversion", SvnFixture.FreePort().ToString());
			List<SCItemVersion> items;
			// The same http connection with and without these settings: the proxied listing
			// errors, while the direct one succeeds.
			SvnProvider proxied = fixture.ConnectHttp(key);
			Assert.Equal(ResultType.Error, proxied.LoadFilesList("svn/shared/trunk", SCItemType.Any, out items).Type);
			SvnProvider direct = fixture.ConnectHttp();
			Assert.Null(direct.LoadFilesList("svn/shared/trunk", SCItemType.Any, out items));
			Assert.Equal(new[] { "svn/shared/trunk/db" }, Names(items).ToArray());

			// Proxy options are for http(s) only.
			Assert.Null(fixture.Connect(fixture.Shared, "file", "", key).LoadFilesList("trunk", SCItemType.Any, out items));

			// The list command template can be overridden per user in the registry. Adding -R
			// makes the listing recursive, so c.sql in db/sub appears.
			const string commands = @"Software\TalriNor\SQL Examiner\SourceControlProviders\Subversion\Commands";
			RegistryWork.SetValue("list", commands, " list \"%1\" %2 -R ");
			try
			{
				Assert.Null(direct.LoadFilesList("svn/shared/trunk", SCItemType.File, out items));
				Assert.Contains("svn/shared/trunk/db/sub/c.sql", Names(items));
			}
			finally
			{
				// The override is removed even on failure, so later tests get the default list
				// command.
				using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(commands, true))
					regKey.DeleteValue("list");
			}
		}
	}
}
