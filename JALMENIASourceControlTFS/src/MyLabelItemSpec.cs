/*
 * Wraps an object of the type resolved for WrapperType.LabelItemSpec, either around an existing
 * instance or built from an item spec, a version spec and an exclude flag.
 */
using System;
using System.Reflection;

namespace JALMENIA.SourceControl.TFS
{
    internal class MyLabelItemSpec
    {
        public static Type SelfType = AssemblyKeeper.GetTfsType(WrapperType.LabelItemSpec);

        public readonly Object Self;

        public MyLabelItemSpec(Object self)
        {
            Self = self;
        }

        public MyLabelItemSpec(MyItemSpec itemSpec, MyVersionSpec version, bool exclude)
        {
            var constructor = SelfType.GetConstructor(new Type[] { MyItemSpec.SelfType, MyVersionSpec.SelfType, typeof(bool) });
            // A null MyItemSpec or MyVersionSpec passes null to the constructor, which is looked
            // up again on each call.
            Self = constructor.Invoke(BindingFlags.Default, null, new Object[] { itemSpec != null ? itemSpec.Self : null, version != null ? version.Self : null, exclude }, System.Globalization.CultureInfo.InvariantCulture);
        }

        #region Properties
        #endregion

        #region Methods
        #endregion
    }
}
