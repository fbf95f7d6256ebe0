using System;

namespace JALMENIA.SourceControl.TFS
{
    /// <summary>
    /// Integer values of the library's deleted-state enum.
    /// </summary>
    internal static class MyDeletedState
    {
        public static Type SelfType = AssemblyKeeper.GetTfsType(WrapperType.DeletedState);

        public static int NonDeleted
        {
            get { return (int)0; }
        }

        public static int Deleted
        {
            get { return (int)1; }
        }

        public static int Any
        {
            get { return (int)2; }
        }
    }
}
