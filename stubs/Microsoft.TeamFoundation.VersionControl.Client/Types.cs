// Stand-in for the TFS version-control client: the enums and the plain types that the TFS
// provider's wrappers read, written from those calls; not the real library.
using System;
using System.IO;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    public enum RecursionType
    {
        None = 0,
        OneLevel = 1,
        Full = 2
    }

    public enum DeletedState
    {
        NonDeleted = 0,
        Deleted = 1,
        Any = 2
    }

    public enum ItemType
    {
        Any = 0,
        Folder = 1,
        File = 2
    }

    public enum LabelChildOption
    {
        Fail = 0,
        Replace = 1,
        Merge = 2
    }

    [Flags]
    public enum ChangeType
    {
        None = 1,
        Add = 2,
        Edit = 4,
        Encoding = 8,
        Rename = 16,
        Delete = 32,
        Undelete = 64,
        Branch = 128,
        Merge = 256,
        Lock = 512
    }

    [Flags]
    public enum GetOptions
    {
        None = 0,
        Overwrite = 1,
        GetAll = 2,
        Preview = 4
    }

    /// <summary>
    /// One version of an item: a folder, or a file with its content, as committed by a changeset.
    /// </summary>
    public class Item
    {
        internal readonly bool Deleted;
        internal readonly byte[] Content;

        internal Item(string serverItem, ItemType itemType, int changesetId, bool deleted, byte[] content)
        {
            ServerItem = serverItem;
            ItemType = itemType;
            ChangesetId = changesetId;
            Deleted = deleted;
            Content = content;
        }

        public string ServerItem { get; private set; }
        public ItemType ItemType { get; private set; }
        public int ChangesetId { get; private set; }

        /// <summary>
        /// Writes the item's in-memory Content (an empty file when Content is null) and creates the
        /// target folder first, where the real client downloads the file's content from the server.
        /// </summary>
        public void DownloadFile(string localFileName)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(localFileName));
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(localFileName, Content ?? new byte[0]);
        }
    }

    public class ItemSet
    {
        internal ItemSet(Item[] items)
        {
            Items = items;
        }

        public Item[] Items { get; private set; }
    }

    public class ExtendedItem
    {
        internal ExtendedItem(ChangeType changeType, bool hasOtherPendingChange)
        {
            ChangeType = changeType;
            HasOtherPendingChange = hasOtherPendingChange;
        }

        public ChangeType ChangeType { get; private set; }
        public bool HasOtherPendingChange { get; private set; }
    }

    public class ItemSpec
    {
        public ItemSpec(string item, RecursionType recursionType)
        {
            Item = item;
            RecursionType = recursionType;
        }

        internal string Item { get; private set; }
        internal RecursionType RecursionType { get; private set; }
    }

    public class LabelItemSpec
    {
        public LabelItemSpec(ItemSpec itemSpec, VersionSpec version, bool exclude)
        {
            ItemSpec = itemSpec;
            Version = version;
            Exclude = exclude;
        }

        internal ItemSpec ItemSpec { get; private set; }
        internal VersionSpec Version { get; private set; }
        internal bool Exclude { get; private set; }
    }

    public class GetRequest
    {
        public GetRequest(ItemSpec itemSpec, VersionSpec versionSpec)
        {
            ItemSpec = itemSpec;
            VersionSpec = versionSpec;
        }

        internal ItemSpec ItemSpec { get; private set; }
        internal VersionSpec VersionSpec { get; private set; }
    }

    public class Failure
    {
        internal Failure(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }

    public class GetStatus
    {
        private readonly Failure[] failures;

        internal GetStatus(Failure[] failures)
        {
            this.failures = failures;
        }

        public int NumFailures
        {
            get { return failures.Length; }
        }

        public Failure[] GetFailures()
        {
            return (Failure[])failures.Clone();
        }
    }

    public delegate void ExceptionEventHandler(object sender, ExceptionEventArgs e);

    public class ExceptionEventArgs : EventArgs
    {
        internal ExceptionEventArgs(Exception exception, Failure failure)
        {
            Exception = exception;
            Failure = failure;
        }

        public Exception Exception { get; private set; }
        public Failure Failure { get; private set; }
    }

    public class WorkingFolder
    {
        internal WorkingFolder(string serverItem, string localItem)
        {
            ServerItem = serverItem;
            LocalItem = localItem;
        }

        internal string ServerItem { get; private set; }
        internal string LocalItem { get; private set; }
    }

    public class PendingChange
    {
        internal PendingChange(string serverItem, string localItem, ChangeType changeType, ItemType itemType)
        {
            ServerItem = serverItem;
            LocalItem = localItem;
            ChangeType = changeType;
            ItemType = itemType;
        }

        internal string ServerItem { get; private set; }
        internal string LocalItem { get; private set; }
        internal ChangeType ChangeType { get; private set; }
        internal ItemType ItemType { get; private set; }
    }

    public class Change
    {
        internal Change(Item item, ChangeType changeType)
        {
            Item = item;
            ChangeType = changeType;
        }

        public Item Item { get; private set; }
        public ChangeType ChangeType { get; private set; }
    }

    public class Changeset
    {
        internal Changeset(int changesetId, string owner)
        {
            ChangesetId = changesetId;
            Owner = owner;
            CreationDate = DateTime.Now;
            Changes = new Change[0];
        }

        public int ChangesetId { get; private set; }
        public string Owner { get; private set; }
        public DateTime CreationDate { get; private set; }
        public Change[] Changes { get; internal set; }
    }

    public class TeamProject
    {
        internal TeamProject(string serverItem)
        {
            ServerItem = serverItem;
        }

        public string ServerItem { get; private set; }
    }

    public class VersionControlLabel
    {
        public VersionControlLabel(VersionControlServer server, string name, string ownerName, string scope, string comment)
        {
            Name = name;
            OwnerName = ownerName;
            Scope = string.IsNullOrEmpty(scope) ? Repository.Root : Repository.Normalize(scope);
            Comment = comment;
            Items = new Item[0];
        }

        public string Name { get; private set; }
        public string OwnerName { get; private set; }
        internal string Scope { get; private set; }
        public string Comment { get; internal set; }
        public Item[] Items { get; internal set; }
    }

    public class LabelResult
    {
        internal LabelResult()
        {
        }
    }
}
