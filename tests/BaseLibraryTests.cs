/*
 * Unit tests for OpenProvider's shared behaviour and for helper classes. They cover command-line
 * templating with a registry override, saving and loading the connection name as XML, choosing
 * local folders and vacant file names, deleting files and folders that may be read-only, encoding
 * and path delimiter conversion, the settings dialog's check of the executable, long path
 * shortening and depot cloning. Tests that touch files each work in a fresh folder from
 * TestSupport.NewFolder, and the templating tests read overrides from one registry key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using JALMENIA.SourceControl;
using JALMENIA.SourceControl.Gui;
using JALMENIA.SourceControl.Perforce;
using Workers;
using Xunit;

namespace JALMENIA.Tests
{
	public class BaseLibraryTests
	{
		/// <summary>
		/// GetCmdLine looks up command overrides under this key: the tests write value cmd there,
		/// and value unset is never written, so its default template is used.
		/// </summary>
		private const string COMMANDS_KEY = @"Software\TalriNor\SQL Examiner\SourceControlProviders\JalmeniaTests";

		[Fact]
		public void GetCmdLine_FillsPlaceholders_KeepsEscapes_AndTakesRegistryOverride()
		{
			OpenProvider provider = new OpenProvider();
			// Each %n takes the nth argument, and a placeholder used twice is filled twice, as %1
			// %1 with a gives a a.
			Assert.Equal("get a -o b", provider.GetCmdLine("JalmeniaTests", "unset", "get %1 -o %2", "a", "b"));
			Assert.Equal("a a", provider.GetCmdLine("JalmeniaTests", "unset", "%1 %1", "a"));

			// The stored template run %2 %1 beats the default %1 passed in, so x and y come out
			// swapped as run y x.
			RegistryWork.SetValue("cmd", COMMANDS_KEY, "run %2 %1");
			Assert.Equal("run y x", provider.GetCmdLine("JalmeniaTests", "cmd", "default %1", "x", "y"));
		}

		[Fact]
		public void GetCmdLine_LeavesEscapedPercentNumbersBeyondArgumentsAndBareSigns()
		{
			OpenProvider provider = new OpenProvider();
			// %%1 turns into a literal %1 and is not filled. A %3 with only two arguments, a
			// percent sign after digits and a bare % all stay as written.
			Assert.Equal("%1 is a", provider.GetCmdLine("JalmeniaTests", "unset", "%%1 is %1", "a"));
			Assert.Equal("a %3 100% %", provider.GetCmdLine("JalmeniaTests", "unset", "%1 %3 100% %", "a", "b"));
		}

		[Fact]
		public void ConnectionName_SavesLoadsAndShows()
		{
			OpenProvider provider = new OpenProvider();
			provider.Name = "Main";
			XmlElement saved = TestSupport.SaveConnection(provider);
			Assert.Equal("Main", saved.Attributes["name"].Value);

			OpenProvider loaded = new OpenProvider();
			string error;
			loaded.LoadFromXmlNode(saved, out error);
			Assert.Equal(string.Empty, error);
			Assert.Equal("Main", loaded.Name);
			// ToString shows the loaded name followed by the server kind in brackets.
			Assert.Equal("Main (Subversion Server)", loaded.ToString());
		}

		[Fact]
		public void LoadFromXmlNode_WithoutName_GivesError1006AndKeepsName()
		{
			OpenProvider provider = new OpenProvider();
			provider.Name = "Kept";
			string error;
			// The element has no name attribute, so loading reports Error 1006. and the name set
			// before loading is kept.
			provider.LoadFromXmlNode(TestSupport.Connection("<connection ServerName=\"s\" Protocol=\"http\" Login=\"\" />"), out error);
			Assert.Equal("Error 1006.", error);
			Assert.Equal("Kept", provider.Name);
		}

		[Fact]
		public void LocalFolders_VacantNames_AndReadOnlyFiles()
		{
			OpenProvider provider = new OpenProvider();
			string appFolder = provider.LocalFolder;
			Assert.True(Directory.Exists(appFolder));
			string folder = TestSupport.NewFolder("b3");
			provider.LocalFolder = folder;
			Assert.Equal(folder, provider.LocalFolder);
			// An empty LocalFolder falls back to the folder the provider picked at first.
			provider.LocalFolder = string.Empty;
			Assert.Equal(appFolder, provider.LocalFolder);
			provider.LocalFolder = folder;

			// The local root is named after the last server path segment. Once Db exists, the next
			// call gives Db1.
			Assert.Equal(Path.Combine(folder, "Db"), provider.GetLocalRootFolder("$/Proj/Db"));
			Directory.CreateDirectory(Path.Combine(folder, "Db"));
			Assert.Equal(Path.Combine(folder, "Db1"), provider.GetLocalRootFolder("$/Proj/Db"));

			string file = Path.Combine(folder, "a.sql");
			File.WriteAllText(file, "x");
			File.WriteAllText(Path.Combine(folder, "a1.sql"), "x");
			// a.sql and a1.sql both exist, so the first vacant name is a2.sql.
			Assert.Equal(Path.Combine(folder, "a2.sql"), provider.GetVacantFile(file));

			File.SetAttributes(file, FileAttributes.ReadOnly | FileAttributes.Archive);
			// DeleteFile refuses a read-only file and returns false. Once the flag is cleared it
			// deletes the file, and it also returns true when the file is already gone.
			Assert.False(provider.DeleteFile(file));
			Assert.True(File.Exists(file));
			provider.clear_readonly_flag(file);
			Assert.Equal(0, (int)(File.GetAttributes(file) & FileAttributes.ReadOnly));
			Assert.True(provider.DeleteFile(file));
			Assert.False(File.Exists(file));
			Assert.True(provider.DeleteFile(file));
		}

		[Fact]
		public void DeleteFolder_StopsAtReadOnlyFile_ThenDeletesAll()
		{
			OpenProvider provider = new OpenProvider();
			string folder = TestSupport.NewFolder("b3d");
			Directory.CreateDirectory(Path.Combine(folder, "sub"));
			string locked = Path.Combine(folder, "sub", "locked.sql");
			File.WriteAllText(locked, "x");
			File.SetAttributes(locked, FileAttributes.ReadOnly);

			// One read-only file two levels down makes DeleteFolder return false and leaves that
			// file in place. A folder that no longer exists counts as deleted.
			Assert.False(provider.DeleteFolder(folder));
			Assert.True(File.Exists(locked));

			provider.clear_readonly_flag(locked);
			Assert.True(provider.DeleteFolder(folder));
			Assert.False(Directory.Exists(folder));
			Assert.True(provider.DeleteFolder(folder));
		}

		[Fact]
		public void ConvertToDefaultCoding_AndPathDelimiters()
		{
			OpenProvider provider = new OpenProvider();
			// The text is round-tripped through Encoding.Default first, so converting it to the
			// default coding must leave it unchanged.
			string text = "CREATE TABLE [t] -- " + Encoding.Default.GetString(Encoding.Default.GetBytes("é"));
			Assert.Equal(text, provider.ConvertToDefaultCoding(text));
			Assert.Equal("$/Proj/Db/t.sql", provider.to_SC_format(@"$/Proj\Db\t.sql"));
			Assert.Equal(@"$\Proj\Db\t.sql", provider.to_DOS_format("$/Proj/Db/t.sql"));
		}

		[Fact]
		public void SettingsForm_RefusesOkUntilThePathIsTheWantedExe()
		{
			string folder = TestSupport.NewFolder("b5");
			string exe = Path.Combine(folder, "tool.exe");
			File.WriteAllText(exe, "");
			bool warned = false;
			bool stayedOpen = false;
			using (SettingsForm form = new SettingsForm("tool.exe"))
			{
				form.Text = "Tool settings";
				// These steps run while ShowDialog blocks below. A step returns false when the
				// window it needs is not open yet.
				TestSupport.Drive(
					delegate
					{
						if (!form.Visible)
							return false;
						form.textExe.Text = Path.Combine(folder, "other.exe");
						form.AcceptButton.PerformClick();
						return true;
					},
					delegate
					{
						// The warning for the wrong name; closing it keeps the settings form open.
						Form box = TestSupport.OpenForms<Form>().Find(f => f != form);
						if (box == null)
							return false;
						warned = true;
						box.Close();
						return true;
					},
					delegate
					{
						stayedOpen = form.Visible;
						// A path whose folder does not exist brings up a second message box.
						form.textExe.Text = Path.Combine(folder, "missing", "tool.exe");
						form.AcceptButton.PerformClick();
						return true;
					},
					delegate
					{
						Form box = TestSupport.OpenForms<Form>().Find(f => f != form);
						if (box == null)
							return false;
						box.Close();
						return true;
					},
					delegate
					{
						// Quotes around an existing path to tool.exe are accepted and the dialog
						// closes with OK.
						form.textExe.Text = "\"" + exe + "\"";
						form.AcceptButton.PerformClick();
						return true;
					});
				DialogResult result = form.ShowDialog();
				Assert.True(warned);
				Assert.True(stayedOpen);
				Assert.Equal(DialogResult.OK, result);
			}
		}

		[Fact]
		public void LongPathWorker_ShortensLongFileNamesAndNumbersThem()
		{
			// The folder takes 242 characters, and the name adds 55 more, so the whole path passes
			// I_MAX_LENGTH.
			string folder = "/" + new string('d', 240) + "/";
			string longName = folder + "dbo.bbbbbbbbbbbbbbbbbbbb.cccccccccccccccccccc.Table.sql";
			Assert.True(longName.Length > LongPathWorker.I_MAX_LENGTH);

			string shortened = LongPathWorker.GetCorrectPath(longName);
			Assert.Equal(LongPathWorker.I_MAX_LENGTH, shortened.Length);
			Assert.StartsWith(folder + "dbo.", shortened);
			Assert.EndsWith(".Table.sql", shortened);
			// Each numbered version keeps the shortened length: 1 replaces the last character
			// before .Table.sql, and 11 replaces the last two.
			Assert.Equal(shortened.Substring(0, shortened.Length - 11) + "1.Table.sql", LongPathWorker.GetNextPathVersion);
			for (int i = 2; i <= 10; i++)
				Assert.Equal(shortened.Substring(0, shortened.Length - 10 - i.ToString().Length) + i + ".Table.sql", LongPathWorker.GetNextPathVersion);
			Assert.Equal(shortened.Substring(0, shortened.Length - 12) + "11.Table.sql", LongPathWorker.GetNextPathVersion);
			// With a.b.<30 c>.Table.sql, the middle part b. is dropped and the c part is cut to
			// five characters.
			Assert.Equal(folder + "a.ccccc.Table.sql", LongPathWorker.GetCorrectPath(folder + "a.b." + new string('c', 30) + ".Table.sql"));

			string windowsFolder = @"C:\" + new string('d', 260) + @"\";
			// A backslash path keeps its trailing separator, while /d/f.sql gives /d with none. A
			// short path passes GetCorrectPath unchanged.
			Assert.Equal(windowsFolder, LongPathWorker.GetDirectoryName(windowsFolder + "f.sql"));
			Assert.Equal("/d", LongPathWorker.GetDirectoryName("/d/f.sql"));
			Assert.Equal("/d/f.sql", LongPathWorker.GetCorrectPath("/d/f.sql"));
		}

		[Fact]
		public void ValidatePathLength_RefusesNamesItCannotShorten()
		{
			string folder = "/" + new string('d', 250) + "/";
			// Names with no middle part to cut are refused: ValidatePathLength gives null for
			// them.
			Assert.Null(LongPathWorker.ValidatePathLength(folder + "dbo.Table.sql"));
			Assert.Null(LongPathWorker.ValidatePathLength(folder + "a.b.Table.sql"));
			string longName = folder + "x" + new string('y', 20) + ".Table.sql";
			Assert.Equal(longName, LongPathWorker.GetCorrectPath(longName));
		}

		[Fact]
		public void DepotInfoClone_CopiesTheNameAndSharesPaths()
		{
			DepotInfo depot = new DepotInfo("depot", new List<string> { "//depot/db" });
			DepotInfo copy = (DepotInfo)depot.Clone();
			Assert.NotSame(depot, copy);
			Assert.Equal("depot", copy.depotName);
			// Clone gives a new object with the same name but the same Paths list, so adding
			// through the copy makes the original hold two paths.
			copy.Paths.Add("//depot/other");
			Assert.Equal(2, depot.Paths.Count);
		}
	}
}
