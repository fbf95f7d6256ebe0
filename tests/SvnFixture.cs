/*
 * Builds the Subversion servers shared by one test class. It makes repositories under a new
 * temporary folder, hands them to the Apache user, starts Apache with the test httpd.conf and
 * waits until its port answers. Apache gets the folder and port through TEST_DIR and TEST_PORT in
 * its environment, and Dispose passes the same values to stop it. Connect and ConnectHttp build
 * providers the way the host does, reading the svn path from the registry value this constructor
 * writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using JALMENIA.SourceControl.Gui;
using JALMENIA.SourceControl.SVN;
using Xunit;

namespace JALMENIA.Tests
{
	/// <summary>
	/// Subversion repositories made with svnadmin in a temporary folder, and Apache with
	/// mod_dav_svn serving them (SVNParentPath) on 127.0.0.1 at a free port.
	/// Repository "shared": r1 trunk/db, tags, branches; r2 adds trunk/db/a.sql, b.sql and
	/// sub/c.sql; r3 edits a.sql. The revisions are dated 2020-01-01, -03 and -05.
	/// </summary>
	public class SvnFixture : IDisposable
	{
		public const string SETTINGS_KEY = @"Software\JALMENIA\Tests";
		public readonly string Root;
		public readonly string Shared;
		public readonly string Port;
		private readonly Dictionary<string, string> apacheEnvironment;

		public SvnFixture()
		{
			Root = TestSupport.NewFolder("svn");
			Directory.CreateDirectory(Path.Combine(Root, "www"));
			Directory.CreateDirectory(Path.Combine(Root, "repos"));
			File.WriteAllText(Path.Combine(Root, "www", "index.html"), "<html><body>JALMENIA test server</body></html>");
			Shared = NewRepository("shared");
			// A second repository, empty, holds no revisions at all.
			TestSupport.Run("svnadmin", "create \"" + Path.Combine(Root, "repos", "empty") + "\"");
			// Apache runs as www-data, so the repositories are handed to that user to be reached
			// over http.
			TestSupport.Run("chown", "-R www-data:www-data \"" + Path.Combine(Root, "repos") + "\"");
			RegistryWork.SetValue("SvnExe", SETTINGS_KEY + @"\Subversion", "/usr/bin/svn");

			Port = FreePort().ToString();
			apacheEnvironment = new Dictionary<string, string> { { "TEST_DIR", Root }, { "TEST_PORT", Port } };
			TestSupport.Run("apache2", "-f \"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "apache", "httpd.conf") + "\" -k start", apacheEnvironment);
			// Waits up to about ten seconds, 100 tries 100 ms apart, for Apache to accept a
			// connection. If it never does, the constructor still returns without error.
			for (int i = 0; i < 100; i++)
			{
				try
				{
					using (new TcpClient("127.0.0.1", int.Parse(Port)))
						break;
				}
				catch (SocketException)
				{
					Thread.Sleep(100);
				}
			}
		}

		public static int FreePort()
		{
			// Port 0 lets the system pick a free port, and the listener is stopped at once so
			// Apache can bind that port.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>
		/// A new repository with the content described above; returns its folder.
		/// </summary>
		public string NewRepository(string name)
		{
			string repository = Path.Combine(Root, "repos", name);
			string url = "file://" + repository;
			string workingCopy = Path.Combine(Root, "wc-" + name);
			TestSupport.Run("svnadmin", "create \"" + repository + "\"");
			// --parents creates trunk/db/sub with its parents, plus tags and branches, in a single
			// commit, revision 1.
			TestSupport.Run("svn", "mkdir -q -m layout --parents " + url + "/trunk/db/sub " + url + "/tags " + url + "/branches");
			TestSupport.Run("svn", "checkout -q " + url + "/trunk \"" + workingCopy + "\"");
			File.WriteAllText(Path.Combine(workingCopy, "db", "a.sql"), "v1 a");
			File.WriteAllText(Path.Combine(workingCopy, "db", "b.sql"), "v1 b");
			File.WriteAllText(Path.Combine(workingCopy, "db", "sub", "c.sql"), "v1 c");
			// --force on the working-copy root adds every unversioned file below it, so the commit
			// that follows makes revision 2.
			TestSupport.Run("svn", "add -q --force \"" + workingCopy + "\"");
			TestSupport.Run("svn", "commit -q -m \"first files\" \"" + workingCopy + "\"");
			File.WriteAllText(Path.Combine(workingCopy, "db", "a.sql"), "v2 a");
			TestSupport.Run("svn", "commit -q -m \"edit a\" \"" + workingCopy + "\"");
			string dateFile = Path.Combine(Root, "date-" + name);
			for (int revision = 1; revision <= 3; revision++)
			{
				// revision * 2 - 1 gives days 1, 3 and 5. For revision 2 the file holds
				// 2020-01-03T12:00:00.000000Z, which svnadmin setrevprop then sets as svn:date.
				File.WriteAllText(dateFile, string.Format("2020-01-0{0}T12:00:00.000000Z", revision * 2 - 1));
				TestSupport.Run("svnadmin", string.Format("setrevprop \"{0}\" -r {1} svn:date \"{2}\"", repository, revision, dateFile));
			}
			return repository;
		}

		/// <summary>
		/// A provider as the host starts it: settings from the registry key, the connection from
		/// XML, a temporary local folder, then Connect.
		/// </summary>
		public SvnProvider Connect(string serverName, string protocol = "file", string port = "", string settingsKey = SETTINGS_KEY)
		{
			SvnProvider provider = new SvnProvider();
			provider.LoadSettings(settingsKey);
			string error;
			provider.LoadFromXmlNode(TestSupport.Connection(string.Format("<connection ServerName=\"{0}\" Protocol=\"{1}\" Port=\"{2}\" Login=\"\" />", serverName, protocol, port)), out error);
			// Any load error fails the test here, before Connect is tried.
			Assert.Equal(string.Empty, error);
			provider.LocalFolder = TestSupport.NewFolder("svn-local");
			provider.Connect();
			return provider;
		}

		public SvnProvider ConnectHttp(string settingsKey = SETTINGS_KEY)
		{
			return Connect("127.0.0.1", "http", Port, settingsKey);
		}

		public void Dispose()
		{
			try
			{
				TestSupport.Run("apache2", "-f \"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "apache", "httpd.conf") + "\" -k stop", apacheEnvironment);
			}
			finally
			{
				// The temporary folder is removed even when stopping Apache throws.
				Directory.Delete(Root, true);
			}
		}
	}
}
