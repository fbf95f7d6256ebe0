/*
 * Holds a working-folder object; MyWorkspace.Folders creates these and DeleteMapping passes their
 * Self back.
 */
using System;

namespace JALMENIA.SourceControl.TFS
{
    internal class MyWorkingFolder
    {
        public static Type SelfType = AssemblyKeeper.GetTfsType(WrapperType.WorkingFolder);

        public readonly Object Self;

        public MyWorkingFolder(Object self)
        {
            Self = self;
        }

        #region Properties
        #endregion

        #region Methods
        #endregion
    }
}
