// Stand-in for the TFS client workspace: mappings, get, pending changes and check-in against the
// in-memory server state, reading and writing the local files; not the real library.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    public class Workspace
    {
        private readonly VersionControlServer server;
        private readonly WorkspaceData data;

        internal Workspace(VersionControlServer server, WorkspaceData data)
        {
            this.server = server;
            this.data = data;
        }

        private Repository Repository
        {
            get { return server.Repository; }
        }

        public string Name
        {
            get { return data.Name; }
        }

        public bool IsDeleted
        {
            get { return data.Deleted; }
        }

        public WorkingFolder[] Folders
        {
            get { return data.Folders.ToArray(); }
        }

        public void Map(string serverItem, string localItem)
        {
            serverItem = Repository.Normalize(serverItem);
            data.Folders.RemoveAll(delegate(WorkingFolder f) { return string.Equals(f.ServerItem, serverItem, StringComparison.OrdinalIgnoreCase); });
            data.Folders.Add(new WorkingFolder(serverItem, FullPath(localItem)));
        }

        public void DeleteMapping(WorkingFolder workingFolder)
        {
            data.Folders.Remove(workingFolder);
        }

        public void Delete()
        {
            data.Deleted = true;
            Repository.Workspaces.Remove(data);
        }

        private static string FullPath(string localPath)
        {
            return Path.GetFullPath(localPath).TrimEnd(Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// The server path of a local path through the closest mapping; null when none maps it.
        /// </summary>
        internal string ToServer(string localPath)
        {
            return Translate(FullPath(localPath), true);
        }

        internal string ToLocal(string serverPath)
        {
            return Translate(Repository.Normalize(serverPath), false);
        }

        private string Translate(string path, bool fromLocal)
        {
            string best = null;
            int bestLength = -1;
            foreach (WorkingFolder folder in data.Folders)
            {
                string from = fromLocal ? folder.LocalItem : folder.ServerItem.TrimEnd('/');
                string to = fromLocal ? folder.ServerItem.TrimEnd('/') : folder.LocalItem;
                char fromDelimiter = fromLocal ? Path.DirectorySeparatorChar : '/';
                if (from.Length <= bestLength || !(string.Equals(path, from, StringComparison.OrdinalIgnoreCase) ||
                    (path.Length > from.Length && path[from.Length] == fromDelimiter && path.StartsWith(from, StringComparison.OrdinalIgnoreCase))))
                    continue;
                string rest = path.Substring(from.Length);
                best = to + (fromLocal ? rest.Replace(Path.DirectorySeparatorChar, '/') : rest.Replace('/', Path.DirectorySeparatorChar));
                bestLength = from.Length;
            }
            if (best == "$")
                return Repository.Root;
            return best;
        }

        /// <summary>
        /// A path starting with $ is a server path; any other is a local one.
        /// </summary>
        private string ServerPathOf(string path)
        {
            return path.StartsWith("$") ? Repository.Normalize(path) : ToServer(path);
        }

        private PendingChange FindPendingChange(string serverItem)
        {
            return data.PendingChanges.Find(delegate(PendingChange c) { return string.Equals(c.ServerItem, serverItem, StringComparison.OrdinalIgnoreCase); });
        }

        /// <summary>
        /// Writes the asked items, at the asked versions, into their mapped local paths; an item
        /// with a pending change here is left as it is.
        /// </summary>
        public GetStatus Get(GetRequest[] requests, GetOptions options)
        {
            // Only GetOptions.Preview is read in this stub; Overwrite, GetAll and the other
            // options are ignored. Every found item without a pending change is written again,
            // even when the workspace already holds that version, whereas the real client skips
            // up-to-date items unless GetAll is set.
            List<Failure> failures = new List<Failure>();
            foreach (GetRequest request in requests)
            {
                string path = ServerPathOf(request.ItemSpec.Item);
                if (path == null)
                {
                    failures.Add(new Failure(request.ItemSpec.Item + " is not mapped."));
                    continue;
                }
                Item[] items = server.GetItems(path, request.VersionSpec ?? VersionSpec.Latest, request.ItemSpec.RecursionType, DeletedState.Any, ItemType.Any, true).Items;
                if (items.Length == 0)
                    failures.Add(new Failure(path + " does not exist."));
                foreach (Item item in items)
                {
                    string local = ToLocal(item.ServerItem);
                    if (local == null)
                        failures.Add(new Failure(item.ServerItem + " is not mapped."));
                    else if (FindPendingChange(item.ServerItem) == null && (options & GetOptions.Preview) == 0)
                        GetVersion(item, local);
                }
            }
            return new GetStatus(failures.ToArray());
        }

        private void GetVersion(Item item, string local)
        {
            if (item.Deleted)
            {
                if (File.Exists(local))
                    File.Delete(local);
                data.Versions.Remove(item.ServerItem);
                return;
            }
            if (item.ItemType == ItemType.Folder)
                Directory.CreateDirectory(local);
            else
                item.DownloadFile(local);
            data.Versions[item.ServerItem] = item.ChangesetId;
        }

        public int PendAdd(string path)
        {
            string serverItem = ToServer(path);
            if (serverItem == null)
                return server.Fail(path + " is not mapped.");
            bool folder = Directory.Exists(path);
            if (!folder && !File.Exists(path))
                return server.Fail("The item " + path + " could not be found.");
            if (Repository.Latest(serverItem) != null || FindPendingChange(serverItem) != null)
                return server.Fail("The item " + serverItem + " already exists.");
            data.PendingChanges.Add(new PendingChange(serverItem, FullPath(path), ChangeType.Add, folder ? ItemType.Folder : ItemType.File));
            return 1;
        }

        public int PendEdit(string[] paths)
        {
            int count = 0;
            foreach (string path in paths)
            {
                string serverItem = ServerPathOf(path);
                string local = serverItem == null ? null : ToLocal(serverItem);
                Item item = serverItem == null ? null : Repository.Latest(serverItem);
                if (local == null)
                    server.Fail(path + " is not mapped.");
                else if (item == null)
                    server.Fail("The item " + serverItem + " does not exist.");
                else if (FindPendingChange(serverItem) != null)
                    count++;
                else if (item.ItemType == ItemType.File)
                {
                    data.PendingChanges.Add(new PendingChange(serverItem, local, ChangeType.Edit, ItemType.File));
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Pends the delete of the item (and so of all below it) and removes its local copy.
        /// </summary>
        public int PendDelete(string path)
        {
            string serverItem = ServerPathOf(path);
            string local = serverItem == null ? null : ToLocal(serverItem);
            Item item = serverItem == null ? null : Repository.Latest(serverItem);
            if (local == null)
                return server.Fail(path + " is not mapped.");
            if (item == null)
                return server.Fail("The item " + serverItem + " does not exist.");
            data.PendingChanges.RemoveAll(delegate(PendingChange c) { return Repository.Matches(c.ServerItem, serverItem, RecursionType.Full); });
            data.PendingChanges.Add(new PendingChange(serverItem, local, ChangeType.Delete, item.ItemType));
            if (File.Exists(local))
                File.Delete(local);
            else if (Directory.Exists(local))
                Directory.Delete(local, true);
            return 1;
        }

        /// <summary>
        /// The pending changes on the given paths, server or local, and below them; null gives all.
        /// </summary>
        public PendingChange[] GetPendingChanges(string[] items)
        {
            if (items == null)
                return data.PendingChanges.ToArray();
            List<PendingChange> result = new List<PendingChange>();
            foreach (string path in items)
            {
                string serverItem = ServerPathOf(path);
                foreach (PendingChange change in data.PendingChanges)
                {
                    if (serverItem != null && !result.Contains(change) && Repository.Matches(change.ServerItem, serverItem, RecursionType.Full))
                        result.Add(change);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Drops the changes; an undone edit or delete puts back the workspace's version of the
        /// item, and of all below it.
        /// </summary>
        public int Undo(PendingChange[] changes)
        {
            int count = 0;
            foreach (PendingChange change in changes)
            {
                if (!data.PendingChanges.Remove(change))
                {
                    server.Fail("No pending change was found for " + change.ServerItem + ".");
                    continue;
                }
                count++;
                if (change.ChangeType == ChangeType.Add)
                    continue;
                foreach (KeyValuePair<string, int> version in new List<KeyValuePair<string, int>>(data.Versions))
                {
                    string local = ToLocal(version.Key);
                    if (local != null && Repository.Matches(version.Key, change.ServerItem, RecursionType.Full))
                        GetVersion(Repository.At(version.Key, new ChangesetVersionSpec(version.Value)), local);
                }
            }
            return count;
        }

        /// <summary>
        /// Commits the changes as one new changeset: added and edited files are read from their
        /// local paths, missing parent folders are added, and a delete takes all below the item.
        /// Returns the changeset id, or 0 when nothing was checked in.
        /// </summary>
        public int CheckIn(PendingChange[] changes, string comment)
        {
            // The comment argument is never stored on the changeset in this stub, unlike the real
            // client, which keeps it as the changeset comment.
            List<PendingChange> valid = new List<PendingChange>();
            foreach (PendingChange change in changes)
            {
                if (!data.PendingChanges.Contains(change))
                    server.Fail("No pending change was found for " + change.ServerItem + ".");
                else if (change.ChangeType != ChangeType.Delete && change.ItemType == ItemType.File && !File.Exists(change.LocalItem))
                    server.Fail("The file " + change.LocalItem + " could not be found.");
                else
                    valid.Add(change);
            }
            if (valid.Count == 0)
                return 0;
            valid.Sort(delegate(PendingChange a, PendingChange b) { return string.Compare(a.ServerItem, b.ServerItem, StringComparison.OrdinalIgnoreCase); });
            Changeset changeset = Repository.NewChangeset(server.AuthenticatedUser);
            List<Change> done = new List<Change>();
            foreach (PendingChange change in valid)
            {
                data.PendingChanges.Remove(change);
                if (change.ChangeType == ChangeType.Delete)
                {
                    foreach (Item item in server.GetItems(change.ServerItem, RecursionType.Full).Items)
                    {
                        done.Add(new Change(Repository.AddVersion(item.ServerItem, item.ItemType, changeset.ChangesetId, true, null), ChangeType.Delete));
                        data.Versions.Remove(item.ServerItem);
                    }
                    continue;
                }
                if (change.ChangeType == ChangeType.Add)
                    AddParents(Repository.Parent(change.ServerItem), changeset.ChangesetId, done);
                byte[] content = change.ItemType == ItemType.File ? File.ReadAllBytes(change.LocalItem) : null;
                done.Add(new Change(Repository.AddVersion(change.ServerItem, change.ItemType, changeset.ChangesetId, false, content), change.ChangeType));
                data.Versions[change.ServerItem] = changeset.ChangesetId;
            }
            changeset.Changes = done.ToArray();
            return changeset.ChangesetId;
        }

        private void AddParents(string folder, int changesetId, List<Change> done)
        {
            if (Repository.Latest(folder) != null)
                return;
            AddParents(Repository.Parent(folder), changesetId, done);
            done.Add(new Change(Repository.AddVersion(folder, ItemType.Folder, changesetId, false, null), ChangeType.Add));
            data.Versions[folder] = changesetId;
        }
    }
}
