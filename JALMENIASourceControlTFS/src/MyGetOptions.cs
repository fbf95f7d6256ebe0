/*
 * Gives int flags for the get options; 1, 2 and 4 are separate bits, so Overwrite|GetAll is 3, and
 * None is 0.
 */
using System;

namespace JALMENIA.SourceControl.TFS
{
    internal static class MyGetOptions
    {
        public static Type SelfType = AssemblyKeeper.GetTfsType(WrapperType.GetOptions);

        public static int None
        {
            get { return 0; }
        }

        public static int Overwrite
        {
            get { return 1; }
        }

        public static int GetAll
        {
            get { return 2; }
        }

        public static int Preview
        {
            get { return 4; }
        }
    }
}
