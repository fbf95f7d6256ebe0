/*
 * Wraps an object of the type resolved for WrapperType.ExceptionEventArgs and reads its Exception
 * and Failure by reflection, caching each PropertyInfo on the instance after the first read.
 */
using System;
using System.Reflection;

namespace JALMENIA.SourceControl.TFS
{
    internal class MyExceptionEventArgs
    {
        public static Type SelfType = AssemblyKeeper.GetTfsType(WrapperType.ExceptionEventArgs);

        public readonly Object Self;

        public MyExceptionEventArgs(Object self)
        {
            Self = self;
        }

        #region Properties
        private PropertyInfo propertyException;
        public Exception Exception
        {
            get
            {
                if (propertyException == null)
                {
                    propertyException = SelfType.GetProperty("Exception");
                }
                return (Exception)propertyException.GetValue(Self, null);
            }
        }

        private PropertyInfo propertyFailure;
        public MyFailure Failure
        {
            get
            {
                if (propertyFailure == null)
                {
                    propertyFailure = SelfType.GetProperty("Failure");
                }
                // Failure is wrapped even when the underlying value is null; the null then only
                // shows when the returned MyFailure's Message is read.
                var value = propertyFailure.GetValue(Self, null);
                return new MyFailure(value);
            }
        }
        #endregion
    }
}
