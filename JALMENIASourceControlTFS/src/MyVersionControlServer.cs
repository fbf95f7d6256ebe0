/*
 * Wraps a runtime VersionControlServer object so callers can query history, labels, items,
 * workspaces and team projects without a compile-time reference. Each method looks up its
 * MethodInfo on the first call and caches it in an instance field. It passes the Self of each
 * wrapper argument, with null staying null, and wraps the returned objects in the matching My
 * classes. Construction subscribes this object to the server's NonFatalError event and collects
 * those messages in HandledMessage until Dispose detaches the handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace JALMENIA.SourceControl.TFS {
	internal class MyVersionControlServer : IDisposable {
		public static Type SelfType = AssemblyKeeper.GetTfsType(WrapperType.VersionControlServer);

		public readonly object Self;
		/// <summary>
		/// Subscribing here means each wrapper holds an event subscription on the underlying server
		/// object from the moment it is created; Dispose removes it.
		/// </summary>
		public MyVersionControlServer(object self) {
			Self = self;
			addNonFatalErrorHandler();
		}


		private MethodInfo methodQueryHistory;
		public List<MyChangeset> QueryHistory(string sourceFile, MyVersionSpec versionSpec, int deletionId,
			int recursionType, string user, MyVersionSpec versionFrom, MyVersionSpec versionTo,
			int maxCount, bool includeChanges, bool slotMode) {
			if (methodQueryHistory == null) {
				// The parameter list must fit the server method, using the runtime VersionSpec and
				// RecursionType types, or GetMethod returns null.
				methodQueryHistory = SelfType
					.GetMethod("QueryHistory", new Type[] {
						typeof(string), MyVersionSpec.SelfType, typeof(int), MyRecursionType.SelfType, typeof(string),
						MyVersionSpec.SelfType, MyVersionSpec.SelfType, typeof(int), typeof(bool), typeof(bool) });
			}

			// The result is treated only as IEnumerable, and every element is copied into a new
			// list, so the returned list holds one MyChangeset per changeset in enumeration order.
			var val = (IEnumerable)methodQueryHistory.Invoke(Self, new object[] {
				sourceFile, versionSpec == null? null : versionSpec.Self, deletionId, recursionType, user,
				versionFrom == null? null : versionFrom.Self, versionTo == null? null : versionTo.Self,
				maxCount, includeChanges, slotMode });
			var res = new List<MyChangeset>();
			foreach (var item in val) {
				res.Add(new MyChangeset(item));
			}

			return res;
		}
		
		private MethodInfo methodQueryLabels;
		public List<MyVersionControlLabel> QueryLabels(
			string labelName, string labelScope, string owner, bool includeItems, string filterItem,
			MyVersionSpec versionFilterItem, bool includeDownloadInfo) {
			if (methodQueryLabels == null) {
				methodQueryLabels = SelfType
					.GetMethod("QueryLabels", new Type[] { typeof(string), typeof(string), typeof(string),
					typeof(bool), typeof(string), MyVersionSpec.SelfType, typeof(bool) });
			}

			var val = (Array)methodQueryLabels.Invoke(Self, new object[] {
				labelName, labelScope, owner, includeItems, filterItem,
				versionFilterItem == null? null : versionFilterItem.Self, includeDownloadInfo });
			var res = new List<MyVersionControlLabel>();
			foreach (var item in val) {
				res.Add(new MyVersionControlLabel(item));
			}

			return res;
		}

		private MethodInfo methodQueryWorkspaces;
		public MyWorkspace[] QueryWorkspaces(string workspaceName, string workspaceOwner, string computer) {
			if (methodQueryWorkspaces == null) {
				methodQueryWorkspaces = SelfType
					.GetMethod("QueryWorkspaces", new Type[] { typeof(string), typeof(string), typeof(string) });
			}

			var val = (Array)methodQueryWorkspaces.Invoke(Self, new object[] { workspaceName, workspaceOwner, computer });
			var res = new MyWorkspace[val.Length];
			var l = 0;
			foreach (var item in val) {
				// Each workspace wrapper also receives this server wrapper.
				res[l++] = new MyWorkspace(item, this);
			}
			return res;
		}

		private MethodInfo methodGetItem;
		public MyItem GetItem(string sourceFile) {
			if (methodGetItem == null) {
				methodGetItem = SelfType
					.GetMethod("GetItem", new Type[] { typeof(string) });
			}

			var val = methodGetItem.Invoke(Self, new object[] { sourceFile });
			return new MyItem(val);
		}

		private MethodInfo methodGetItems;
		public MyItemSet GetItems(string sourceFolder, MyVersionSpec versionSpec,
			int recursionType, int deletedState, int itemType, bool includeDownloadInfo) {
			if (methodGetItems == null) {
				methodGetItems = SelfType
					.GetMethod("GetItems", new Type[] { typeof(string), MyVersionSpec.SelfType,
					MyRecursionType.SelfType, MyDeletedState.SelfType, MyItemType.SelfType, typeof(bool) });
			}

			var val = methodGetItems.Invoke(Self, new object[] { sourceFolder, versionSpec == null? null : versionSpec.Self,
				recursionType, deletedState, itemType, includeDownloadInfo });
			return new MyItemSet(val);
		}

		private MethodInfo methodGetItems1;
		public MyItemSet GetItems(string sourceFolder, int recursionType) {
			AssemblyKeeper.GetTfsType(WrapperType.RecursionType);

			// This overload is cached in its own field, methodGetItems1, because the two GetItems
			// overloads have different signatures.
			if (methodGetItems1 == null) {
				methodGetItems1 = SelfType
					.GetMethod("GetItems", new Type[] { typeof(string), MyRecursionType.SelfType });
			}

			var val = methodGetItems1.Invoke(Self, new object[] { sourceFolder, recursionType });
			return new MyItemSet(val);
		}

		private MethodInfo methodGetAllTeamProjects;
		public MyTeamProject[] GetAllTeamProjects(bool refresh) {
			if (methodGetAllTeamProjects == null) {
				methodGetAllTeamProjects = SelfType
					.GetMethod("GetAllTeamProjects", new Type[] { typeof(bool) });
			}

			// The cast to object[] relies on array covariance: an array of runtime TeamProject
			// objects can be read as object[].
			var val = (object[])methodGetAllTeamProjects.Invoke(Self, new object[] { refresh });
			var res = new MyTeamProject[val.Length];
			var l = 0;
			foreach (var item in val) {
				res[l++] = new MyTeamProject(item);
			}

			return res;
		}

		private MethodInfo methodTryGetWorkspace;
		internal MyWorkspace TryGetWorkspace(string localPath) {
			if (methodTryGetWorkspace == null) {
				methodTryGetWorkspace = SelfType
					.GetMethod("TryGetWorkspace", new Type[] { typeof(string) });
			}

			var val = methodTryGetWorkspace.Invoke(Self, new object[] { localPath });
			// A null from the server call is passed through as null rather than wrapped.
			return val != null? new MyWorkspace(val, this) : null;
		}

		private MethodInfo methodGetWorkspace;
		public MyWorkspace GetWorkspace(string workspaceName, string workspaceOwner) {
			if (methodGetWorkspace == null) {
				methodGetWorkspace = SelfType
					.GetMethod("GetWorkspace", new Type[] { typeof(string), typeof(string) });
			}

			var val = methodGetWorkspace.Invoke(Self, new object[] { workspaceName, workspaceOwner });
			// Unlike TryGetWorkspace, the result is wrapped without a null check.
			return new MyWorkspace(val, this);
		}

		private MethodInfo methodCreateWorkspace;
		public MyWorkspace CreateWorkspace(string name, string owner) {
			if (methodCreateWorkspace == null) {
				methodCreateWorkspace = SelfType
					.GetMethod("CreateWorkspace", new Type[] { typeof(string), typeof(string) });
			}

			var val = methodCreateWorkspace.Invoke(Self, new object[] { name, owner });
			return new MyWorkspace(val, this);
		}

		private MethodInfo methodGetExtendedItems;
		public MyExtendedItem[] GetExtendedItems(string sourceFile, int deletedState, int itemType) {
			if (methodGetExtendedItems == null) {
				methodGetExtendedItems = SelfType
					.GetMethod("GetExtendedItems", new Type[] {
						typeof(string), MyDeletedState.SelfType, MyItemType.SelfType });
			}

			var val = (object[])methodGetExtendedItems.Invoke(Self, new object[] { sourceFile, deletedState, itemType });
			var res = new MyExtendedItem[val.Length];
			var l = 0;
			foreach (var item in val) {
				res[l++] = new MyExtendedItem(item);
			}

			return res;
		}

		private MethodInfo methodCreateLabel;
		public MyLabelResult[] CreateLabel(MyVersionControlLabel vcl,
			MyLabelItemSpec[] labelItemSpecs, int labelChildOption) {
			// Reflection cannot take a MyLabelItemSpec[] where an array of the runtime
			// LabelItemSpec type is expected, so a typed array of that runtime type is built and
			// filled with each spec's Self. Its type also supplies the parameter type for the
			// GetMethod lookup. For example, two specs give a two-element LabelItemSpec array.
			var arrayItemSpec = Array.CreateInstance(MyLabelItemSpec.SelfType, labelItemSpecs.Length);
			for(int l = 0; l < labelItemSpecs.Length; l++) {
				arrayItemSpec.SetValue(labelItemSpecs[l].Self, l);
			}

			if (methodCreateLabel == null) {
				methodCreateLabel = SelfType
					.GetMethod("CreateLabel", new Type[] {
						MyVersionControlLabel.SelfType, arrayItemSpec.GetType(), MyLabelChildOption.SelfType });
			}

			// A null label wrapper is passed on as null, and each returned LabelResult is wrapped
			// at the same index.
			var val = (object[])methodCreateLabel.Invoke(Self,
				new object[] { vcl == null? null : vcl.Self, arrayItemSpec, labelChildOption });
			
			var res = new MyLabelResult[val.Length];
			for(int l = 0; l < val.Length; l++) {
				res[l] = new MyLabelResult(val[l]);
			}
			
			return res;
		}

		private PropertyInfo propertyAuthenticatedUser;
		public string AuthenticatedUser {
			get {
				if (propertyAuthenticatedUser == null) {
					propertyAuthenticatedUser = SelfType
						.GetProperty("AuthenticatedUser");
				}

				return (string)propertyAuthenticatedUser.GetValue(Self, null);
			}
		}

		/// <summary>
		/// Collects messages from NonFatalError events, separated by Environment.NewLine; this
		/// class never resets it, so messages from all calls on this instance accumulate.
		/// </summary>
		public string HandledMessage;
		private Delegate handlerNonFatalError;
		private EventInfo eventNonFatalError;
		private void addNonFatalErrorHandler() {
			// The handler is found by name on the runtime type of this object and bound to this
			// instance. Delegate.CreateDelegate accepts it for the event's handler type because
			// the method's EventArgs parameter is compatible with the event's more specific
			// argument type.
			MethodInfo method = this.GetType().GetMethod("VCS_NonFatalError", BindingFlags.Instance | BindingFlags.Public);
			eventNonFatalError =
				SelfType.GetEvent("NonFatalError");
			handlerNonFatalError = Delegate.CreateDelegate(eventNonFatalError.EventHandlerType, this, method);
			eventNonFatalError.AddEventHandler(Self, handlerNonFatalError);
		}

		/// <summary>
		/// Does nothing if no handler was created; otherwise it detaches the event and delegate
		/// pair recorded in addNonFatalErrorHandler.
		/// </summary>
		public void removeNonFatalErrorHandler() {
			if (handlerNonFatalError != null) {
				eventNonFatalError.RemoveEventHandler(Self, handlerNonFatalError);
			}
		}

		/// <summary>
		/// Appends one message per event: the exception's message if the arguments carry one,
		/// otherwise the failure's message. For example, messages "A" and then "B" leave
		/// HandledMessage as "A" + NewLine + "B".
		/// </summary>
		public void VCS_NonFatalError(object sender, EventArgs e) {
			var myExceptionEventArgs = new MyExceptionEventArgs(e);
			var exception = myExceptionEventArgs.Exception;
			if (!string.IsNullOrEmpty(HandledMessage)) {
				HandledMessage += Environment.NewLine;
			}

			if (exception != null) {
				HandledMessage += exception.Message;
			}
			else {
				var failure = myExceptionEventArgs.Failure;
				if (failure != null) {
					HandledMessage += failure.Message;
				}
			}
		}

		/// <summary>
		/// Only detaches the event handler and leaves the wrapped server object as it is.
		/// </summary>
		public void Dispose() {
			removeNonFatalErrorHandler();
		}
	}
}
