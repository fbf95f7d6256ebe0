/*
 * Exercises TfsProvider through its panel, its connection XML and a server reached over that
 * connection. The tests cover browsing, getting files and folders by latest, date, label and
 * changeset, history, labels, workspace changes and naming rules. Connect gives every test a
 * server name carrying a fresh GUID, so each test starts on an empty server. Populated builds one
 * fixed history on it. The workspace field must be set before Local or Write is used; xUnit makes
 * a new instance for each test, so the field is never carried between tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using JALMENIA.SourceControl;
using JALMENIA.SourceControl.TFS;
using Xunit;

namespace JALMENIA.Tests
{
	/// <summary>
	/// TfsProvider as the host uses it, over the stand-in client in stubs/; each test has a server
	/// URL, and so a server, of its own.
	/// </summary>
	public class TfsTests
	{
		/// <summary>
		/// Local folder mapped to $/Proj in the current test. Local and Write build file paths
		/// under it.
		/// </summary>
		private string workspace;

		/// <summary>
		/// The GUID in ServerName gives each call its own server. LoadFromXmlNode must report an
		/// empty error, and LocalFolder is set before Connect.
		/// </summary>
		private static TfsProvider Connect()
		{
			TfsProvider provider = new TfsProvider();
			string error;
			provider.LoadFromXmlNode(TestSupport.Connection(string.Format("<connection ServerName=\"tfs-{0}\" Protocol=\"http\" Port=\"8080\" Path=\"tfs\" />", Guid.NewGuid().ToString("N"))), out error);
			Assert.Equal(string.Empty, error);
			provider.LocalFolder = TestSupport.NewFolder("tfs-local");
			provider.Connect();
			return provider;
		}

		/// <summary>
		/// Turns a '/'-separated relative path into a file path under the workspace.
		/// </summary>
		private string Local(string relativePath)
		{
			return Path.Combine(workspace, relativePath.Replace('/', Path.DirectorySeparatorChar));
		}

		/// <summary>
		/// Creates any missing parent folders first, then writes the text and returns the full
		/// path.
		/// </summary>
		private string Write(string relativePath, string content)
		{
			string file = Local(relativePath);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, content);
			return file;
		}

		/// <summary>
		/// $/Proj mapped to a temporary folder; changeset 2 adds db/a.sql, db/b.sql and
		/// db/sub/c.sql, label REL1 takes $/Proj, changeset 3 edits a.sql.
		/// </summary>
		private TfsProvider Populated(out DateTime betweenChangesets)
		{
			// Each file is added and the three are checked in together as changeset 2, then REL1
			// is applied to $/Proj.
			TfsProvider provider = Connect();
			workspace = TestSupport.NewFolder("tfs-ws");
			Assert.Null(provider.CreateMapping("$/Proj", workspace));
			foreach (string file in new[] { "db/a.sql", "db/b.sql", "db/sub/c.sql" })
				Assert.Null(provider.Create("$/Proj/" + file, Write(file, "v1 " + Path.GetFileNameWithoutExtension(file))));
			Assert.Null(provider.Checkin("$/Proj", workspace, "first files"));
			Assert.Null(provider.CreateLabel("REL1", "$/Proj", "first release"));
			// Taken after changeset 2. The short sleep makes changeset 3's time strictly later, so
			// a get by this date returns changeset 2.
			betweenChangesets = DateTime.Now;
			Thread.Sleep(20);
			// The edit is pended with Checkout before the file is rewritten; a check-in with
			// nothing pending fails, as ServerFailuresComeBackAsErrorResults shows.
			Assert.Null(provider.Checkout("$/Proj/db/a.sql", Local("db/a.sql"), VersionFilter.Latest, null));
			Write("db/a.sql", "v2 a");
			Assert.Null(provider.Checkin("$/Proj/db/a.sql", Local("db/a.sql"), "edit a"));
			return provider;
		}

		private static List<string> Names(List<SCItemVersion> items)
		{
			return items.ConvertAll(item => item.SourceFile);
		}

		[Fact]
		public void Panel_PreviewsTheUrl_AndValidate()
		{
			TfsProvider provider = new TfsProvider();
			Control group = provider.Panel.Controls["groupParams"];
			Control preview = provider.Panel.Controls["textPreview"];
			string error;
			// With no server name, validation fails and the preview box shows the same error text.
			Assert.False(provider.Validate(provider.Panel, out error));
			Assert.Equal("Server name cannot be empty.", error);
			Assert.Equal(error, preview.Text);

			group.Controls["textServer"].Text = "tfs.example";
			group.Controls["textPath"].Text = @"tfs\DefaultCollection";
			// The preview is built from protocol, server, the default port 8080 and the path, with
			// the path's backslash turned into a slash.
			Assert.Equal("http://tfs.example:8080/tfs/DefaultCollection", preview.Text);
			((RadioButton)group.Controls["radioHttps"]).Checked = true;
			((RadioButton)group.Controls["radioHttp"]).Checked = false;
			Assert.Equal("https://tfs.example:8080/tfs/DefaultCollection", preview.Text);
			// Description matches the preview once the fields are valid.
			Assert.Equal(preview.Text, provider.Description);
			Assert.True(provider.Validate(provider.Panel, out error));

			// A non-numeric port and a server name carrying a colon each fail validation. The
			// second failure also shows in the preview.
			group.Controls["textPort"].Text = "80a";
			Assert.False(provider.Validate(provider.Panel, out error));
			Assert.Equal("Invalid port number.", error);
			group.Controls["textPort"].Text = "8080";
			group.Controls["textServer"].Text = "tfs:8080";
			Assert.False(provider.Validate(provider.Panel, out error));
			Assert.Equal("Invalid server name.", preview.Text);
			Assert.Throws<ArgumentException>(() => provider.Validate(new Panel(), out error));
		}

		[Fact]
		public void ConnectionXml_SavesLoadsAndEquals()
		{
			TfsProvider provider = new TfsProvider();
			string error;
			// The protocol is matched without regard to case, and Description writes it in lower
			// case.
			provider.LoadFromXmlNode(TestSupport.Connection("<connection ServerName=\"tfs.example\" Protocol=\"HTTPS\" Port=\"8443\" Path=\"tfs/Coll\" />"), out error);
			Assert.Equal(string.Empty, error);
			Assert.Equal("https://tfs.example:8443/tfs/Coll", provider.Description);

			XmlElement saved = TestSupport.SaveConnection(provider);
			TfsProvider loaded = new TfsProvider();
			loaded.LoadFromXmlNode(saved, out error);
			Assert.True(provider.Equals(loaded));
			Assert.Equal("tfs.example", loaded.Name);
			// Changing only Path makes the loaded provider unequal, so Path takes part in Equals.
			saved.Attributes["Path"].Value = "tfs/Other";
			loaded.LoadFromXmlNode(saved, out error);
			Assert.False(provider.Equals(loaded));
		}

		/// <summary>
		/// Each row breaks one attribute: no ServerName gives 1100, no Protocol 1101, an unknown
		/// protocol 1102, a non-numeric port 1103, no Path 1104. An empty Path is accepted.
		/// </summary>
		[Theory]
		[InlineData("Protocol=\"http\" Port=\"8080\" Path=\"\"", 1100)]
		[InlineData("ServerName=\"s\" Port=\"8080\" Path=\"\"", 1101)]
		[InlineData("ServerName=\"s\" Protocol=\"ftp\" Port=\"8080\" Path=\"\"", 1102)]
		[InlineData("ServerName=\"s\" Protocol=\"http\" Port=\"80a\" Path=\"\"", 1103)]
		[InlineData("ServerName=\"s\" Protocol=\"http\" Port=\"8080\"", 1104)]
		public void LoadFromXmlNode_ReportsEachMissingOrBadAttribute(string attributes, int code)
		{
			string error;
			new TfsProvider().LoadFromXmlNode(TestSupport.Connection("<connection " + attributes + " />"), out error);
			Assert.StartsWith("Error " + code + ".", error);
		}

		[Fact]
		public void Connect_ReachesTheServer_AndRefusesWrongInput()
		{
			TfsProvider provider = Connect();
			// A new server has its root $/ and no team project yet.
			Assert.True(provider.IsExist("$/"));
			Assert.False(provider.IsExist("$/Proj"));

			TfsProvider empty = new TfsProvider();
			// Connect on a provider with no server name throws with the panel's message.
			Exception e = Assert.ThrowsAny<Exception>(() => empty.Connect());
			Assert.Equal("Server name cannot be empty.", e.Message);
		}

		[Fact]
		public void Browse_FilesList_TeamProjects()
		{
			DateTime between;
			TfsProvider provider = Populated(out between);
			List<SCItemVersion> items;
			// File versions follow the last change to each file, so a.sql is 3 and b.sql is 2.
			Assert.Null(provider.LoadFilesList("$/Proj/db", SCItemType.File, out items));
			Assert.Equal(new[] { "$/Proj/db/a.sql", "$/Proj/db/b.sql" }, Names(items).ToArray());
			Assert.Equal(new[] { 3, 2 }, items.ConvertAll(i => i.VersionID).ToArray());
			// A trailing slash on the folder path is accepted. Listing $/ gives the team projects.
			Assert.Null(provider.LoadFilesList("$/Proj/db/", SCItemType.Folder, out items));
			Assert.Equal(new[] { "$/Proj/db/sub" }, Names(items).ToArray());
			Assert.Null(provider.LoadFilesList("$/", SCItemType.Any, out items));
			Assert.Equal(new[] { "$/Proj" }, Names(items).ToArray());
			// Unlike the Subversion provider, a missing folder here is an Error result.
			Assert.Equal(ResultType.Error, provider.LoadFilesList("$/Proj/nothere", SCItemType.Any, out items).Type);

			string error;
			// GetRoot gives the team project of a path and leaves error null. A path in an unknown
			// project gives "$", and a path without "$/" gives the team-project error.
			Assert.Equal("$/Proj", provider.GetRoot("$/Proj/db/a.sql", out error));
			Assert.Null(error);
			Assert.Equal("$/Proj", provider.RootRepositories);
			Assert.Equal("$", provider.GetRoot("$/Other/x.sql", out error));
			Assert.Null(error);
			provider.GetRoot("Proj/x.sql", out error);
			Assert.Equal("The path 'Proj/x.sql' is not in a team project.", error);
			// A new folder inside an existing project can be created. A path in a project that
			// does not exist is refused.
			Assert.Null(provider.CreatePossible("$/Proj/new/x.sql"));
			Assert.StartsWith("Impossible to create root folder", provider.CreatePossible("$/Other/x.sql").Message);
		}

		[Fact]
		public void GetFile_Latest_ByDate_ByLabel_ByChangeset()
		{
			DateTime between;
			TfsProvider provider = Populated(out between);
			// Four ways to get a file are offered, and versions are called changesets.
			Assert.Equal(4, provider.ExtractionTypesForFile.Length);
			Assert.Equal("changeset", provider.VersionUnitName);
			SCLoadedVersion loaded;
			Assert.Null(provider.LoadLastVersion("$/Proj/db/a.sql", out loaded));
			Assert.Equal("v2 a", File.ReadAllText(loaded.LocalPath));
			Assert.Equal(3, loaded.VersionID);
			// The date falls between changesets 2 and 3, and REL1 was applied after changeset 2,
			// so both return the first text.
			Assert.Null(provider.LoadVersionByDate("$/Proj/db/a.sql", between, out loaded));
			Assert.Equal("v1 a", File.ReadAllText(loaded.LocalPath));
			Assert.Equal(2, loaded.VersionID);
			Assert.Null(provider.LoadVersionByLabel("$/Proj/db/a.sql", "REL1", out loaded));
			Assert.Equal("v1 a", File.ReadAllText(loaded.LocalPath));
			Assert.Null(provider.LoadVersionByVersionID("$/Proj/db/a.sql", 2, out loaded));
			Assert.Equal("v1 a", File.ReadAllText(loaded.LocalPath));
			// Files got here are placed under LocalFolder.
			Assert.StartsWith(provider.LocalFolder, loaded.LocalPath);
		}

		[Fact]
		public void GetFile_RefusesAFolderAMissingFileAndAMissingLabel()
		{
			DateTime between;
			TfsProvider provider = Populated(out between);
			SCLoadedVersion loaded;
			Assert.Equal("Specified path is incorrect. Please specify the correct one.", provider.LoadLastVersion("$/Proj/db", out loaded).Message);
			// Changeset 1 comes before a.sql was added, so getting it fails.
			Assert.Equal(ResultType.Error, provider.LoadVersionByVersionID("$/Proj/db/a.sql", 1, out loaded).Type);
			Assert.Equal("The label 'NOPE' does not exist.", provider.LoadVersionByLabel("$/Proj/db/a.sql", "NOPE", out loaded).Message);
			// loaded is left null after the failed get.
			Assert.Null(loaded);
		}

		[Fact]
		public void GetFolder_Latest_ByDate_ByLabel_ByChangeset()
		{
			DateTime between;
			TfsProvider provider = Populated(out between);
			List<SCLoadedVersion> loaded;
			string localRoot;
			// Recursive loads list files in path order, and localRoot mirrors the folder tree.
			Assert.Null(provider.LoadFolderLatest("$/Proj", true, out loaded, out localRoot));
			Assert.Equal(new[] { "$/Proj/db/a.sql", "$/Proj/db/b.sql", "$/Proj/db/sub/c.sql" }, loaded.ConvertAll(v => v.SourcePath).ToArray());
			Assert.Equal("v2 a", File.ReadAllText(Path.Combine(localRoot, "db", "a.sql")));
			Assert.Equal("v1 c", File.ReadAllText(loaded[2].LocalPath));

			// Without subfolders only db's own two files are fetched.
			Assert.Null(provider.LoadFolderByDate("$/Proj/db", between, false, out loaded, out localRoot));
			Assert.Equal(new[] { "$/Proj/db/a.sql", "$/Proj/db/b.sql" }, loaded.ConvertAll(v => v.SourcePath).ToArray());
			Assert.Equal("v1 a", File.ReadAllText(Path.Combine(localRoot, "a.sql")));
			Assert.Null(provider.LoadFolderByLabel("$/Proj/db", "REL1", true, out loaded, out localRoot));
			Assert.Equal("v1 a", File.ReadAllText(Path.Combine(localRoot, "a.sql")));
			Assert.Null(provider.LoadFolderByVersionID("$/Proj/db", 3, true, out loaded, out localRoot));
			Assert.Equal("v2 a", File.ReadAllText(Path.Combine(localRoot, "a.sql")));

			Assert.Equal(ResultType.Error, provider.LoadFolderLatest("$/Proj/db/a.sql", true, out loaded, out localRoot).Type);
			// Passing a file as a folder, or a changeset before the folder existed, is an Error
			// result.
			Assert.Equal(ResultType.Error, provider.LoadFolderByVersionID("$/Proj", 1, true, out loaded, out localRoot).Type);
		}

		[Fact]
		public void History_AndIsLastVersion()
		{
			DateTime between;
			TfsProvider provider = Populated(out between);
			List<SCItemVersion> versions;
			// History runs newest first, with the actions "Edit" then "Add". The dates straddle
			// the time taken between the changesets.
			Assert.Null(provider.LoadHistory("$/Proj/db/a.sql", out versions));
			Assert.Equal(new[] { 3, 2 }, versions.ConvertAll(v => v.VersionID).ToArray());
			Assert.Equal(new[] { "Edit", "Add" }, versions.ConvertAll(v => v.Action).ToArray());
			Assert.Equal(Environment.UserName, versions[0].User);
			Assert.Equal(SCItemType.History, versions[0].Type);
			Assert.True(versions[0].ModifiedDate > between && versions[1].ModifiedDate < between);

			// After b.sql is deleted and checked in, the folder's history gains a "Delete" entry
			// at its head.
			Assert.Null(provider.Delete("$/Proj/db/b.sql", Local("db/b.sql")));
			Assert.Null(provider.Checkin("$/Proj/db/b.sql", Local("db/b.sql"), "drop b"));
			Assert.Null(provider.LoadHistory("$/Proj/db", out versions));
			Assert.Equal(new[] { "Delete", "Edit", "Add" }, versions.ConvertAll(v => v.Action).ToArray());

			Assert.True(provider.IsLastVersion("$/Proj/db/a.sql", 3));
			Assert.False(provider.IsLastVersion("$/Proj/db/a.sql", 2));
			// A deleted file's last changeset no longer counts as its latest version.
			Assert.False(provider.IsLastVersion("$/Proj/db/b.sql", 2));
			Assert.Equal(ResultType.Error, provider.LoadHistory("$/Proj/nothere.sql", out versions).Type);
		}

		[Fact]
		public void Labels_CreateReplaceAndList()
		{
			DateTime between;
			TfsProvider provider = Populated(out between);
			List<SCLabel> labels;
			// a.sql carries only REL1, with the user and comment it was created with.
			Assert.Null(provider.LoadLables("$/Proj/db/a.sql", out labels));
			Assert.Single(labels);
			Assert.Equal("REL1", labels[0].Name);
			Assert.Equal(Environment.UserName, labels[0].User);
			Assert.Equal("first release", labels[0].Comment);

			// Applying an existing label name again moves it to the current version, so REL1 now
			// returns the "v2 a" text.
			Assert.Null(provider.CreateLabel("REL1", "$/Proj/db", "moved"));
			SCLoadedVersion loaded;
			Assert.Null(provider.LoadVersionByLabel("$/Proj/db/a.sql", "REL1", out loaded));
			Assert.Equal("v2 a", File.ReadAllText(loaded.LocalPath));
			// A label may have a null comment. c.sql sits under both labelled folders, so it
			// carries REL1 and REL2, while a.sql keeps only REL1.
			Assert.Null(provider.CreateLabel("REL2", "$/Proj/db/sub", null));
			Assert.Null(provider.LoadLables("$/Proj/db/sub/c.sql", out labels));
			Assert.Equal(new[] { "REL1", "REL2" }, labels.ConvertAll(l => l.Name).ToArray());
			Assert.Null(provider.LoadLables("$/Proj/db/a.sql", out labels));
			Assert.Equal(new[] { "REL1" }, labels.ConvertAll(l => l.Name).ToArray());

			// Labelling a path that does not exist fails, and '@' is refused in a label name.
			Assert.NotNull(provider.CreateLabel("REL3", "$/Proj/nothere", "none"));
			Assert.StartsWith("The label name 'REL@1'", provider.CheckLabelName("REL@1"));
		}

		[Fact]
		public void Workspace_AddCheckinCheckoutUndoDelete()
		{
			TfsProvider provider = Connect();
			workspace = TestSupport.NewFolder("tfs-ws");
			Assert.Null(provider.CreateMapping("$/Proj", workspace));
			Assert.True(provider.Mapped);
			string a = Write("a.sql", "v1 a");
			string b = Write("b.sql", "v1 b");
			Assert.Null(provider.Create("$/Proj/a.sql", a));
			Assert.Null(provider.Create("$/Proj/b.sql", b));
			// The array overloads take server paths and local files in parallel, matched by index.
			Assert.Null(provider.Checkin(new[] { "$/Proj/a.sql", "$/Proj/b.sql" }, new[] { a, b }, "two files"));
			Assert.True(provider.IsExist("$/Proj/a.sql") && provider.IsExist("$/Proj/b.sql"));

			// Checking out pends an edit on both files. Checking in a.sql alone clears its
			// checked-out state, and undoing b.sql restores its committed text.
			Assert.Null(provider.Checkout(new[] { "$/Proj/a.sql", "$/Proj/b.sql" }, new[] { a, b }, VersionFilter.Latest, null));
			Assert.True(provider.IsCheckedOut("$/Proj/a.sql"));
			File.WriteAllText(a, "v2 a");
			File.WriteAllText(b, "v2 b");
			Assert.Null(provider.Checkin("$/Proj/a.sql", a, "edit a"));
			Assert.False(provider.IsCheckedOut("$/Proj/a.sql"));
			Assert.Null(provider.UndoCheckout("$/Proj/b.sql", b));
			Assert.Equal("v1 b", File.ReadAllText(b));

			// Checking out the folder pends edits on every file under it again. The array
			// UndoCheckout then throws away the "v3 a" change.
			Assert.Null(provider.CheckoutFolder("$/Proj", workspace, VersionFilter.Latest, null, true));
			Assert.True(provider.IsCheckedOut("$/Proj/b.sql"));
			File.WriteAllText(a, "v3 a");
			Assert.Null(provider.UndoCheckout(new[] { "$/Proj/a.sql", "$/Proj/b.sql" }));
			Assert.Equal("v2 a", File.ReadAllText(a));

			// Delete removes the local file at once, but the item leaves the server only when the
			// deletion is checked in.
			Assert.Null(provider.Delete("$/Proj/a.sql", a));
			Assert.False(File.Exists(a));
			Assert.Null(provider.Checkin("$/Proj/a.sql", a, "drop a"));
			Assert.False(provider.IsExist("$/Proj/a.sql"));

			Assert.Null(provider.DeleteMapping());
			Assert.False(provider.Mapped);
			// Once the mapping is removed, workspace operations answer NotMapped instead of
			// erroring.
			Assert.Equal(ResultType.NotMapped, provider.Checkout("$/Proj/b.sql", b, VersionFilter.Latest, null).Type);
		}

		[Fact]
		public void DeleteEmptyFolders_PendsTheDeleteOfFoldersWithoutFiles()
		{
			TfsProvider provider = Connect();
			workspace = TestSupport.NewFolder("tfs-ws");
			Assert.Null(provider.CreateMapping("$/Proj", workspace));
			string keep = Write("keep/x.sql", "x");
			Directory.CreateDirectory(Local("empty/inner"));
			Assert.Null(provider.Create("$/Proj/keep/x.sql", keep));
			// The empty folder is added and checked in on its own, so it exists on the server.
			Assert.Null(provider.Create("$/Proj/empty/inner", Local("empty/inner")));
			Assert.Null(provider.Checkin("$/Proj", workspace, "folders"));
			Assert.True(provider.IsExist("$/Proj/empty/inner"));

			// Pends deletes for folders that hold no files, recursively, so "empty" goes along
			// with "inner". The check-in commits them, and "keep" stays.
			provider.DeleteEmptyFolders("$/Proj", true);
			Assert.Null(provider.Checkin("$/Proj", workspace, "drop empty folders"));
			Assert.False(provider.IsExist("$/Proj/empty"));
			Assert.True(provider.IsExist("$/Proj/keep/x.sql"));
		}

		[Fact]
		public void ServerFailuresComeBackAsErrorResults()
		{
			TfsProvider provider = Connect();
			workspace = TestSupport.NewFolder("tfs-ws");
			string outside = Path.Combine(TestSupport.NewFolder("tfs-outside"), "x.sql");
			File.WriteAllText(outside, "x");
			// A file outside any mapped folder is NotMapped, before the mapping exists and after
			// it.
			Assert.Equal(ResultType.NotMapped, provider.Create("$/Proj/x.sql", outside).Type);
			Assert.Null(provider.CreateMapping("$/Proj", workspace));
			Assert.Equal(ResultType.NotMapped, provider.Create("$/Proj/x.sql", outside).Type);

			string a = Write("a.sql", "a");
			// The server's messages come back as the result text: no pending changes, a duplicate
			// add, a missing item, and a local file that is gone.
			Assert.Equal("There are no pending changes.", provider.Checkin("$/Proj/a.sql", a, "nothing").Message);
			Assert.Null(provider.Create("$/Proj/a.sql", a));
			Assert.Equal("The item $/Proj/a.sql already exists.", provider.Create("$/Proj/a.sql", a).Message);
			Assert.Equal("The item $/Proj/nothere.sql does not exist.", provider.Delete("$/Proj/nothere.sql", null).Message);
			Assert.Equal("$/Proj/nothere.sql does not exist.", provider.Checkout("$/Proj/nothere.sql", Local("nothere.sql"), VersionFilter.Latest, null).Message);
			File.Delete(a);
			Assert.Equal("The file " + a + " could not be found.", provider.Checkin("$/Proj/a.sql", a, "gone").Message);
			// Destroy is not available and throws NotImplementedException.
			Assert.Throws<NotImplementedException>(() => provider.Destroy("$/Proj/a.sql"));
		}

		[Fact]
		public void PathAndLabelRules()
		{
			TfsProvider provider = new TfsProvider();
			Assert.Null(provider.CheckPath("$/Proj/db/a.sql", false));
			// A ';' makes a path incorrect. A 245-character folder segment is refused when the
			// second argument is true.
			Assert.Equal("Specified path is incorrect. Please specify the correct one.", provider.CheckPath("$/Proj/a;b.sql", false));
			Assert.StartsWith("The path for '", provider.CheckPath("$/Proj/" + new string('d', 245), true));
			Assert.True(provider.ValidateFileName("a.sql"));
			Assert.False(provider.ValidateFileName("a|b.sql"));
			// Each invalid character becomes the marker followed by its hex code: ';' (0x3B) gives
			// "$3B" and '*' (0x2A) gives "$2A".
			Assert.Equal("a$3Bb$2A.sql", provider.CorrectFileName("a;b*.sql", '$'));
			// Spaces are allowed in label names, while a trailing '.' or a '/' is refused.
			Assert.Null(provider.CheckLabelName("REL 1"));
			Assert.NotNull(provider.CheckLabelName("REL."));
			Assert.NotNull(provider.CheckLabelName("REL/1"));
			Assert.True(provider.UnicodePathsSupported);
		}
	}
}
