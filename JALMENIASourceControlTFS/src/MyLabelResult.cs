/*
 * Holds an object of the type resolved for WrapperType.LabelResult in Self, reading none of its
 * members.
 */
using System;

namespace JALMENIA.SourceControl.TFS
{
    internal class MyLabelResult
    {
        public static Type SelfType = AssemblyKeeper.GetTfsType(WrapperType.LabelResult);

        public readonly Object Self;

        public MyLabelResult(Object self)
        {
            Self = self;
        }
    }
}
