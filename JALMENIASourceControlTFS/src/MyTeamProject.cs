/*
 * Wraps an object of the type resolved for WrapperType.TeamProject and reads its ServerItem string
 * by reflection, looking up the PropertyInfo on first read and reusing it on later reads of the
 * same wrapper.
 */
using System;
using System.Reflection;

namespace JALMENIA.SourceControl.TFS
{
    internal class MyTeamProject
    {
        public static Type SelfType = AssemblyKeeper.GetTfsType(WrapperType.TeamProject);

        public readonly Object Self;

        public MyTeamProject(Object self)
        {
            Self = self;
        }

        #region Properties
        private PropertyInfo propertyServerItem;
        public String ServerItem
        {
            get
            {
                if (propertyServerItem == null)
                {
                    propertyServerItem = SelfType.GetProperty("ServerItem");
                }
                return (String)propertyServerItem.GetValue(Self, null);
            }
        }
        #endregion
    }
}
