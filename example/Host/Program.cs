/*
 * Console host that drives one source-control provider, SVN or TFS, chosen by the first argument.
 * Main creates the provider, gives it the current directory as its local folder and loads its
 * settings from the registry. When the connection file exists, Main also loads the connection from
 * that file's root element. Each non-blank line on standard input is then split into words and
 * dispatched by Run to one provider call, whose result is printed. ShowConnection writes the file
 * back in the format Main reads. Exceptions from a command are printed and the loop goes on, so
 * one failing line does not end the session.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using JALMENIA.SourceControl;
using JALMENIA.SourceControl.SVN;
using JALMENIA.SourceControl.TFS;

namespace JALMENIA.Host
{
	/// <summary>
	/// Does the host program's part for one provider: settings, the connection file, and one
	/// BaseSourceControl call per line read from standard input.
	/// </summary>
	internal static class Program
	{
		private const string REGISTRY_KEY = @"Software\JALMENIA\Host";
		private const string USAGE = "usage: connection | settings | connect | root PATH | files PATH [file|folder|any] | get PATH [date D|version N|label L] | getfolder PATH [date D|version N|label L] [norecurse] | history PATH | islast PATH N | labels PATH | label NAME PATH COMMENT | map SOURCE LOCAL | unmap | checkout SOURCE LOCAL | checkoutfolder SOURCE LOCAL | add SOURCE LOCAL | delete SOURCE [LOCAL] | checkin SOURCE LOCAL COMMENT | undo SOURCE LOCAL | exists PATH | checkedout PATH | possible PATH | checkpath PATH";

		[STAThread]
		private static int Main(string[] args)
		{
			// Exit code 2 means a wrong argument list. Names other than tfs and svn are refused
			// here, so CreateProvider's fallback to SVN only ever sees "svn".
			if (args.Length != 2 || (args[0] != "svn" && args[0] != "tfs"))
			{
				Console.WriteLine("usage: Host.exe svn|tfs CONNECTION.xml");
				return 2;
			}
			BaseSourceControl provider = CreateProvider(args[0]);
			provider.LocalFolder = Environment.CurrentDirectory;
			provider.LoadSettings(REGISTRY_KEY);
			string connectionFile = args[1];
			// A missing file is not an error; the connection command can create it later.
			if (File.Exists(connectionFile))
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(connectionFile);
				string error;
				provider.LoadFromXmlNode(doc.DocumentElement, out error);
				if (!string.IsNullOrEmpty(error))
					Console.WriteLine(error);
			}
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				if (line.Trim().Length == 0)
					continue;
				try
				{
					Run(provider, connectionFile, line);
				}
				catch (Exception e)
				{
					// Unwraps every nested TargetInvocationException, so the message shown is the
					// innermost one.
					while (e is TargetInvocationException && e.InnerException != null)
						e = e.InnerException;
					Console.WriteLine("exception: " + e.Message);
				}
			}
			return 0;
		}

		private static BaseSourceControl CreateProvider(string name)
		{
			if (name == "tfs")
				return new TfsProvider();
			return new SvnProvider();
		}

		private static void Run(BaseSourceControl provider, string connectionFile, string line)
		{
			string command = line.Trim().Split(' ')[0];
			// label and checkin end with free text, so their fourth word takes the rest of the
			// line. "checkin $/P/a.cs C:\w\a.cs fix build" yields the comment "fix build". Every
			// other command is split at each word.
			int wordCount = command == "label" || command == "checkin" ? 4 : int.MaxValue;
			string[] a = Split(line, wordCount);
			string error;
			SCLoadedVersion loaded;
			List<SCLoadedVersion> loadedList;
			List<SCItemVersion> items;
			string localFolder;
			// Cases are keyed by command and argument count, so "get $/P/a.cs" matches get/1. A
			// known command with the wrong number of words, or an unknown filter keyword that
			// breaks out, ends at the usage text.
			switch (command + "/" + (a.Length - 1))
			{
				case "connection/0":
					ShowConnection(provider, connectionFile);
					return;
				case "settings/0":
					provider.ShowSettingsForm(REGISTRY_KEY);
					Console.WriteLine(provider.VerifySettings(out error) ? "ok" : error);
					return;
				case "connect/0":
					provider.Connect();
					Console.WriteLine("ok");
					return;
				case "root/1":
					string root = provider.GetRoot(a[1], out error);
					Console.WriteLine(string.IsNullOrEmpty(error) ? root : error);
					return;
				case "files/1":
				case "files/2":
					SCItemType type = a.Length == 2 ? SCItemType.Any : (SCItemType)Enum.Parse(typeof(SCItemType), a[2], true);
					Print(provider.LoadFilesList(a[1], type, out items), items);
					return;
				case "get/1":
					Print(provider.LoadLastVersion(a[1], out loaded), loaded);
					return;
				case "get/3":
					if (a[2] == "date")
						Print(provider.LoadVersionByDate(a[1], ParseDate(a[3]), out loaded), loaded);
					else if (a[2] == "version")
						Print(provider.LoadVersionByVersionID(a[1], int.Parse(a[3]), out loaded), loaded);
					else if (a[2] == "label")
						Print(provider.LoadVersionByLabel(a[1], a[3], out loaded), loaded);
					else
						break;
					return;
				case "getfolder/1":
				case "getfolder/2":
				case "getfolder/3":
				case "getfolder/4":
					// A trailing norecurse turns recursion off and is not counted as a filter
					// word. "getfolder $/P version 42 norecurse" has five words, so filterWords is
					// 5 - 3 = 2; "getfolder $/P" gives 0.
					bool recurse = a[a.Length - 1] != "norecurse";
					int filterWords = a.Length - (recurse ? 2 : 3);
					if (filterWords == 0)
						Print(provider.LoadFolderLatest(a[1], recurse, out loadedList, out localFolder), loadedList, localFolder);
					else if (filterWords == 2 && a[2] == "date")
						Print(provider.LoadFolderByDate(a[1], ParseDate(a[3]), recurse, out loadedList, out localFolder), loadedList, localFolder);
					else if (filterWords == 2 && a[2] == "version")
						Print(provider.LoadFolderByVersionID(a[1], int.Parse(a[3]), recurse, out loadedList, out localFolder), loadedList, localFolder);
					else if (filterWords == 2 && a[2] == "label")
						Print(provider.LoadFolderByLabel(a[1], a[3], recurse, out loadedList, out localFolder), loadedList, localFolder);
					else
						break;
					return;
				case "history/1":
					Print(provider.LoadHistory(a[1], out items), items);
					return;
				case "islast/2":
					Console.WriteLine(provider.IsLastVersion(a[1], int.Parse(a[2])));
					return;
				case "labels/1":
					List<SCLabel> labels;
					SCResult result = provider.LoadLables(a[1], out labels);
					Print(result);
					if (labels != null)
						foreach (SCLabel label in labels)
							Console.WriteLine("{0}\t{1}\t{2}\t{3}", label.Name, label.User, label.SourceFile, label.Comment);
					return;
				case "label/3":
					error = provider.CreateLabel(a[1], a[2], a[3]);
					Console.WriteLine(error ?? "ok");
					return;
				case "map/2":
					Print(provider.CreateMapping(a[1], a[2]));
					return;
				case "unmap/0":
					Print(provider.DeleteMapping());
					return;
				case "checkout/2":
					Print(provider.Checkout(a[1], a[2], VersionFilter.Latest, null));
					return;
				case "checkoutfolder/2":
					Print(provider.CheckoutFolder(a[1], a[2], VersionFilter.Latest, null, true));
					return;
				case "add/2":
					Print(provider.Create(a[1], a[2]));
					return;
				case "delete/1":
				case "delete/2":
					// The local path is optional; without it the provider gets null.
					Print(provider.Delete(a[1], a.Length == 3 ? a[2] : null));
					return;
				case "checkin/3":
					Print(provider.Checkin(a[1], a[2], a[3]));
					return;
				case "undo/2":
					Print(provider.UndoCheckout(a[1], a[2]));
					return;
				case "exists/1":
					Console.WriteLine(provider.IsExist(a[1]));
					return;
				case "checkedout/1":
					Console.WriteLine(provider.IsCheckedOut(a[1]));
					return;
				case "possible/1":
					Print(provider.CreatePossible(a[1]));
					return;
				case "checkpath/1":
					// A trailing '/' marks the path as a folder.
					Console.WriteLine(provider.CheckPath(a[1], a[1].EndsWith("/")) ?? "ok");
					return;
			}
			Console.WriteLine(USAGE);
		}

		/// <summary>
		/// Shows the provider's panel as the host's connection dialog; on OK the panel is validated
		/// and the connection saved.
		/// </summary>
		private static void ShowConnection(BaseSourceControl provider, string connectionFile)
		{
			using (Form form = new Form())
			{
				Button ok = new Button();
				ok.Text = "OK";
				ok.DialogResult = DialogResult.OK;
				// The buttons sit 10 pixels below the provider's panel. The client area is sized
				// to whichever of the panel and Cancel reaches further right.
				ok.Location = new System.Drawing.Point(250, provider.Panel.Bottom + 10);
				Button cancel = new Button();
				cancel.Text = "Cancel";
				cancel.DialogResult = DialogResult.Cancel;
				cancel.Location = new System.Drawing.Point(335, ok.Top);
				form.Text = provider.ProviderName;
				form.ClientSize = new System.Drawing.Size(Math.Max(cancel.Right, provider.Panel.Right) + 12, ok.Bottom + 10);
				form.Controls.Add(provider.Panel);
				form.Controls.Add(ok);
				form.Controls.Add(cancel);
				form.AcceptButton = ok;
				form.CancelButton = cancel;
				DialogResult answer = form.ShowDialog();
				// The panel belongs to the provider and is reused. Removing it before the form is
				// disposed keeps it from being disposed along with the form's controls.
				form.Controls.Remove(provider.Panel);
				if (answer != DialogResult.OK)
				{
					Console.WriteLine("cancelled");
					return;
				}
			}
			string error;
			// Validation runs after the dialog closes, so invalid input is reported on the console
			// and nothing is written.
			if (!provider.Validate(provider.Panel, out error))
			{
				Console.WriteLine(error);
				return;
			}
			// An existing file is overwritten. The root element is named connection, and Main
			// later hands that element to LoadFromXmlNode, which reads the attributes
			// SaveToXmlNode writes.
			using (XmlWriter writer = XmlWriter.Create(connectionFile))
			{
				writer.WriteStartElement("connection");
				provider.SaveToXmlNode(writer);
				writer.WriteEndElement();
			}
			Console.WriteLine("ok");
		}

		/// <summary>
		/// Words separated by spaces; a double-quoted word may hold spaces, and the last of
		/// wordCount words takes the rest of the line.
		/// </summary>
		private static string[] Split(string line, int wordCount)
		{
			List<string> words = new List<string>();
			int i = 0;
			line = line.Trim();
			while (i < line.Length)
			{
				if (line[i] == ' ')
				{
					i++;
					continue;
				}
				// Once wordCount - 1 words are collected, the rest of the line is kept as it is,
				// quotes included.
				if (words.Count == wordCount - 1)
				{
					words.Add(line.Substring(i));
					break;
				}
				StringBuilder word = new StringBuilder();
				bool quoted = false;
				for (; i < line.Length && (quoted || line[i] != ' '); i++)
				{
					// Quotes are dropped and only toggle whether a space ends the word, so a"b c"d
					// gives the single word ab cd. An unclosed quote runs to the end of the line.
					if (line[i] == '"')
						quoted = !quoted;
					else
						word.Append(line[i]);
				}
				words.Add(word.ToString());
			}
			return words.ToArray();
		}

		private static DateTime ParseDate(string text)
		{
			// The invariant culture makes the text read the same under any machine locale.
			return DateTime.Parse(text, CultureInfo.InvariantCulture);
		}

		private static void Print(SCResult result)
		{
			// A null result means success.
			Console.WriteLine(result == null ? "ok" : result.Type + ": " + result.Message);
		}

		private static void Print(SCResult result, SCLoadedVersion loaded)
		{
			Print(result);
			if (loaded != null)
				Console.WriteLine("{0}\t{1}\t{2}", loaded.SourcePath, loaded.VersionID, loaded.LocalPath);
		}

		private static void Print(SCResult result, List<SCLoadedVersion> loaded, string localFolder)
		{
			Print(result);
			// The local folder line is printed even when the load failed.
			Console.WriteLine("folder: " + localFolder);
			if (loaded != null)
				foreach (SCLoadedVersion version in loaded)
					Console.WriteLine("{0}\t{1}\t{2}", version.SourcePath, version.VersionID, version.LocalPath);
		}

		private static void Print(SCResult result, List<SCItemVersion> items)
		{
			Print(result);
			if (items != null)
				foreach (SCItemVersion item in items)
					Console.WriteLine("{0}\t{1}\t{2}\t{3}\t{4:yyyy-MM-dd HH:mm:ss}\t{5}\t{6}", item.VersionID, item.Type, item.SourceFile, item.User, item.ModifiedDate, item.Action, item.Message);
		}
	}
}
