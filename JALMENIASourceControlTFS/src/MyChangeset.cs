/*
 * Wraps an object of the type resolved for WrapperType.Changeset and exposes its Changes,
 * ChangesetId, Owner and CreationDate by reflection. Each PropertyInfo is looked up on first use
 * and cached per wrapper instance, while the value itself is fetched from the underlying object on
 * every read.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
namespace JALMENIA.SourceControl.TFS
{
    internal class MyChangeset
    {
        private static Type SelfType = AssemblyKeeper.GetTfsType(WrapperType.Changeset);

        public readonly Object Self;

        public MyChangeset(Object self)
        {
            Self = self;
        }

        #region Properties
        private PropertyInfo propertyChanges;
        /// <summary>
        /// Each read enumerates the underlying collection and builds a new List of MyChange
        /// wrappers, so editing the returned list never changes the changeset, and two reads give
        /// two separate lists.
        /// </summary>
        public List<MyChange> Changes
        {
            get
            {
                if (propertyChanges == null)
                {
                    propertyChanges = SelfType.GetProperty("Changes");
                }
                var result = (IEnumerable)propertyChanges.GetValue(Self, null);
                var retValue = new List<MyChange>();
                foreach (var value in result)
                {
                    retValue.Add(new MyChange(value));
                }
                return retValue;
            }
        }

        private PropertyInfo propertyChangesetId;
        public int ChangesetId
        {
            get
            {
                if (propertyChangesetId == null)
                {
                    propertyChangesetId = SelfType.GetProperty("ChangesetId");
                }
                // The boxed value is unboxed straight to int, so a value of any other runtime type
                // makes the cast throw InvalidCastException.
                return (int)propertyChangesetId.GetValue(Self, null);
            }
        }


        private PropertyInfo propertyOwner;
        public String Owner
        {
            get
            {
                if (propertyOwner == null)
                {
                    propertyOwner = SelfType.GetProperty("Owner");
                }
                return (String)propertyOwner.GetValue(Self, null);
            }
        }

        private PropertyInfo propertyCreationDate;
        public DateTime CreationDate
        {
            get
            {
                if (propertyCreationDate == null)
                {
                    propertyCreationDate = SelfType.GetProperty("CreationDate");
                }
                return (DateTime)propertyCreationDate.GetValue(Self, null);
            }
        }
        #endregion
    }
}
