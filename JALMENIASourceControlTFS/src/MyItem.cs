/*
 * Wraps an object of the type resolved for WrapperType.Item, reading ChangesetId, ItemType and
 * ServerItem by reflection and calling its DownloadFile method. Each PropertyInfo and MethodInfo
 * is looked up on first use and kept in an instance field, so each new wrapper does the lookup
 * once.
 */
using System;
using System.Reflection;

namespace JALMENIA.SourceControl.TFS
{
    internal class MyItem
    {
        private static Type SelfType = AssemblyKeeper.GetTfsType(WrapperType.Item);

        public readonly Object Self;

        public MyItem(Object self)
        {
            Self = self;
        }

        #region Properties
        private PropertyInfo propertyChangesetId;
        public int ChangesetId
        {
            get
            {
                if (propertyChangesetId == null)
                {
                    propertyChangesetId = SelfType.GetProperty("ChangesetId");
                }
                return (int)propertyChangesetId.GetValue(Self, null);
            }
        }

        private PropertyInfo propertyItemType;
        public int ItemType
        {
            get
            {
                if (propertyItemType == null)
                {
                    propertyItemType = SelfType.GetProperty("ItemType");
                }
                // Returned as an int to compare with the MyItemType values 0, 1 and 2.
                return (int)propertyItemType.GetValue(Self, null);
            }
        }

        private PropertyInfo propertyServerItem;
        public string ServerItem
        {
            get
            {
                if (propertyServerItem == null)
                {
                    propertyServerItem = SelfType.GetProperty("ServerItem");
                }
                return (string)propertyServerItem.GetValue(Self, null);
            }
        }
        #endregion

        #region Methods
        private MethodInfo methodDownloadFile;
        internal void DownloadFile(string localPath)
        {
            if (methodDownloadFile == null)
            {
                methodDownloadFile = SelfType.GetMethod("DownloadFile", new Type[] { typeof(string) }); 
            }
            // The method is found by its single string parameter; any exception it throws reaches
            // the caller wrapped in TargetInvocationException.
            methodDownloadFile.Invoke(Self, new Object[] { localPath });
        }
        #endregion
    }
}
