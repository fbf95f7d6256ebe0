/*
 * Wraps an object of the type resolved for WrapperType.ItemSpec, or creates one from a path and a
 * recursion value.
 */
using System;
using System.Reflection;

namespace JALMENIA.SourceControl.TFS
{
    internal class MyItemSpec
    {
        public static Type SelfType = AssemblyKeeper.GetTfsType(WrapperType.ItemSpec);

        public readonly Object Self;

        public MyItemSpec(Object self)
        {
            Self = self;
        }

        public MyItemSpec(String item, int recursionType)
        {
            var constructor = SelfType.GetConstructor(new Type[] { typeof(string), MyRecursionType.SelfType });
            // recursionType is one of the MyRecursionType ints and is passed as is to the
            // parameter typed as MyRecursionType.SelfType.
            Self = constructor.Invoke(BindingFlags.Default, null, new Object[] { item, recursionType }, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
