/*
 * Implements the BaseSourceControl contract for Team Foundation Server through wrapper types whose
 * names start with My. Connection settings live only in the controls of a SettingsPanel: the
 * ServerName, Protocol, Port and RepositoryPath properties read and write those controls.
 * LoadFromXmlNode and SaveToXmlNode move these settings to and from XML attributes, and Connect
 * validates them and builds the version-control server object held in VCS. The browse, download,
 * history, label and workspace methods dereference VCS, so Connect has to succeed before they are
 * used. Checkout, add, delete, check-in and undo work through a workspace, found either by local
 * path or as the per-machine workspace that CreateMapping creates.
 */
namespace JALMENIA.SourceControl.TFS
{
	#region using

	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Reflection;
	using System.Windows.Forms;
	using System.Xml;

	using Workers;

	#endregion

	/// <summary>
	/// Team Foundation Server, reached through the client assemblies that AssemblyKeeper loads.
	/// </summary>
	public class TfsProvider : BaseSourceControl
	{
		private const string INCORRECT_PATH = "Specified path is incorrect. Please specify the correct one.";

		/// <summary>
		/// This panel is the only store of the connection settings. The connection properties read
		/// and write its controls, so loading XML also fills the visible panel.
		/// </summary>
		private readonly SettingsPanel settingsPanel = new SettingsPanel();

		/// <summary>
		/// Null until Connect. Each later Connect replaces it and disposes the old instance.
		/// </summary>
		private MyVersionControlServer VCS;

		/// <summary>
		/// Cache behind the Workspace property; null means it is looked up again on next use.
		/// </summary>
		private MyWorkspace _Workspace;

		/// <summary>
		/// Only CreateMapping and DeleteMapping change this, and only when they succeed. It starts
		/// false in each new instance and is not read back from the server.
		/// </summary>
		private bool _Mapped;

		/// <summary>
		/// Returned by RootRepositories. GetRoot overwrites it with the team project folder that
		/// contains the last path it was given, or with "$".
		/// </summary>
		private string RootDir = "$";

		/// <summary>
		/// The same array instance is returned for both files and folders. Each entry pairs a
		/// caption with the VersionFilter that GetVersionSpec turns into a version spec.
		/// </summary>
		private ExtractionType[] _ExtractionTypes = new ExtractionType[] {
				new ExtractionType("Latest", VersionFilter.Latest),
				new ExtractionType("By date", VersionFilter.Date),
				new ExtractionType("By label", VersionFilter.Label),
				new ExtractionType("By changeset", VersionFilter.VersionID),
			};

		public override string ProviderName
		{
			get
			{
				return "Team Foundation Server";
			}
		}

		public override string Name
		{
			get
			{
				return ServerName;
			}
			// Throws because NamingSupported is false; the display name is always the server name.
			set
			{
				throw new NotSupportedException("naming not supported");
			}
		}

		public override string Type
		{
			get
			{
				return "TFS";
			}
		}

		public override string Description
		{
			get
			{
				return ServerUrl;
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

		public override Panel Panel
		{
			get
			{
				return settingsPanel.Panel;
			}
			set
			{
				settingsPanel.Panel = value;
			}
		}

		public override string RootRepositories
		{
			get
			{
				return RootDir;
			}
		}

		#region connection

		internal string ServerName
		{
			get
			{
				return settingsPanel.textServer.Text.Trim();
			}
			set
			{
				settingsPanel.textServer.Text = value.Trim();
			}
		}

		internal string Port
		{
			get
			{
				return settingsPanel.textPort.Text;
			}
			set
			{
				settingsPanel.textPort.Text = value;
			}
		}

		internal string Protocol
		{
			get
			{
				return settingsPanel.radioHttp.Checked ? "http" : "https";
			}
			// Any value other than "https", null included, selects http.
			set
			{
				settingsPanel.radioHttps.Checked = value == "https";
				settingsPanel.radioHttp.Checked = value != "https";
			}
		}

		internal string RepositoryPath
		{
			get
			{
				return settingsPanel.textPath.Text;
			}
			set
			{
				settingsPanel.textPath.Text = value;
			}
		}

		/// <summary>
		/// The URL the panel previews, or its validation message while the input is wrong.
		/// </summary>
		internal string ServerUrl
		{
			get
			{
				return settingsPanel.GetPreview();
			}
		}

		/// <summary>
		/// Only this provider's own panel is accepted; any other panel throws instead of returning
		/// false. A null or empty message from ValidateInputData means the input is valid.
		/// </summary>
		public override bool Validate(Panel validatingPanel, out string sError)
		{
			if (validatingPanel != Panel)
			{
				throw new ArgumentException("wrong panel");
			}
			sError = settingsPanel.ValidateInputData();
			return string.IsNullOrEmpty(sError);
		}

		/// <summary>
		/// Reads the ServerName, Protocol, Port and Path attributes in that order and stops at the
		/// first missing or bad one, with its own error number from 1100 to 1104. Settings read
		/// before the failure stay in the panel. Protocol is compared lowercased, so "HTTPS" is
		/// accepted as "https". Port must parse as an integer but is kept as trimmed text, so "
		/// 8080 " becomes "8080". The base class reads its own settings only when all four
		/// attributes succeed.
		/// </summary>
		public override void LoadFromXmlNode(XmlNode initNode, out string sError)
		{
			XmlAttribute attr = initNode.Attributes["ServerName"];
			if (attr == null)
			{
				sError = "Error 1100. Unable to load source control connection parameters.";
				return;
			}
			ServerName = attr.InnerText;
			attr = initNode.Attributes["Protocol"];
			if (attr == null)
			{
				sError = "Error 1101. Unable to load source control connection parameters.";
				return;
			}
			string protocol = attr.InnerText.ToLower();
			if (protocol != "http" && protocol != "https")
			{
				sError = "Error 1102. Unable to load source control connection parameters.";
				return;
			}
			Protocol = protocol;
			attr = initNode.Attributes["Port"];
			int port;
			if (attr == null || !int.TryParse(attr.InnerText.Trim(), out port))
			{
				sError = "Error 1103. Unable to load source control connection parameters.";
				return;
			}
			Port = attr.InnerText.Trim();
			attr = initNode.Attributes["Path"];
			if (attr == null)
			{
				sError = "Error 1104. Unable to load source control connection parameters.";
				return;
			}
			RepositoryPath = attr.InnerText.Trim();

			base.LoadFromXmlNode(initNode, out sError);
		}

		/// <summary>
		/// Writes the four attribute names that LoadFromXmlNode reads, then the base class's
		/// attributes, into the element the caller has opened.
		/// </summary>
		public override void SaveToXmlNode(XmlWriter writer)
		{
			writer.WriteAttributeString("ServerName", this.ServerName);
			writer.WriteAttributeString("Protocol", this.Protocol);
			writer.WriteAttributeString("Port", this.Port);
			writer.WriteAttributeString("Path", this.RepositoryPath);

			base.SaveToXmlNode(writer);
		}

		/// <summary>
		/// Validation errors are thrown rather than returned. If Authenticate throws, VCS is left
		/// as it was, because the old server object is disposed only after authentication succeeds.
		/// The workspace cache is cleared because it came from the previous server.
		/// </summary>
		public override void Connect()
		{
			string error = settingsPanel.ValidateInputData();
			if (!string.IsNullOrEmpty(error))
			{
				throw new Exception(error);
			}
			MyTeamFoundationServer server = new MyTeamFoundationServer(ServerUrl);
			server.Authenticate();
			if (VCS != null)
			{
				VCS.Dispose();
			}
			VCS = server.GetVersionControlServer();
			_Workspace = null;
		}

		public override void TestMethod()
		{
		}

		/// <summary>
		/// Server name and repository path compare without regard to case; protocol and port must
		/// match exactly.
		/// </summary>
		public override bool Equals(object obj)
		{
			TfsProvider p = obj as TfsProvider;
			if (p == null)
			{
				return false;
			}
			return String.Compare(this.ServerName, p.ServerName, true) == 0 && this.Protocol == p.Protocol &&
				this.Port == p.Port && String.Compare(this.RepositoryPath, p.RepositoryPath, true) == 0;
		}

		/// <summary>
		/// Hashing the joined text case-insensitively keeps equal providers on equal hashes, even
		/// though Equals compares protocol and port exactly.
		/// </summary>
		public override int GetHashCode()
		{
			// The fields that Equals compares, without regard to case.
			return StringComparer.CurrentCultureIgnoreCase.GetHashCode(this.ServerName + "|" + this.Protocol + "|" + this.Port + "|" + this.RepositoryPath);
		}

		#endregion

		#region helpers

		/// <summary>
		/// The reflection wrappers throw TargetInvocationException; the client's own exception is
		/// inside it.
		/// </summary>
		private static Exception Unwrap(Exception e)
		{
			// Only one level is removed, so a nested TargetInvocationException stays wrapped.
			return (e is TargetInvocationException && e.InnerException != null) ? e.InnerException : e;
		}

		private static SCResult ErrorResult(string message)
		{
			// A null or empty message counts as success and yields null. That is how the workspace
			// calls that return error text become results.
			return string.IsNullOrEmpty(message) ? null : new SCResult(message, ResultType.Error);
		}

		/// <summary>
		/// Returns null when the get reported no failures. Otherwise returns one error whose
		/// message holds every failure message, one per line.
		/// </summary>
		private static SCResult GetResult(MyGetStatus status)
		{
			if (status.NumFailures == 0)
			{
				return null;
			}
			List<string> messages = new List<string>();
			foreach (MyFailure failure in status.GetFailures())
			{
				messages.Add(failure.Message);
			}
			return ErrorResult(string.Join(Environment.NewLine, messages.ToArray()));
		}

		private static SCResult NotMappedResult(string path)
		{
			return new SCResult(string.Format("The path '{0}' is not mapped. Please create the mapping first.", path), ResultType.NotMapped);
		}

		/// <summary>
		/// True when path is the folder itself or lies below it, compared without regard to case.
		/// Backslashes in path become slashes and trailing slashes are dropped on both sides, so
		/// "$/Proj/src\a.cs" is inside "$/Proj/". "$/Project2" is not inside "$/Proj", because a
		/// '/' must follow the folder name. Backslashes in folder are not converted.
		/// </summary>
		private static bool IsInside(string path, string folder)
		{
			path = path.Replace('\\', '/').TrimEnd('/');
			folder = folder.TrimEnd('/');
			return String.Compare(path, folder, true) == 0 || path.StartsWith(folder + "/", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Builds the text of a single version spec. A changeset gives "C" plus the number (42
		/// gives "C42"), a label gives "L" plus its name, and a date gives "D" plus the date in
		/// round-trip form with the invariant culture. For Date, filterObject must be a DateTime;
		/// Latest and any other filter ignore it.
		/// </summary>
		private MyVersionSpec GetVersionSpec(VersionFilter filter, object filterObject)
		{
			switch (filter)
			{
				case VersionFilter.Date:
					return MyVersionSpec.ParseSingleSpec("D" + ((DateTime)filterObject).ToString("o", CultureInfo.InvariantCulture), VCS.AuthenticatedUser);
				case VersionFilter.Label:
					return MyVersionSpec.ParseSingleSpec("L" + filterObject, VCS.AuthenticatedUser);
				case VersionFilter.VersionID:
					return MyVersionSpec.ParseSingleSpec("C" + filterObject, VCS.AuthenticatedUser);
				default:
					return MyVersionSpec.Latest;
			}
		}

		#endregion

		#region browse, get, history and labels

		/// <summary>
		/// Returns the first team project folder that contains path and remembers it in RootDir.
		/// With no match, RootDir falls back to "$". The error is set only when path is not under
		/// "$" at all, so a path under "$" but outside every project returns "$" with no error.
		/// </summary>
		public override string GetRoot(string path, out string error)
		{
			error = null;
			foreach (MyTeamProject project in VCS.GetAllTeamProjects(true))
			{
				if (IsInside(path, project.ServerItem))
				{
					RootDir = project.ServerItem;
					return RootDir;
				}
			}
			RootDir = "$";
			if (!IsInside(path, "$"))
			{
				error = string.Format("The path '{0}' is not in a team project.", path);
			}
			return RootDir;
		}

		/// <summary>
		/// Null means creation is possible; that requires the path to lie inside an existing team
		/// project.
		/// </summary>
		public override SCResult CreatePossible(string sourcePath)
		{
			foreach (MyTeamProject project in VCS.GetAllTeamProjects(true))
			{
				if (IsInside(sourcePath, project.ServerItem))
				{
					return null;
				}
			}
			return new SCResult(string.Format("Impossible to create root folder for path '{0}'. Please create the team project first.", sourcePath), ResultType.Error);
		}

		public override SCResult LoadFilesList(string sourceRootFolder, SCItemType includedType, out List<SCItemVersion> loadedFiles)
		{
			loadedFiles = new List<SCItemVersion>();
			try
			{
				// A one-level listing returns the folder itself as well as its children; no items
				// at all means the path does not exist.
				MyItem[] items = VCS.GetItems(sourceRootFolder, MyRecursionType.OneLevel).Items;
				if (items.Length == 0)
				{
					return new SCResult(INCORRECT_PATH, ResultType.Error);
				}
				foreach (MyItem item in items)
				{
					SCItemType type = item.ItemType == MyItemType.Folder ? SCItemType.Folder : SCItemType.File;
					// Skips the listed folder itself, and items of the wrong kind unless Any was
					// asked for.
					if (IsInside(sourceRootFolder, item.ServerItem) || (includedType != SCItemType.Any && includedType != type))
					{
						continue;
					}
					loadedFiles.Add(new SCItemVersion(item.ServerItem, type, item.ChangesetId));
				}
			}
			catch (Exception e)
			{
				return new SCResult(Unwrap(e));
			}
			return null;
		}

		private SCResult LoadVersion(string sourceFile, VersionFilter filter, object filterObject, out SCLoadedVersion loadedVersion)
		{
			loadedVersion = null;
			try
			{
				// Exactly one non-deleted file must match at the requested version; a folder or a
				// missing file gives the path error.
				MyItem[] items = VCS.GetItems(sourceFile, GetVersionSpec(filter, filterObject),
					MyRecursionType.None, MyDeletedState.NonDeleted, MyItemType.File, true).Items;
				if (items.Length != 1)
				{
					return new SCResult(INCORRECT_PATH, ResultType.Error);
				}
				// Each download goes to a folder obtained from GetVacantFolder under
				// LocalFolder\tfs. The file keeps the last segment of its server name, so
				// "$/P/src/a.cs" is saved there as a.cs.
				string localFolder = GetVacantFolder(Path.Combine(this.LocalFolder, "tfs"));
				Directory.CreateDirectory(localFolder);
				string localFile = Path.Combine(localFolder, items[0].ServerItem.Substring(items[0].ServerItem.LastIndexOf('/') + 1));
				items[0].DownloadFile(localFile);
				loadedVersion = new SCLoadedVersion(items[0].ServerItem, items[0].ChangesetId, localFile);
			}
			catch (Exception e)
			{
				return new SCResult(Unwrap(e));
			}
			return null;
		}

		public override SCResult LoadLastVersion(string sourceFile, out SCLoadedVersion loadedVersion)
		{
			return LoadVersion(sourceFile, VersionFilter.Latest, null, out loadedVersion);
		}

		public override SCResult LoadVersionByDate(string sourceFile, DateTime Date, out SCLoadedVersion loadedVersion)
		{
			return LoadVersion(sourceFile, VersionFilter.Date, Date, out loadedVersion);
		}

		public override SCResult LoadVersionByLabel(string sourceFile, string Label, out SCLoadedVersion loadedVersion)
		{
			return LoadVersion(sourceFile, VersionFilter.Label, Label, out loadedVersion);
		}

		public override SCResult LoadVersionByVersionID(string sourceFile, int versionID, out SCLoadedVersion loadedVersion)
		{
			return LoadVersion(sourceFile, VersionFilter.VersionID, versionID, out loadedVersion);
		}

		private SCResult LoadFolder(string sourceFolder, VersionFilter filter, object filterObject, bool bIncludeSubfolders,
			out List<SCLoadedVersion> loadedVersions, out string localRootFolder)
		{
			// Trailing slashes are removed so the prefix cut and the IsInside match below work on
			// the bare folder path.
			sourceFolder = to_SC_format(sourceFolder).TrimEnd('/');
			localRootFolder = GetLocalRootFolder(sourceFolder);
			loadedVersions = new List<SCLoadedVersion>();
			try
			{
				MyItem[] items = VCS.GetItems(sourceFolder, GetVersionSpec(filter, filterObject),
					bIncludeSubfolders ? MyRecursionType.Full : MyRecursionType.OneLevel, MyDeletedState.NonDeleted, MyItemType.Any, true).Items;
				// The folder's own entry is the item whose path contains sourceFolder. It must
				// exist and be a folder; otherwise the path is reported as wrong.
				MyItem folder = Array.Find(items, delegate(MyItem item) { return IsInside(sourceFolder, item.ServerItem); });
				if (folder == null || folder.ItemType != MyItemType.Folder)
				{
					return new SCResult(INCORRECT_PATH, ResultType.Error);
				}
				Directory.CreateDirectory(localRootFolder);
				foreach (MyItem item in items)
				{
					// Maps the server path, relative to the folder, onto the local layout: with
					// folder "$/P/src", item "$/P/src/a/b.cs" becomes a\b.cs under
					// localRootFolder. The folder's own entry gives an empty relative path, which
					// is the local root itself.
					string relativePath = item.ServerItem.Substring(folder.ServerItem.Length).TrimStart('/');
					string localPath = Path.Combine(localRootFolder, relativePath.Replace('/', Path.DirectorySeparatorChar));
					// Folders only create their local directory and are not listed in
					// loadedVersions.
					if (item.ItemType == MyItemType.Folder)
					{
						Directory.CreateDirectory(localPath);
						continue;
					}
					item.DownloadFile(localPath);
					loadedVersions.Add(new SCLoadedVersion(item.ServerItem, item.ChangesetId, localPath));
				}
			}
			catch (Exception e)
			{
				return new SCResult(Unwrap(e));
			}
			return null;
		}

		public override SCResult LoadFolderLatest(string sourceRootFolder, bool bIncludeSubfolders, out List<SCLoadedVersion> loadedVersions, out string localRootFolder)
		{
			return LoadFolder(sourceRootFolder, VersionFilter.Latest, null, bIncludeSubfolders, out loadedVersions, out localRootFolder);
		}

		public override SCResult LoadFolderByDate(string sourceRootFolder, DateTime Date, bool bIncludeSubfolders, out List<SCLoadedVersion> loadedVersions, out string localRootFolder)
		{
			return LoadFolder(sourceRootFolder, VersionFilter.Date, Date, bIncludeSubfolders, out loadedVersions, out localRootFolder);
		}

		public override SCResult LoadFolderByLabel(string sourceRootFolder, string Label, bool bIncludeSubfolders, out List<SCLoadedVersion> loadedVersions, out string localRootFolder)
		{
			return LoadFolder(sourceRootFolder, VersionFilter.Label, Label, bIncludeSubfolders, out loadedVersions, out localRootFolder);
		}

		public override SCResult LoadFolderByVersionID(string sourceRootFolder, int versionID, bool bIncludeSubfolders, out List<SCLoadedVersion> loadedVersions, out string localRootFolder)
		{
			return LoadFolder(sourceRootFolder, VersionFilter.VersionID, versionID, bIncludeSubfolders, out loadedVersions, out localRootFolder);
		}

		/// <summary>
		/// One entry per changeset, newest first, with the change types of the item's own changes.
		/// </summary>
		public override SCResult LoadHistory(string sourcePath, out List<SCItemVersion> versions)
		{
			versions = new List<SCItemVersion>();
			try
			{
				foreach (MyChangeset changeset in VCS.QueryHistory(sourcePath, MyVersionSpec.Latest, 0, MyRecursionType.Full,
					null, null, null, int.MaxValue, true, false))
				{
					int changeType = 0;
					foreach (MyChange change in changeset.Changes)
					{
						// A changeset can touch other items, so only changes at or below
						// sourcePath add their flags. The flags are ORed, so an edit and a rename
						// in one changeset give Edit | Rename.
						if (IsInside(change.Item.ServerItem, sourcePath))
						{
							changeType |= change.ChangeType;
						}
					}
					versions.Add(new SCItemVersion(sourcePath, SCItemType.History, changeset.ChangesetId,
						changeset.Owner, changeset.CreationDate, GetActionName(changeType)));
				}
			}
			catch (Exception e)
			{
				return new SCResult(Unwrap(e));
			}
			// An empty list here means the path had no history, which is reported as a wrong path.
			if (versions.Count == 0)
			{
				return new SCResult(INCORRECT_PATH, ResultType.Error);
			}
			return null;
		}

		/// <summary>
		/// The MyChangeType flags as words, e.g. Edit | Rename gives "Edit, Rename".
		/// </summary>
		private static string GetActionName(int changeType)
		{
			// names and flags are parallel arrays, and their order fixes the order of words in the
			// result. A value with none of these flags gives an empty string.
			string[] names = new string[] { "Add", "Edit", "Encoding", "Rename", "Delete", "Undelete", "Branch", "Merge", "Lock" };
			int[] flags = new int[] { MyChangeType.Add, MyChangeType.Edit, MyChangeType.Encoding, MyChangeType.Rename,
				MyChangeType.Delete, MyChangeType.Undelete, MyChangeType.Branch, MyChangeType.Merge, MyChangeType.Lock };
			List<string> actions = new List<string>();
			for (int i = 0; i < flags.Length; i++)
			{
				if ((changeType & flags[i]) != 0)
				{
					actions.Add(names[i]);
				}
			}
			return string.Join(", ", actions.ToArray());
		}

		public override bool IsLastVersion(string sourcePath, int versionID)
		{
			try
			{
				// Any failure, a missing item included, is reported as not latest instead of being
				// thrown.
				return VCS.GetItem(sourcePath).ChangesetId == versionID;
			}
			catch
			{
				return false;
			}
		}

		public override SCResult LoadLables(string sourcePath, out List<SCLabel> labels)
		{
			labels = new List<SCLabel>();
			try
			{
				foreach (MyVersionControlLabel label in VCS.QueryLabels(null, null, null, false, sourcePath, null, false))
				{
					labels.Add(new SCLabel(sourcePath, label.Name, label.OwnerName, label.Comment));
				}
			}
			catch (Exception e)
			{
				return new SCResult(Unwrap(e));
			}
			return null;
		}

		/// <summary>
		/// Labels the latest version of Path and all below it; null, or the error message.
		/// </summary>
		public override string CreateLabel(string Name, string Path, string Comment)
		{
			try
			{
				// The label is owned by the signed-in user.
				MyVersionControlLabel label = new MyVersionControlLabel(VCS, Name, VCS.AuthenticatedUser, null, Comment);
				MyLabelItemSpec itemSpec = new MyLabelItemSpec(new MyItemSpec(Path, MyRecursionType.Full), MyVersionSpec.Latest, false);
				VCS.CreateLabel(label, new MyLabelItemSpec[] { itemSpec }, MyLabelChildOption.Replace);
			}
			catch (Exception e)
			{
				return Unwrap(e).Message;
			}
			return null;
		}

		#endregion

		#region workspace

		/// <summary>
		/// There is one workspace name per computer, so every instance on the same machine shares
		/// it.
		/// </summary>
		private string WorkspaceName
		{
			get
			{
				return "JALMENIA_" + Environment.MachineName;
			}
		}

		/// <summary>
		/// The provider's own workspace on this computer, or null before CreateMapping.
		/// </summary>
		private MyWorkspace Workspace
		{
			get
			{
				// Re-queried when nothing is cached or the cached workspace has been deleted, as
				// after DeleteMapping. The query is limited to this computer and the signed-in
				// user.
				if (_Workspace == null || _Workspace.IsDeleted)
				{
					MyWorkspace[] found = VCS.QueryWorkspaces(WorkspaceName, VCS.AuthenticatedUser, Environment.MachineName);
					_Workspace = found.Length > 0 ? found[0] : null;
				}
				return _Workspace;
			}
		}

		/// <summary>
		/// The workspace that maps localPath, or the provider's own one when no local path is given.
		/// </summary>
		private MyWorkspace WorkspaceFor(string localPath)
		{
			// A null or empty local path selects the per-machine workspace. Otherwise the server
			// is asked which workspace maps that path, and callers treat a null answer as not
			// mapped.
			return string.IsNullOrEmpty(localPath) ? Workspace : VCS.TryGetWorkspace(localPath);
		}

		/// <summary>
		/// Reuses the named workspace if the user already owns one, else creates it, then maps
		/// sourcePath to localPath in it. Mapped becomes true only after the mapping succeeds.
		/// Unlike the Workspace property, the existence check passes no computer name.
		/// </summary>
		public override SCResult CreateMapping(string sourcePath, string localPath)
		{
			try
			{
				if (VCS.QueryWorkspaces(WorkspaceName, VCS.AuthenticatedUser, null).Length == 0)
				{
					_Workspace = VCS.CreateWorkspace(WorkspaceName, VCS.AuthenticatedUser);
				}
				else
				{
					_Workspace = VCS.GetWorkspace(WorkspaceName, VCS.AuthenticatedUser);
				}
				_Workspace.Map(sourcePath, localPath);
			}
			catch (Exception e)
			{
				return new SCResult(Unwrap(e));
			}
			this._Mapped = true;
			return null;
		}

		/// <summary>
		/// Removes every mapping of the per-machine workspace and then deletes the workspace. With
		/// no workspace at all it still succeeds and clears Mapped. The stale reference left in
		/// _Workspace is dropped on next use, because the Workspace property checks IsDeleted.
		/// </summary>
		public override SCResult DeleteMapping()
		{
			try
			{
				MyWorkspace workspace = Workspace;
				if (workspace != null)
				{
					foreach (MyWorkingFolder folder in workspace.Folders)
					{
						workspace.DeleteMapping(folder);
					}
					workspace.Delete();
				}
			}
			catch (Exception e)
			{
				return new SCResult(Unwrap(e));
			}
			this._Mapped = false;
			return null;
		}

		public override SCResult Checkout(string sourceFile, string localFile, VersionFilter filter, object sync)
		{
			return Checkout(new string[] { sourceFile }, new string[] { localFile }, filter, sync);
		}

		/// <summary>
		/// Gets the latest version over each local file, then pends the edit.
		/// </summary>
		public override SCResult Checkout(string[] sourceFiles, string[] localFiles, VersionFilter filter, object sync)
		{
			// The workspace is chosen from the first local file only, so all files are expected to
			// be mapped by that same workspace.
			MyWorkspace workspace = WorkspaceFor(localFiles[0]);
			if (workspace == null)
			{
				return NotMappedResult(localFiles[0]);
			}
			try
			{
				MyGetRequest[] requests = new MyGetRequest[sourceFiles.Length];
				for (int i = 0; i < sourceFiles.Length; i++)
				{
					requests[i] = new MyGetRequest(new MyItemSpec(sourceFiles[i], MyRecursionType.None), MyVersionSpec.Latest);
				}
				// The server's latest content overwrites each local file first. If any get fails,
				// its messages are returned and no edit is pended.
				SCResult result = GetResult(workspace.Get(requests, MyGetOptions.Overwrite));
				if (result != null)
				{
					return result;
				}
				return ErrorResult(workspace.PendEdit(localFiles));
			}
			catch (Exception e)
			{
				return new SCResult(Unwrap(e));
			}
		}

		public override SCResult CheckoutFolder(string folderInRepo, string localFolder, VersionFilter filter, object sync, bool includeSubfolder)
		{
			MyWorkspace workspace = WorkspaceFor(localFolder);
			if (workspace == null)
			{
				return NotMappedResult(localFolder);
			}
			try
			{
				// The get and the file listing below use the same recursion, so both reach the
				// same depth.
				int recursion = includeSubfolder ? MyRecursionType.Full : MyRecursionType.OneLevel;
				SCResult result = GetResult(workspace.Get(new MyGetRequest[] {
					new MyGetRequest(new MyItemSpec(folderInRepo, recursion), MyVersionSpec.Latest) }, MyGetOptions.Overwrite));
				if (result != null)
				{
					return result;
				}
				List<string> files = new List<string>();
				// Edits are pended by server path and only on files; folders are skipped.
				foreach (MyItem item in VCS.GetItems(folderInRepo, recursion).Items)
				{
					if (item.ItemType == MyItemType.File)
					{
						files.Add(item.ServerItem);
					}
				}
				return ErrorResult(workspace.PendEdit(files.ToArray()));
			}
			catch (Exception e)
			{
				return new SCResult(Unwrap(e));
			}
		}

		public override SCResult Create(string sourceFile, string localFile)
		{
			MyWorkspace workspace = WorkspaceFor(localFile);
			if (workspace == null)
			{
				return NotMappedResult(localFile);
			}
			try
			{
				return ErrorResult(workspace.PendAdd(localFile));
			}
			catch (Exception e)
			{
				return new SCResult(Unwrap(e));
			}
		}

		public override SCResult Create(string sourceFile, string localFile, string startPath, out string FirstCreated)
		{
			// FirstCreated is always sourceFile.
			FirstCreated = sourceFile;
			return Create(sourceFile, localFile);
		}

		/// <summary>
		/// Pends the delete of the local file when one is given, else of the server item.
		/// </summary>
		public override SCResult Delete(string sourceFile, string localFile)
		{
			MyWorkspace workspace = WorkspaceFor(localFile);
			if (workspace == null)
			{
				return NotMappedResult(string.IsNullOrEmpty(localFile) ? sourceFile : localFile);
			}
			try
			{
				return ErrorResult(workspace.PendDelete(string.IsNullOrEmpty(localFile) ? sourceFile : localFile));
			}
			catch (Exception e)
			{
				return new SCResult(Unwrap(e));
			}
		}

		/// <summary>
		/// Checks in, or undoes, the pending changes on the paths and below them.
		/// </summary>
		private SCResult CommitPendingChanges(string[] paths, string localPath, string comment, bool undo)
		{
			// The workspace is taken from localPath. Null picks the per-machine workspace, which
			// is what UndoCheckout with server paths relies on.
			MyWorkspace workspace = WorkspaceFor(localPath);
			if (workspace == null)
			{
				return NotMappedResult(paths[0]);
			}
			try
			{
				MyPendingChange[] changes = workspace.GetPendingChanges(paths);
				// When none of the paths has a pending change, the result is an error, not a
				// silent success.
				if (changes.Length == 0)
				{
					return new SCResult("There are no pending changes.", ResultType.Error);
				}
				// undo chooses between reverting and checking in the same set of changes; comment
				// is used only for a check-in.
				return ErrorResult(undo ? workspace.Undo(changes) : workspace.CheckIn(changes, comment));
			}
			catch (Exception e)
			{
				return new SCResult(Unwrap(e));
			}
		}

		public override SCResult Checkin(string sourceFile, string localFile, string sComment)
		{
			// The local file is both the path whose changes are committed and the key for finding
			// the workspace.
			return CommitPendingChanges(new string[] { localFile }, localFile, sComment, false);
		}

		public override SCResult Checkin(string[] sourceFiles, string[] localFiles, string sComment)
		{
			return CommitPendingChanges(localFiles, localFiles[0], sComment, false);
		}

		public override SCResult UndoCheckout(string sourceFile, string localFile)
		{
			return CommitPendingChanges(new string[] { localFile }, localFile, null, true);
		}

		public override SCResult UndoCheckout(string[] sourceFiles)
		{
			// With no local path, pending changes on these server paths are looked up in the
			// per-machine workspace.
			return CommitPendingChanges(sourceFiles, null, null, true);
		}

		public override bool IsCheckedOut(string sourceFile)
		{
			// True as soon as any matching item has a change type other than None or reports
			// another pending change. Server errors are not caught here and reach the caller.
			foreach (MyExtendedItem item in VCS.GetExtendedItems(sourceFile, MyDeletedState.NonDeleted, MyItemType.Any))
			{
				if (item.ChangeType != MyChangeType.None || item.HasOtherPendingChange)
				{
					return true;
				}
			}
			return false;
		}

		public override bool IsExist(string sourcePath)
		{
			// True when the server returns any item for the exact path, without recursion.
			return VCS.GetItems(sourcePath, MyRecursionType.None).Items.Length > 0;
		}

		public override void DeleteEmptyFolders(string sourceDir, bool deleteRoot)
		{
			// Deletes are pended in the per-machine workspace, so nothing happens until a mapping
			// exists.
			if (Workspace != null)
			{
				_DeleteEmptyFolders(sourceDir, deleteRoot);
			}
		}

		/// <summary>
		/// True when the folder holds no files at any depth; an empty folder is deleted with its
		/// parent when that is empty too, else on its own.
		/// </summary>
		private bool _DeleteEmptyFolders(string sourceDir, bool delete)
		{
			// Emptiness is reported upward from the children. Take folder A holding an empty
			// folder B and a file f: the call on B returns true without pending anything, f makes
			// A non-empty, and A then pends the delete of B. If A held only B, A would be empty
			// and B would be left to A's caller. That way one delete covers the highest empty
			// folder.
			bool empty = true;
			List<string> foldersToRemove = new List<string>();
			foreach (MyItem item in VCS.GetItems(sourceDir, MyRecursionType.OneLevel).Items)
			{
				// A one-level listing includes sourceDir itself, which is skipped so the recursion
				// only goes downward.
				if (IsInside(sourceDir, item.ServerItem))
				{
					continue;
				}
				if (item.ItemType == MyItemType.Folder && _DeleteEmptyFolders(item.ServerItem, false))
				{
					foldersToRemove.Add(item.ServerItem);
				}
				else
				{
					empty = false;
				}
			}
			if (empty && delete)
			{
				Workspace.PendDelete(sourceDir);
			}
			else if (!empty)
			{
				foreach (string folderToRemove in foldersToRemove)
				{
					Workspace.PendDelete(folderToRemove);
				}
			}
			return empty;
		}

		public override SCResult Undelete(string sourceFile)
		{
			throw new NotImplementedException("TFS");
		}

		public override SCResult Destroy(string sourcePath)
		{
			throw new NotImplementedException("TFS");
		}

		#endregion

		#region path and label rules

		public override char[] InvalidPathChars
		{
			get
			{
				// A new array is built on each access, so changes a caller makes to it don't reach
				// later calls.
				return new char[] { '"', '/', ':', '<', '>', '\\', '|', '*', '?', ';' };
			}
		}

		public override char[] InvalidLabelChars
		{
			get
			{
				// Same set as the path characters, except that '@' takes the place of ';'.
				return new char[] { '"', '/', ':', '<', '>', '\\', '|', '*', '?', '@' };
			}
		}

		public override bool UnicodePathsSupported
		{
			get
			{
				return true;
			}
		}

		public override bool ValidateFileName(string file)
		{
			return file.IndexOfAny(InvalidPathChars) == -1;
		}

		// replace symbol by its code (for example, filename*.txt => filename$2A.txt)
		public override string CorrectFileName(string file, char REPLACE_CHAR)
		{
			foreach (char invSymbol in InvalidPathChars)
			{
				// Each invalid character becomes REPLACE_CHAR plus its code in uppercase hex
				// without padding; '?' (63) gives 3F.
				file = file.Replace(invSymbol.ToString(), string.Format("{0}{1:X}", REPLACE_CHAR, (int)invSymbol));
			}
			return file;
		}

		public override string CheckLabelName(string label)
		{
			// A null label is accepted and produces no message.
			if (label == null)
			{
				return null;
			}
			// Lengths of 255 and up are refused, so the longest accepted name has 254 characters.
			if (label.IndexOfAny(InvalidLabelChars) != -1 || label.EndsWith(" ") || label.EndsWith(".") || label.Length >= 255)
			{
				return String.Format("The label name '{0}' is not supported. It must be less than 255 characters, cannot end with a space or period, and cannot contain any of the following characters: {1}.", label, new string(InvalidLabelChars));
			}
			return null;
		}

		// returns error messages if the path is not correct, or null
		public override string CheckPath(string path, bool isFolder)
		{
			path = to_SC_format(path);
			// Folder paths over 248 characters are refused before any character check; file paths
			// are passed through LongPathWorker.GetCorrectPath instead.
			if (isFolder && path.Length > 248)
			{
				return string.Format("The path for '{0}' exceeded the limit of {1} characters for directory.", path, 248);
			}
			if (!isFolder)
			{
				path = LongPathWorker.GetCorrectPath(path);
			}
			// The leading "$/" is dropped, and each segment must avoid InvalidPathChars. Empty
			// segments, such as one after a trailing '/', pass, and a bare "$" passes too.
			string serverPath = path.StartsWith("$/") ? path.Substring(2) : path;
			foreach (string file in serverPath.Split('/'))
			{
				if (!ValidateFileName(file))
				{
					return INCORRECT_PATH;
				}
			}
			return null;
		}

		#endregion

		public override string VersionUnitName
		{
			get
			{
				return "changeset";
			}
		}

		public override ExtractionType[] ExtractionTypesForFile
		{
			get
			{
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
	}
}
