/*
 * Runs the built Host.exe under mono as a separate process in a fresh folder holding
 * connection.xml, feeds it commands on standard input and checks its output line by line. The
 * Subversion test reads the fixture's shared repository through a file URL; the TFS test uses a
 * new local folder as its workspace.
 */
using System;
using System.IO;
using JALMENIA.SourceControl.Gui;
using Xunit;

namespace JALMENIA.Tests
{
	/// <summary>
	/// The example host started as a program, for each provider, one command per input line.
	/// </summary>
	public class ExampleHostTests : IClassFixture<SvnFixture>
	{
		private readonly SvnFixture fixture;

		public ExampleHostTests(SvnFixture fixture)
		{
			this.fixture = fixture;
		}

		private static string[] RunHost(string provider, string connection, string input)
		{
			string folder = TestSupport.NewFolder("host");
			File.WriteAllText(Path.Combine(folder, "connection.xml"), connection);
			string host = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Host.exe");
			string output = TestSupport.Run("mono", "\"" + host + "\" " + provider + " connection.xml", null, input, folder);
			// Carriage returns are dropped and trailing newlines trimmed first, so each output
			// line becomes one entry, with no empty last entry, whichever line endings the host
			// writes.
			return output.Replace("\r", string.Empty).TrimEnd('\n').Split('\n');
		}

		[Fact]
		public void Svn_ConnectsListsGetsAndShowsHistory()
		{
			// The host reads its svn path from its own registry key, not the fixture's, so it is
			// written here.
			RegistryWork.SetValue("SvnExe", @"Software\JALMENIA\Host\Subversion", "/usr/bin/svn");
			string[] output = RunHost("svn", "<connection ServerName=\"" + fixture.Shared + "\" Protocol=\"file\" Port=\"\" Login=\"\" />",
				"connect\nfiles trunk/db file\nget trunk/db/a.sql version 2\nhistory \"trunk/db/a.sql\"\nfrobnicate\n");
			Assert.Equal("ok", output[0]);
			Assert.StartsWith("3\tFile\ttrunk/db/a.sql\t", output[2]);
			Assert.StartsWith("2\tFile\ttrunk/db/b.sql\t", output[3]);
			// The get line starts with the path and revision 2. Its third tab field is the local
			// file written, which holds the revision 2 text v1 a rather than the latest v2 a.
			Assert.Equal("trunk/db/a.sql\t2", output[5].Substring(0, 16));
			Assert.Equal("v1 a", File.ReadAllText(output[5].Split('\t')[2]));
			// History runs newest first: the edit of revision 3, then the add of revision 2.
			Assert.EndsWith("\tModified\tedit a", output[7]);
			Assert.EndsWith("\tAdded\tfirst files", output[8]);
			// The unknown command frobnicate is answered with the usage line.
			Assert.StartsWith("usage: connection | settings", output[9]);
		}

		[Fact]
		public void Tfs_MapsAddsChecksInLabelsAndShowsHistory()
		{
			string workspace = TestSupport.NewFolder("host-ws");
			File.WriteAllText(Path.Combine(workspace, "a.sql"), "a");
			string[] output = RunHost("tfs", "<connection ServerName=\"localhost\" Protocol=\"http\" Port=\"8080\" Path=\"tfs\" />",
				"connect\nmap $/Proj " + workspace + "\nadd $/Proj/a.sql " + workspace + "/a.sql\ncheckin $/Proj " + workspace +
				" the first check-in\nlabel REL1 $/Proj first release\nlabels $/Proj/a.sql\nhistory $/Proj/a.sql\nadd $/Proj/b.sql /nowhere/b.sql\n");
			Assert.Equal(new[] { "ok", "ok", "ok", "ok", "ok", "ok" }, new ArraySegment<string>(output, 0, 6));
			Assert.Equal("REL1\t" + Environment.UserName + "\t$/Proj/a.sql\tfirst release", output[6]);
			Assert.Equal("ok", output[7]);
			Assert.StartsWith("2\tHistory\t$/Proj/a.sql\t" + Environment.UserName, output[8]);
			// Adding a file from a path outside the mapped folder is reported with the NotMapped
			// prefix.
			Assert.StartsWith("NotMapped: ", output[9]);
		}
	}
}
