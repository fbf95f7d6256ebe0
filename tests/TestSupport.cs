using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using JALMENIA.SourceControl;
using JALMENIA.SourceControl.SVN;
using Xunit;

// The providers share static state (the svn path, LongPathWorker) and WinForms dialogs, so tests
// run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JALMENIA.Tests
{
	internal static class TestSupport
	{
		public static string NewFolder(string name)
		{
			string folder = Path.Combine(Path.GetTempPath(), "jalmenia-" + name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
			Directory.CreateDirectory(folder);
			return folder;
		}

		/// <summary>
		/// The connection as the host saves it: the provider's attributes on one element.
		/// </summary>
		public static XmlElement SaveConnection(BaseSourceControl provider)
		{
			StringBuilder xml = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(xml))
			{
				writer.WriteStartElement("connection");
				provider.SaveToXmlNode(writer);
				writer.WriteEndElement();
			}
			return Connection(xml.ToString());
		}

		public static XmlElement Connection(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			return doc.DocumentElement;
		}

		/// <summary>
		/// Runs a program to its end and returns its output; a non-zero exit code throws.
		/// </summary>
		public static string Run(string exe, string args, IDictionary<string, string> environment = null, string input = null, string folder = null)
		{
			ProcessStartInfo info = new ProcessStartInfo(exe, args);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			info.RedirectStandardInput = input != null;
			info.WorkingDirectory = folder ?? string.Empty;
			if (environment != null)
				foreach (KeyValuePair<string, string> pair in environment)
					info.EnvironmentVariables[pair.Key] = pair.Value;
			using (Process process = Process.Start(info))
			{
				if (input != null)
				{
					process.StandardInput.Write(input);
					process.StandardInput.Close();
				}
				string output = process.StandardOutput.ReadToEnd();
				string error = process.StandardError.ReadToEnd();
				process.WaitForExit();
				if (process.ExitCode != 0)
					throw new InvalidOperationException(exe + " " + args + ": " + error);
				return output;
			}
		}

		/// <summary>
		/// Runs the steps in order on WinForms timer ticks while the code under test shows its
		/// dialogs; a step returns false to be tried again on the next tick. Each step has a timer
		/// of its own, started before the step runs, since a step may open a nested dialog and a
		/// timer does not tick again inside its own handler. After 30 s every open form is closed.
		/// </summary>
		public static void Drive(params Func<bool>[] steps)
		{
			Chain(steps, 0, DateTime.Now.AddSeconds(30)).Start();
		}

		private static Timer Chain(Func<bool>[] steps, int index, DateTime deadline)
		{
			Timer timer = new Timer();
			timer.Interval = 100;
			Timer next = null;
			timer.Tick += delegate
			{
				timer.Stop();
				if (DateTime.Now > deadline)
				{
					foreach (Form form in OpenForms<Form>())
						form.Close();
					return;
				}
				if (next == null && index + 1 < steps.Length)
					next = Chain(steps, index + 1, deadline);
				if (next != null)
					next.Start();
				if (!steps[index]())
				{
					if (next != null)
						next.Stop();
					timer.Start();
				}
			};
			return timer;
		}

		public static List<T> OpenForms<T>() where T : Form
		{
			List<T> forms = new List<T>();
			foreach (Form form in Application.OpenForms)
				if (form is T && form.Visible)
					forms.Add((T)form);
			return forms;
		}

		public static Control Find(Control parent, string name)
		{
			return parent.Controls.Find(name, true)[0];
		}
	}

	/// <summary>
	/// The Subversion provider with naming switched on and the base library's protected helpers
	/// opened, so the base library is tested through a real provider.
	/// </summary>
	internal class OpenProvider : SvnProvider
	{
		private string name;

		public override bool NamingSupported
		{
			get { return true; }
		}

		public override string Name
		{
			get { return name; }
			set { name = value; }
		}

		public new string GetVacantFile(string fileName) { return base.GetVacantFile(fileName); }
		public new string GetVacantFolder(string folderName) { return base.GetVacantFolder(folderName); }
		public new bool DeleteFile(string fileName) { return base.DeleteFile(fileName); }
		public new bool DeleteFolder(string folderName) { return base.DeleteFolder(folderName); }
		public new void clear_readonly_flag(string file) { base.clear_readonly_flag(file); }
		public new string GetLocalRootFolder(string sourceRootFolder) { return base.GetLocalRootFolder(sourceRootFolder); }
	}
}
