/*
 * Holds a pending-change object whose Self MyWorkspace copies into typed arrays for Undo and
 * CheckIn.
 */
using System;

namespace JALMENIA.SourceControl.TFS
{
    internal class MyPendingChange
    {
        public static Type SelfType = AssemblyKeeper.GetTfsType(WrapperType.PendingChange);

        public readonly Object Self;

        public MyPendingChange(Object self)
        {
            Self = self;
        }

        #region Properties
        #endregion
    }
}
