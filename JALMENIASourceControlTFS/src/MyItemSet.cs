/*
 * Wraps an object of the type resolved for WrapperType.ItemSet and turns its Items array into an
 * array of MyItem wrappers.
 */
using System;
using System.Reflection;

namespace JALMENIA.SourceControl.TFS
{
    internal class MyItemSet
    {
        public static Type SelfType = AssemblyKeeper.GetTfsType(WrapperType.ItemSet);

        public readonly Object Self;

        public MyItemSet(Object self)
        {
            Self = self;
        }

        #region Properties
        private PropertyInfo propertyItems;
        public MyItem[] Items
        {
            get
            {
                if (propertyItems == null)
                {
                    propertyItems = SelfType.GetProperty("Items");
                }
                var result = (Array)propertyItems.GetValue(Self, null);
                // The result has the same length and order as the underlying array, with i
                // advancing once per element; a new array is built on every read.
                var toRet = new MyItem[result.Length];
                int i = 0;
                foreach (var value in result)
                {
                    toRet[i++] = new MyItem(value);
                }
                return toRet;
            }
        }
        #endregion
    }
}
