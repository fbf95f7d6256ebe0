/*
 * Wraps an object of the type from AssemblyKeeper.GetTfsType for WrapperType.Change and reads its
 * Item and ChangeType properties by reflection. Each PropertyInfo is looked up on first read and
 * kept in an instance field, so later reads on the same wrapper skip the lookup.
 */
using System;
using System.Reflection;

namespace JALMENIA.SourceControl.TFS
{
    internal class MyChange
    {
        public static Type SelfType = AssemblyKeeper.GetTfsType(WrapperType.Change);

        public readonly Object Self;

        public MyChange(Object self)
        {
            Self = self;
        }

        #region Properties
        private PropertyInfo propertyItem;
        public MyItem Item
        {
            get
            {
                if (propertyItem == null)
                {
                    propertyItem = SelfType.GetProperty("Item");
                }
                var value = propertyItem.GetValue(Self, null);
                // A null Item is still wrapped, so the null only shows up when a member of the
                // returned MyItem is read.
                return new MyItem(value);
            }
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
                return (int)propertyChangeType.GetValue(Self, null);
            }
        }
        #endregion
    }
}
