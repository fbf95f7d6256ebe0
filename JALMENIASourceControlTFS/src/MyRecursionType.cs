/*
 * Gives the int values 0, 1 and 2 for None, OneLevel and Full; MyItemSpec uses SelfType to find
 * its constructor.
 */
using System;

namespace JALMENIA.SourceControl.TFS
{
    internal static class MyRecursionType
    {
        public static Type SelfType = AssemblyKeeper.GetTfsType(WrapperType.RecursionType);

        public static int None
        {
            get { return 0; }
        }

        public static int OneLevel
        {
            get { return 1; }
        }

        public static int Full
        {
            get { return 2; }
        }
    }
}
