// Stand-in for the TFS version-control client: version specs as the TFS provider's wrappers build
// them (Latest, and T, C<n>, D<date>, L<name>[@scope] through ParseSingleSpec); not the real
// library.
using System;
using System.Globalization;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    public abstract class VersionSpec
    {
        public static VersionSpec Latest
        {
            get { return new LatestVersionSpec(); }
        }

        /// <summary>
        /// This stub ignores user and parses no W (workspace) spec, so such input throws
        /// ArgumentException here, while the real client accepts W specs and uses user for the
        /// workspace owner.
        /// </summary>
        public static VersionSpec ParseSingleSpec(string versionSpec, string user)
        {
            string value = versionSpec.Substring(1);
            switch (char.ToUpperInvariant(versionSpec[0]))
            {
                case 'T':
                    if (value.Length == 0)
                        return Latest;
                    break;
                case 'C':
                    int changesetId;
                    if (int.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out changesetId))
                        return new ChangesetVersionSpec(changesetId);
                    break;
                case 'D':
                    DateTime date;
                    if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                        return new DateVersionSpec(date);
                    break;
                case 'L':
                    int at = value.IndexOf('@');
                    if (value.Length > 0 && at != 0)
                        return new LabelVersionSpec(at < 0 ? value : value.Substring(0, at), at < 0 ? null : value.Substring(at + 1));
                    break;
            }
            throw new ArgumentException("The version specification '" + versionSpec + "' is not valid.");
        }

        /// <summary>
        /// The highest changeset of the item at path that this spec takes.
        /// </summary>
        internal abstract int Resolve(Repository repository, string path);
    }

    internal class LatestVersionSpec : VersionSpec
    {
        internal override int Resolve(Repository repository, string path)
        {
            return int.MaxValue;
        }
    }

    internal class ChangesetVersionSpec : VersionSpec
    {
        private readonly int changesetId;

        internal ChangesetVersionSpec(int changesetId)
        {
            this.changesetId = changesetId;
        }

        internal override int Resolve(Repository repository, string path)
        {
            return changesetId;
        }
    }

    internal class DateVersionSpec : VersionSpec
    {
        private readonly DateTime date;

        internal DateVersionSpec(DateTime date)
        {
            this.date = date;
        }

        internal override int Resolve(Repository repository, string path)
        {
            int result = 0;
            foreach (Changeset changeset in repository.Changesets)
            {
                if (changeset.CreationDate <= date)
                    result = changeset.ChangesetId;
            }
            return result;
        }
    }

    internal class LabelVersionSpec : VersionSpec
    {
        private readonly string label;
        private readonly string scope;

        internal LabelVersionSpec(string label, string scope)
        {
            this.label = label;
            this.scope = scope;
        }

        /// <summary>
        /// The version the label holds for path; 0 (no version) when the label leaves it out.
        /// </summary>
        internal override int Resolve(Repository repository, string path)
        {
            VersionControlLabel found = repository.FindLabel(label, scope);
            if (found == null)
                throw new InvalidOperationException("The label '" + label + "' does not exist.");
            foreach (Item item in found.Items)
            {
                if (string.Equals(item.ServerItem, path, StringComparison.OrdinalIgnoreCase))
                    return item.ChangesetId;
            }
            return 0;
        }
    }
}
