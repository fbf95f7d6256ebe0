/*
 * Gives the int values 0, 1 and 2 for Any, Folder and File, to compare with MyItem.ItemType.
 */
using System;
using System.IO;

namespace JALMENIA.SourceControl.TFS
{
    internal static class MyItemType
    {
        public static Type SelfType = AssemblyKeeper.GetTfsType(WrapperType.ItemType);

        public static int Any
        {
            get { return 0; }
        }

        public static int Folder
        {
            get { return 1; }
        }

        public static int File
        {
            get { return 2; }
        }
    }
}
