using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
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
		/// Runs a program to its end and returns its output; a non-zero exit code throws.
		/// </summary>
		public static string Run(string exe, string args, IDictionary<string, string> environment = null)
		{
			ProcessStartInfo info = new ProcessStartInfo(exe, args);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			if (environment != null)
				foreach (KeyValuePair<string, string> pair in environment)
					info.EnvironmentVariables[pair.Key] = pair.Value;
			using (Process process = Process.Start(info))
			{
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
		/// dialogs; a step returns false to be tried again on the next tick. A step may open a nested
		/// dialog: the next step then runs inside it. After 30 s every open form is closed.
		/// </summary>
		public static Timer Drive(params Func<bool>[] steps)
		{
			Timer timer = new Timer();
			timer.Interval = 100;
			int next = 0;
			int ticks = 0;
			timer.Tick += delegate
			{
				int current = next;
				if (current >= steps.Length || ++ticks > 300)
				{
					timer.Stop();
					if (ticks > 300)
						foreach (Form form in new List<Form>(OpenForms<Form>()))
							form.Close();
					return;
				}
				next = current + 1;
				if (!steps[current]())
					next = current;
			};
			timer.Start();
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
	/// opened, so the base jobs run through a real provider.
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
