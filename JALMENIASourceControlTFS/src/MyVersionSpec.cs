/*
 * Wraps an object of the type resolved for WrapperType.VersionSpec and reaches two static members
 * of that type, Latest and ParseSingleSpec, by reflection.
 */
using System;
using System.Reflection;

namespace JALMENIA.SourceControl.TFS
{
    internal class MyVersionSpec
    {
        public static Type SelfType = AssemblyKeeper.GetTfsType(WrapperType.VersionSpec);

        public readonly Object Self;

        public MyVersionSpec(Object self)
        {
            Self = self;
        }

        #region Properties
        /// <summary>
        /// Static, unlike the cached PropertyInfo fields in the other wrappers, so one lookup
        /// serves every caller; GetValue gets null as target because Latest is static, and each
        /// read returns a new wrapper.
        /// </summary>
        private static PropertyInfo propertyLatest;
        public static MyVersionSpec Latest
        {
            get
            {
                if (propertyLatest == null)
                {
                    propertyLatest = SelfType.GetProperty("Latest");
                }
                var value = propertyLatest.GetValue(null, null);
                return new MyVersionSpec(value);
            }
        }
        #endregion

        #region Methods
        private static MethodInfo methodParseSingleSpec;
        public static MyVersionSpec ParseSingleSpec(String versionSpec, String user)
        {
            if (methodParseSingleSpec == null)
            {
                methodParseSingleSpec = SelfType.GetMethod("ParseSingleSpec", new Type[] { typeof(string), typeof(string) });
            }
            // Null is passed as target for the static method; an exception thrown while parsing
            // arrives wrapped in TargetInvocationException.
            var result = methodParseSingleSpec.Invoke(null, new Object[] { versionSpec, user });
            return new MyVersionSpec(result);
        }
        #endregion
    }
}
