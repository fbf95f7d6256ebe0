using System;

namespace JALMENIA.SourceControl.TFS
{
    /// <summary>
    /// Bit flags, each a separate power of two, so a change can combine several of them; for
    /// example Edit with Rename is 4 | 16 = 20.
    /// </summary>
    internal static class MyChangeType
    {
        public static Type SelfType = AssemblyKeeper.GetTfsType(WrapperType.ChangeType);

        public static int None
        {
            get { return (int)1; }
        }

        public static int Add
        {
            get { return (int)2; }
        }

        public static int Edit
        {
            get { return (int)4; }
        }

        public static int Encoding
        {
            get { return (int)8; }
        }

        public static int Rename
        {
            get { return (int)16; }
        }

        public static int Delete
        {
            get { return (int)32; }
        }

        public static int Undelete
        {
            get { return (int)64; }
        }

        public static int Branch
        {
            get { return (int)128; }
        }

        public static int Merge
        {
            get { return (int)256; }
        }

        public static int Lock
        {
            get { return (int)512; }
        }
    }
}
