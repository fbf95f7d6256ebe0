/*
 * Gives the int values 0, 1 and 2 for Fail, Replace and Merge, next to the type resolved for
 * WrapperType.LabelChildOption.
 */
using System;

namespace JALMENIA.SourceControl.TFS
{
    internal static class MyLabelChildOption
    {
        public static Type SelfType = AssemblyKeeper.GetTfsType(WrapperType.LabelChildOption);

        public static int Fail
        {
            get { return 0; }
        }

        public static int Replace
        {
            get { return 1; }
        }

        public static int Merge
        {
            get { return 2; }
        }
    }
}
