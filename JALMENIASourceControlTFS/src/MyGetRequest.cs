/*
 * Wraps an object of the type resolved for WrapperType.GetRequest, either around an existing
 * instance or built from an item spec and version spec; MyWorkspace.Get packs their Self values
 * into a typed array.
 */
using System;
using System.Reflection;

namespace JALMENIA.SourceControl.TFS
{
    internal class MyGetRequest
    {
        public static Type SelfType = AssemblyKeeper.GetTfsType(WrapperType.GetRequest);

        public readonly Object Self;

        public MyGetRequest(Object self)
        {
            Self = self;
        }

        public MyGetRequest(MyItemSpec itemSpec, MyVersionSpec version)
        {
            var constructor = SelfType.GetConstructor(new Type[] { MyItemSpec.SelfType, MyVersionSpec.SelfType });
            // A null wrapper passes null for its argument, and the constructor is looked up again
            // on every call rather than cached.
            Self = constructor.Invoke(BindingFlags.Default, null, new Object[] { itemSpec != null ? itemSpec.Self : null, version != null ? version.Self : null }, System.Globalization.CultureInfo.InvariantCulture);
        }

        #region Properties
        #endregion

        #region Methods
        #endregion
    }
}
