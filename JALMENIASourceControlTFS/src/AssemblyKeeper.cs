/*
 * Loads the two Team Foundation client assemblies once and maps each WrapperType value to the
 * matching runtime Type inside them, so wrapper classes can reach the server API through
 * reflection alone, with no compile-time reference. The static constructor runs before the first
 * GetTfsType call and fixes both assembly fields for the life of the process. Static SelfType
 * fields such as those in MyVersionControlServer call GetTfsType, so the first access to any of
 * them triggers the loading.
 */
using System;
using System.Reflection;

namespace JALMENIA.SourceControl.TFS {
	internal static class AssemblyKeeper {
		/// <summary>
		/// Holds the Microsoft.TeamFoundation.Client assembly; only the TeamFoundationServer type
		/// is looked up in it.
		/// </summary>
		private static Assembly _AssemblyTfs;
		/// <summary>
		/// Holds the VersionControl.Client assembly, the source of every other type GetTfsType
		/// returns; it is always loaded at the same version as _AssemblyTfs.
		/// </summary>
		private static Assembly _AssemblyTfsSc;

		static AssemblyKeeper() {
			#region for Visual Studio 2010
			try {
				_AssemblyTfs = Assembly.Load("Microsoft.TeamFoundation.Client, Version=10.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
				_AssemblyTfsSc = Assembly.Load("Microsoft.TeamFoundation.VersionControl.Client, Version=10.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
			}
			#endregion for Visual Studio 2010
			#region for Visual Studio 2008
			catch {
				try {
					_AssemblyTfs = Assembly.Load("Microsoft.TeamFoundation.Client, Version=9.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
					_AssemblyTfsSc = Assembly.Load("Microsoft.TeamFoundation.VersionControl.Client, Version=9.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
				}
				#endregion for Visual Studio 2008
				#region for Visual Studio 2005
				catch {
					_AssemblyTfs = Assembly.Load("Microsoft.TeamFoundation.Client, Version=8.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
					_AssemblyTfsSc = Assembly.Load("Microsoft.TeamFoundation.VersionControl.Client, Version=8.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
				}
				#endregion for Visual Studio 2005
			}
		}

		/// <summary>
		/// Returns the runtime type for a wrapper kind by its full name. The GetType arguments true
		/// and false make a missing type throw instead of returning null, and they require the name
		/// to match case exactly. TeamFoundationServer comes from the client assembly and every
		/// other case from the version-control assembly; for example, WrapperType.Workspace yields
		/// the Workspace type from _AssemblyTfsSc.
		/// </summary>
		public static Type GetTfsType(WrapperType type) {
			switch (type) {
				case WrapperType.TeamFoundationServer: return _AssemblyTfs.GetType("Microsoft.TeamFoundation.Client.TeamFoundationServer", true, false);
				case WrapperType.VersionControlServer: return _AssemblyTfsSc.GetType("Microsoft.TeamFoundation.VersionControl.Client.VersionControlServer", true, false);
				case WrapperType.VersionControlLabel: return _AssemblyTfsSc.GetType("Microsoft.TeamFoundation.VersionControl.Client.VersionControlLabel", true, false);
				case WrapperType.Workspace: return _AssemblyTfsSc.GetType("Microsoft.TeamFoundation.VersionControl.Client.Workspace", true, false);
				case WrapperType.Item: return _AssemblyTfsSc.GetType("Microsoft.TeamFoundation.VersionControl.Client.Item", true, false);
				case WrapperType.VersionSpec: return _AssemblyTfsSc.GetType("Microsoft.TeamFoundation.VersionControl.Client.VersionSpec", true, false);
				case WrapperType.TeamProject: return _AssemblyTfsSc.GetType("Microsoft.TeamFoundation.VersionControl.Client.TeamProject", true, false);
				case WrapperType.ItemSet: return _AssemblyTfsSc.GetType("Microsoft.TeamFoundation.VersionControl.Client.ItemSet", true, false);
				case WrapperType.ExtendedItem: return _AssemblyTfsSc.GetType("Microsoft.TeamFoundation.VersionControl.Client.ExtendedItem", true, false);
				case WrapperType.LabelResult: return _AssemblyTfsSc.GetType("Microsoft.TeamFoundation.VersionControl.Client.LabelResult", true, false);
				case WrapperType.LabelItemSpec: return _AssemblyTfsSc.GetType("Microsoft.TeamFoundation.VersionControl.Client.LabelItemSpec", true, false);
				case WrapperType.RecursionType: return _AssemblyTfsSc.GetType("Microsoft.TeamFoundation.VersionControl.Client.RecursionType", true, false);
				case WrapperType.DeletedState: return _AssemblyTfsSc.GetType("Microsoft.TeamFoundation.VersionControl.Client.DeletedState", true, false);
				case WrapperType.ItemType: return _AssemblyTfsSc.GetType("Microsoft.TeamFoundation.VersionControl.Client.ItemType", true, false);
				case WrapperType.LabelChildOption: return _AssemblyTfsSc.GetType("Microsoft.TeamFoundation.VersionControl.Client.LabelChildOption", true, false);
				case WrapperType.Changeset: return _AssemblyTfsSc.GetType("Microsoft.TeamFoundation.VersionControl.Client.Changeset", true, false);
				case WrapperType.ChangeType: return _AssemblyTfsSc.GetType("Microsoft.TeamFoundation.VersionControl.Client.ChangeType", true, false);
				case WrapperType.ItemSpec: return _AssemblyTfsSc.GetType("Microsoft.TeamFoundation.VersionControl.Client.ItemSpec", true, false);
				case WrapperType.WorkingFolder: return _AssemblyTfsSc.GetType("Microsoft.TeamFoundation.VersionControl.Client.WorkingFolder", true, false);
				case WrapperType.GetStatus: return _AssemblyTfsSc.GetType("Microsoft.TeamFoundation.VersionControl.Client.GetStatus", true, false);
				case WrapperType.GetRequest: return _AssemblyTfsSc.GetType("Microsoft.TeamFoundation.VersionControl.Client.GetRequest", true, false);
				case WrapperType.GetOptions: return _AssemblyTfsSc.GetType("Microsoft.TeamFoundation.VersionControl.Client.GetOptions", true, false);
				case WrapperType.PendingChange: return _AssemblyTfsSc.GetType("Microsoft.TeamFoundation.VersionControl.Client.PendingChange", true, false);
				case WrapperType.Change: return _AssemblyTfsSc.GetType("Microsoft.TeamFoundation.VersionControl.Client.Change", true, false);
				case WrapperType.Failure: return _AssemblyTfsSc.GetType("Microsoft.TeamFoundation.VersionControl.Client.Failure", true, false);
				case WrapperType.LockLevel: return _AssemblyTfsSc.GetType("Microsoft.TeamFoundation.VersionControl.Client.LockLevel", true, false);
				case WrapperType.ExceptionEventArgs: return _AssemblyTfsSc.GetType("Microsoft.TeamFoundation.VersionControl.Client.ExceptionEventArgs", true, false);
				// An enum value with no case, including one cast from an unlisted integer, throws
				// NotSupportedException with its numeric value as the message, e.g. "99".
				default: throw new NotSupportedException(((int)type).ToString());
			}
		}
	}
}
