/*
 * Wraps an object of the type resolved for WrapperType.ExtendedItem and reads its ChangeType and
 * HasOtherPendingChange by reflection, each PropertyInfo cached per instance after the first read.
 */
using System;
using System.Reflection;

namespace JALMENIA.SourceControl.TFS
{
    internal class MyExtendedItem
    {
        public static Type SelfType = AssemblyKeeper.GetTfsType(WrapperType.ExtendedItem);

        public readonly Object Self;

        public MyExtendedItem(Object self)
        {
            Self = self;
        }

        private PropertyInfo propertyChangeType;
        public int ChangeType
        {
            get
            {
                if (propertyChangeType == null)
                {
                    propertyChangeType = SelfType.GetProperty("ChangeType");
                }
                // Returned as an int so it can be tested bit by bit against the MyChangeType
                // values, e.g. (ChangeType & MyChangeType.Edit) != 0.
                return (int)propertyChangeType.GetValue(Self, null);
            }
        }

        private PropertyInfo propertyHasOtherPendingChange;
        public bool HasOtherPendingChange
        {
            get
            {
                if (propertyHasOtherPendingChange == null)
                {
                    propertyHasOtherPendingChange = SelfType.GetProperty("HasOtherPendingChange");
                }
                return (bool)propertyHasOtherPendingChange.GetValue(Self, null);
            }
        }
    }
}
