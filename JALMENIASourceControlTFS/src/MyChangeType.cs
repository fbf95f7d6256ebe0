/*
 * Gives plain int values for the change kinds, so callers can test the ints from
 * MyChange.ChangeType and MyExtendedItem.ChangeType without the reflected enum.
 */
using System;

namespace JALMENIA.SourceControl.TFS
{
    internal static class MyChangeType
    {
        public static Type SelfType = AssemblyKeeper.GetTfsType(WrapperType.ChangeType);

        /// <summary>
        /// Each value is a distinct power of two, so kinds combine by OR and are tested by AND:
        /// Add|Edit is 6, and 6 &amp; Edit is 4; None is 1, not 0, so it is tested as a bit too.
        /// </summary>
        public static int None
        {
            get { return 1; }
        }

        public static int Add
        {
            get { return 2; }
        }

        public static int Edit
        {
            get { return 4; }
        }

        public static int Encoding
        {
            get { return 8; }
        }

        public static int Rename
        {
            get { return 16; }
        }

        public static int Delete
        {
            get { return 32; }
        }

        public static int Undelete
        {
            get { return 64; }
        }

        public static int Branch
        {
            get { return 128; }
        }

        public static int Merge
        {
            get { return 256; }
        }

        public static int Lock
        {
            get { return 512; }
        }
    }
}
