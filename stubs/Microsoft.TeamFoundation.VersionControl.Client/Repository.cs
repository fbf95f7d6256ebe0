// Stand-in for the TFS server: the version-control state of one server URL, kept in memory for
// the life of the process; not the real server.
using System;
using System.Collections.Generic;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    internal class Repository
    {
        internal const string Root = "$/";

        private static readonly Dictionary<string, Repository> repositories = new Dictionary<string, Repository>(StringComparer.OrdinalIgnoreCase);

        internal readonly List<Changeset> Changesets = new List<Changeset>();
        internal readonly List<VersionControlLabel> Labels = new List<VersionControlLabel>();
        internal readonly List<WorkspaceData> Workspaces = new List<WorkspaceData>();

        /// <summary>
        /// Every version of every item, oldest first, by server path.
        /// </summary>
        private readonly Dictionary<string, List<Item>> versions = new Dictionary<string, List<Item>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A new server holds changeset 1, which creates the root folder $/.
        /// </summary>
        private Repository(string owner)
        {
            Changeset first = NewChangeset(owner);
            first.Changes = new Change[] { new Change(AddVersion(Root, ItemType.Folder, first.ChangesetId, false, null), ChangeType.Add) };
        }

        internal static Repository For(string url, string owner)
        {
            lock (repositories)
            {
                Repository repository;
                if (!repositories.TryGetValue(url, out repository))
                {
                    repository = new Repository(owner);
                    repositories.Add(url, repository);
                }
                return repository;
            }
        }

        internal IEnumerable<string> Paths
        {
            get { return versions.Keys; }
        }

        internal Changeset NewChangeset(string owner)
        {
            Changeset changeset = new Changeset(Changesets.Count + 1, owner);
            Changesets.Add(changeset);
            return changeset;
        }

        internal Item AddVersion(string path, ItemType itemType, int changesetId, bool deleted, byte[] content)
        {
            List<Item> list;
            if (!versions.TryGetValue(path, out list))
            {
                list = new List<Item>();
                versions.Add(path, list);
            }
            Item item = new Item(path, itemType, changesetId, deleted, content);
            list.Add(item);
            return item;
        }

        /// <summary>
        /// The item at path as the spec sees it, deleted or not; null when it had no version then.
        /// </summary>
        internal Item At(string path, VersionSpec spec)
        {
            List<Item> list;
            if (!versions.TryGetValue(path, out list))
                return null;
            int changesetId = spec.Resolve(this, path);
            Item found = null;
            foreach (Item item in list)
            {
                if (item.ChangesetId <= changesetId)
                    found = item;
            }
            return found;
        }

        /// <summary>
        /// The latest version when it is not deleted, else null.
        /// </summary>
        internal Item Latest(string path)
        {
            Item item = At(path, VersionSpec.Latest);
            return item == null || item.Deleted ? null : item;
        }

        internal VersionControlLabel FindLabel(string name, string scope)
        {
            foreach (VersionControlLabel label in Labels)
            {
                if (string.Equals(label.Name, name, StringComparison.OrdinalIgnoreCase) &&
                    (scope == null || string.Equals(label.Scope, Normalize(scope), StringComparison.OrdinalIgnoreCase)))
                    return label;
            }
            return null;
        }

        internal static string Normalize(string path)
        {
            path = path.Trim();
            if (path == "$" || path == Root)
                return Root;
            return path.TrimEnd('/');
        }

        internal static string Parent(string path)
        {
            int slash = path.LastIndexOf('/');
            return slash <= 1 ? Root : path.Substring(0, slash);
        }

        /// <summary>
        /// True for path itself and, by recursion, its children or everything below it.
        /// </summary>
        internal static bool Matches(string path, string top, RecursionType recursion)
        {
            if (string.Equals(path, top, StringComparison.OrdinalIgnoreCase))
                return true;
            if (path == Root)
                return false;
            if (recursion == RecursionType.OneLevel)
                return string.Equals(Parent(path), top, StringComparison.OrdinalIgnoreCase);
            return recursion == RecursionType.Full &&
                (top == Root || path.StartsWith(top + "/", StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// A workspace as the server keeps it: mappings, pending changes, and the version of each item
    /// that was got into it.
    /// </summary>
    internal class WorkspaceData
    {
        internal string Name;
        internal string Owner;
        internal string Computer;
        internal bool Deleted;
        internal readonly List<WorkingFolder> Folders = new List<WorkingFolder>();
        internal readonly List<PendingChange> PendingChanges = new List<PendingChange>();
        internal readonly Dictionary<string, int> Versions = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
    }
}
