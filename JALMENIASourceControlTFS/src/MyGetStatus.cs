/*
 * Wraps the object returned by MyWorkspace.Get and reads its failures and failure count by
 * reflection, with the MethodInfo and PropertyInfo cached per instance after first use.
 */
using System;
using System.Reflection;

namespace JALMENIA.SourceControl.TFS
{
    internal class MyGetStatus
    {
        public static Type SelfType = AssemblyKeeper.GetTfsType(WrapperType.GetStatus);

        public readonly Object Self;

        public MyGetStatus(Object self)
        {
            Self = self;
        }

        #region Properties
        private MethodInfo methodGetFailures;
        public MyFailure[] GetFailures()
        {
            if (methodGetFailures == null)
            {
                methodGetFailures = SelfType.GetMethod("GetFailures", new Type[] { });
            }
            // The cast to Object[] works for an array of any reference element type; each element
            // is wrapped in a new MyFailure, and an empty result gives an empty array.
            var result = (Object[])methodGetFailures.Invoke(Self, new Object[] { });
            var retValue = new MyFailure[result.Length];
            for (int i = 0; i < result.Length; i ++)
            {
                retValue[i] = new MyFailure(result[i]);
            }
            return retValue;
        }

        private PropertyInfo propertyNumFailures;
        public int NumFailures
        {
            get
            {
                if (propertyNumFailures == null)
                {
                    propertyNumFailures = SelfType.GetProperty("NumFailures");
                }
                return (int)propertyNumFailures.GetValue(Self, null);
            }
        }
        #endregion

        #region Methods
        #endregion
    }
}
