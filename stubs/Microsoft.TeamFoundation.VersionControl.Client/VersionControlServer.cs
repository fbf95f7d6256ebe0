// Stand-in for the TFS version-control service: the members the TFS provider's wrappers look up,
// working on the in-memory state of this server's URL; not the real library.
using System;
using System.Collections.Generic;
using Microsoft.TeamFoundation.Client;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    /// <summary>
    /// Answers workspace, item, history and label calls from the one Repository kept for the
    /// server's URL, so every instance made for that URL sees the same workspaces, changesets and
    /// labels. Problems either throw InvalidOperationException or, through Fail, raise
    /// NonFatalError.
    /// </summary>
    public class VersionControlServer
    {
        private readonly TeamFoundationServer server;
        internal readonly Repository Repository;

        public VersionControlServer(TeamFoundationServer server)
        {
            this.server = server;
            Repository = Repository.For(server.Name, server.AuthenticatedUserName ?? Environment.UserName);
        }

        public event ExceptionEventHandler NonFatalError;

        public string AuthenticatedUser
        {
            get { return server.AuthenticatedUserName; }
        }

        /// <summary>
        /// Reports a non-fatal failure through NonFatalError; always 0, the count of items done.
        /// </summary>
        internal int Fail(string message)
        {
            ExceptionEventHandler handler = NonFatalError;
            if (handler != null)
                handler(this, new ExceptionEventArgs(null, new Failure(message)));
            return 0;
        }

        public Workspace CreateWorkspace(string name, string owner)
        {
            if (QueryWorkspaces(name, owner, null).Length > 0)
                throw new InvalidOperationException("The workspace " + name + ";" + owner + " already exists.");
            WorkspaceData data = new WorkspaceData();
            data.Name = name;
            data.Owner = owner;
            data.Computer = Environment.MachineName;
            Repository.Workspaces.Add(data);
            return new Workspace(this, data);
        }

        public Workspace GetWorkspace(string workspaceName, string workspaceOwner)
        {
            Workspace[] found = QueryWorkspaces(workspaceName, workspaceOwner, null);
            if (found.Length == 0)
                throw new InvalidOperationException("The workspace " + workspaceName + ";" + workspaceOwner + " does not exist.");
            return found[0];
        }

        /// <summary>
        /// A null argument matches any workspace.
        /// </summary>
        public Workspace[] QueryWorkspaces(string workspaceName, string workspaceOwner, string computer)
        {
            List<Workspace> result = new List<Workspace>();
            foreach (WorkspaceData data in Repository.Workspaces)
            {
                if (SameOrAny(workspaceName, data.Name) && SameOrAny(workspaceOwner, data.Owner) && SameOrAny(computer, data.Computer))
                    result.Add(new Workspace(this, data));
            }
            return result.ToArray();
        }

        public Workspace TryGetWorkspace(string localPath)
        {
            foreach (WorkspaceData data in Repository.Workspaces)
            {
                Workspace workspace = new Workspace(this, data);
                if (workspace.ToServer(localPath) != null)
                    return workspace;
            }
            return null;
        }

        private static bool SameOrAny(string wanted, string value)
        {
            return wanted == null || string.Equals(wanted, value, StringComparison.OrdinalIgnoreCase);
        }

        public Item GetItem(string path)
        {
            Item item = Repository.Latest(Repository.Normalize(path));
            if (item == null)
                throw new InvalidOperationException("The item " + path + " does not exist.");
            return item;
        }

        public ItemSet GetItems(string path, RecursionType recursion)
        {
            return GetItems(path, VersionSpec.Latest, recursion, DeletedState.NonDeleted, ItemType.Any, false);
        }

        /// <summary>
        /// includeDownloadInfo is ignored in this stub, because items always carry their content.
        /// </summary>
        public ItemSet GetItems(string path, VersionSpec version, RecursionType recursion, DeletedState deletedState, ItemType itemType, bool includeDownloadInfo)
        {
            path = Repository.Normalize(path);
            List<Item> result = new List<Item>();
            foreach (string itemPath in Repository.Paths)
            {
                if (!Repository.Matches(itemPath, path, recursion))
                    continue;
                Item item = Repository.At(itemPath, version);
                if (item == null || (deletedState == DeletedState.NonDeleted && item.Deleted) || (deletedState == DeletedState.Deleted && !item.Deleted))
                    continue;
                if (itemType == ItemType.Any || item.ItemType == itemType)
                    result.Add(item);
            }
            result.Sort(delegate(Item a, Item b) { return string.Compare(a.ServerItem, b.ServerItem, StringComparison.OrdinalIgnoreCase); });
            return new ItemSet(result.ToArray());
        }

        /// <summary>
        /// ChangeType is the authenticated user's pending change on the item, None when there is
        /// none; HasOtherPendingChange tells of one in another user's workspace.
        /// </summary>
        public ExtendedItem[] GetExtendedItems(string path, DeletedState deletedState, ItemType itemType)
        {
            List<ExtendedItem> result = new List<ExtendedItem>();
            foreach (Item item in GetItems(path, VersionSpec.Latest, RecursionType.None, deletedState, itemType, false).Items)
            {
                ChangeType mine = 0;
                bool other = false;
                foreach (WorkspaceData data in Repository.Workspaces)
                {
                    foreach (PendingChange change in data.PendingChanges)
                    {
                        if (!string.Equals(change.ServerItem, item.ServerItem, StringComparison.OrdinalIgnoreCase))
                            continue;
                        if (string.Equals(data.Owner, AuthenticatedUser, StringComparison.OrdinalIgnoreCase))
                            mine |= change.ChangeType;
                        else
                            other = true;
                    }
                }
                result.Add(new ExtendedItem(mine == 0 ? ChangeType.None : mine, other));
            }
            return result.ToArray();
        }

        /// <summary>
        /// Changesets that changed the item (or what the recursion takes below it), newest first.
        /// </summary>
        public Changeset[] QueryHistory(string path, VersionSpec version, int deletionId, RecursionType recursion, string user,
            VersionSpec versionFrom, VersionSpec versionTo, int maxCount, bool includeChanges, bool slotMode)
        {
            // version, deletionId and slotMode are ignored in this stub. includeChanges is ignored
            // too, so each changeset keeps its Changes whatever it says, where the real library
            // returns changes only when includeChanges is true.
            path = Repository.Normalize(path);
            int from = versionFrom == null ? 0 : versionFrom.Resolve(Repository, path);
            int to = versionTo == null ? int.MaxValue : versionTo.Resolve(Repository, path);
            List<Changeset> result = new List<Changeset>();
            for (int i = Repository.Changesets.Count - 1; i >= 0 && result.Count < maxCount; i--)
            {
                Changeset changeset = Repository.Changesets[i];
                if (changeset.ChangesetId < from || changeset.ChangesetId > to || !SameOrAny(user, changeset.Owner))
                    continue;
                foreach (Change change in changeset.Changes)
                {
                    if (Repository.Matches(change.Item.ServerItem, path, recursion))
                    {
                        result.Add(changeset);
                        break;
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Team projects are the folders directly under $/.
        /// </summary>
        public TeamProject[] GetAllTeamProjects(bool refresh)
        {
            // refresh is ignored in this stub.
            List<TeamProject> result = new List<TeamProject>();
            foreach (Item item in GetItems(Repository.Root, VersionSpec.Latest, RecursionType.OneLevel, DeletedState.NonDeleted, ItemType.Folder, false).Items)
            {
                if (item.ServerItem != Repository.Root)
                    result.Add(new TeamProject(item.ServerItem));
            }
            return result.ToArray();
        }

        /// <summary>
        /// Records the items the specs take at their versions; a label of the same name and scope
        /// is refused (Fail), replaced (Replace) or extended (Merge).
        /// </summary>
        public LabelResult[] CreateLabel(VersionControlLabel label, LabelItemSpec[] labelSpecs, LabelChildOption childOption)
        {
            Dictionary<string, Item> items = new Dictionary<string, Item>(StringComparer.OrdinalIgnoreCase);
            VersionControlLabel existing = Repository.FindLabel(label.Name, label.Scope);
            if (existing != null && childOption == LabelChildOption.Merge)
            {
                foreach (Item item in existing.Items)
                    items[item.ServerItem] = item;
            }
            foreach (LabelItemSpec spec in labelSpecs)
            {
                foreach (Item item in GetItems(spec.ItemSpec.Item, spec.Version ?? VersionSpec.Latest, spec.ItemSpec.RecursionType, DeletedState.NonDeleted, ItemType.Any, false).Items)
                {
                    if (spec.Exclude)
                        items.Remove(item.ServerItem);
                    else
                        items[item.ServerItem] = item;
                }
            }
            if (items.Count == 0)
                throw new InvalidOperationException("No items match the label specification.");
            if (existing != null && childOption == LabelChildOption.Fail)
                throw new InvalidOperationException("The label " + label.Name + "@" + label.Scope + " already exists.");
            if (existing != null)
            {
                existing.Comment = label.Comment;
                label = existing;
            }
            else
            {
                Repository.Labels.Add(label);
            }
            label.Items = new List<Item>(items.Values).ToArray();
            return new LabelResult[] { new LabelResult() };
        }

        /// <summary>
        /// A null name, scope or owner matches any; filterItem keeps the labels holding that item
        /// or one below it.
        /// </summary>
        public VersionControlLabel[] QueryLabels(string labelName, string labelScope, string owner, bool includeItems,
            string filterItem, VersionSpec versionFilterItem, bool includeDownloadInfo)
        {
            // includeItems, versionFilterItem and includeDownloadInfo are ignored in this stub, so
            // labels keep their Items either way, where the real library returns label items only
            // when includeItems is true.
            List<VersionControlLabel> result = new List<VersionControlLabel>();
            foreach (VersionControlLabel label in Repository.Labels)
            {
                if (!SameOrAny(labelName, label.Name) || !SameOrAny(owner, label.OwnerName) ||
                    (labelScope != null && !string.Equals(Repository.Normalize(labelScope), label.Scope, StringComparison.OrdinalIgnoreCase)))
                    continue;
                bool holds = filterItem == null;
                foreach (Item item in label.Items)
                    holds = holds || Repository.Matches(item.ServerItem, Repository.Normalize(filterItem), RecursionType.Full);
                if (holds)
                    result.Add(label);
            }
            return result.ToArray();
        }
    }
}
