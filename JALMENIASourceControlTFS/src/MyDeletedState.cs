/*
 * Gives the int values 0, 1 and 2 for NonDeleted, Deleted and Any, next to the type resolved for
 * WrapperType.DeletedState.
 */
using System;

namespace JALMENIA.SourceControl.TFS
{
    internal static class MyDeletedState
    {
        public static Type SelfType = AssemblyKeeper.GetTfsType(WrapperType.DeletedState);

        public static int NonDeleted
        {
            get { return 0; }
        }

        public static int Deleted
        {
            get { return 1; }
        }

        public static int Any
        {
            get { return 2; }
        }
    }
}
