/*
 * Wraps an object of the type resolved for WrapperType.Failure and reads its Message string by
 * reflection; the PropertyInfo is looked up on the first read and kept for later reads on the same
 * wrapper.
 */
using System;
using System.Reflection;

namespace JALMENIA.SourceControl.TFS
{
    internal class MyFailure
    {
        public static Type SelfType = AssemblyKeeper.GetTfsType(WrapperType.Failure);

        public readonly Object Self;

        public MyFailure(Object self)
        {
            Self = self;
        }

        #region Properties
        private PropertyInfo propertyMessage;
        public String Message
        {
            get
            {
                if (propertyMessage == null)
                {
                    propertyMessage = SelfType.GetProperty("Message");
                }
                return (String)propertyMessage.GetValue(Self, null);
            }
        }
        #endregion
    }
}
