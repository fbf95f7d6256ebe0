/*
 * Wraps a workspace object together with the MyVersionControlServer it belongs to, reading its
 * properties and calling its methods by reflection. Methods that take wrapper arrays first copy
 * each Self into an array created with the exact reflected element type, then look up the target
 * method by that array's type. The pend, undo and check-in calls clear VCS.HandledMessage, invoke,
 * and return any text put there during the call, or null. Each PropertyInfo and MethodInfo is
 * looked up on first use and cached on the instance.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Collections;

namespace JALMENIA.SourceControl.TFS
{
    internal class MyWorkspace
    {
        /// <summary>
        /// Only HandledMessage is used here, as the channel through which Undo, CheckIn and the
        /// Pend methods report text back.
        /// </summary>
        private readonly MyVersionControlServer VCS;

        public readonly Object Self;

        public MyWorkspace(Object self, MyVersionControlServer vcs)
        {
            VCS = vcs;
            Self = self;
        }

        #region Properties
        private PropertyInfo propertyIsDeleted;
        public bool IsDeleted
        {
            get
            {
                if (propertyIsDeleted == null)
                {
                    propertyIsDeleted = SelfType.GetProperty("IsDeleted");
                }
                return (bool)propertyIsDeleted.GetValue(Self, null);
            }
        }

        private PropertyInfo propertyName;
        public string Name
        {
            get
            {
                if (propertyName == null)
                {
                    propertyName = SelfType.GetProperty("Name");
                }
                return (string)propertyName.GetValue(Self, null);
            }
        }


        private PropertyInfo propertyFolders;
        /// <summary>
        /// Each read builds a new list of MyWorkingFolder wrappers from the underlying collection;
        /// these can be handed to DeleteMapping.
        /// </summary>
        public List<MyWorkingFolder> Folders
        {
            get
            {
                if (propertyFolders == null)
                {
                    propertyFolders = SelfType.GetProperty("Folders");
                }
                var listValue = (IEnumerable)propertyFolders.GetValue(Self, null);
                var retValue = new List<MyWorkingFolder>();
                foreach (var value in listValue)
                {
                    retValue.Add(new MyWorkingFolder(value));
                }
                return retValue;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Declared here but also used by the properties above; as a static field initializer it is
        /// set before any instance member can run.
        /// </summary>
        private static Type SelfType = AssemblyKeeper.GetTfsType(WrapperType.Workspace);

        private MethodInfo methodGet;
        public MyGetStatus Get(MyGetRequest[] requests, int getOptions)
        {
            // Array.CreateInstance makes an array of the reflected GetRequest type rather than
            // Object[], so array.GetType() matches the parameter of the Get method looked up
            // below; a null requests array or element throws NullReferenceException.
            var array = Array.CreateInstance(MyGetRequest.SelfType, requests.Length);

            int i; 
            for (i = 0; i < requests.Length;i++)
            {
                array.SetValue(requests[i].Self, i);
            }

            if (methodGet == null)
            {
                // The lookup uses the array type and the GetOptions type, which are the same on
                // every call, so one cached MethodInfo serves all calls; getOptions is a
                // MyGetOptions int such as 1|2 = 3.
                methodGet = SelfType.GetMethod("Get", new Type[] { array.GetType(), MyGetOptions.SelfType });
            }
            var result = methodGet.Invoke(Self, new Object[] { array, getOptions });
            return new MyGetStatus(result);
        }

        private MethodInfo methodDeleteMapping;
        public void DeleteMapping(MyWorkingFolder mapping)
        {
            if (methodDeleteMapping == null)
            {
                methodDeleteMapping = SelfType.GetMethod("DeleteMapping", new Type[] { MyWorkingFolder.SelfType });
            }
            // mapping must be non-null, since its Self is read to build the argument.
            methodDeleteMapping.Invoke(Self, new Object[] { mapping.Self });
        }

        private MethodInfo methodDelete;
        public void Delete()
        {
            if (methodDelete == null)
            {
                methodDelete = SelfType.GetMethod("Delete", new Type[] { });
            }
            // IsDeleted reads the underlying object on each access, so it is not held over from
            // before this call.
            methodDelete.Invoke(Self, new Object[] { });
        }

        private MethodInfo methodUndo;
        public String Undo(MyPendingChange[] pendingChanges)
        {
            // Same typed-array copy as in Get, with the PendingChange element type, so the array
            // matches the Undo signature; an empty input gives a zero-length array.
            var array = Array.CreateInstance(MyPendingChange.SelfType, pendingChanges.Length);

            int i;
            for (i = 0; i < pendingChanges.Length; i++)
            {
                array.SetValue(pendingChanges[i].Self, i);
            }

            if (methodUndo == null)
            {
                methodUndo = SelfType.GetMethod("Undo", new Type[] { array.GetType() });
            }
            // Cleared before the call so a message left by an earlier operation isn't returned;
            // this relies on nothing else writing HandledMessage on the shared server between the
            // reset and the read.
            VCS.HandledMessage = null;
            methodUndo.Invoke(Self, new Object[] { array });
            // An empty string counts as no message, so the method returns either non-empty text or
            // null.
            if (!String.IsNullOrEmpty(VCS.HandledMessage))
            {
                return VCS.HandledMessage;
            }
            else
            {
                return null;
            }
        }

        private MethodInfo methodGetPendingChanges;
        public MyPendingChange[] GetPendingChanges(String[] sourceFiles)
        {
            if (methodGetPendingChanges == null)
            {
                methodGetPendingChanges = SelfType.GetMethod("GetPendingChanges", new Type[] { typeof(string[]) });
            }
            // sourceFiles goes through unchanged as string[]; the returned array is cast to
            // Object[] and each element is wrapped, keeping length and order.
            var result = (Object[])methodGetPendingChanges.Invoke(Self, new Object[] { sourceFiles });
            var retValue = new MyPendingChange[result.Length];
            for (int i = 0; i < result.Length; i++)
            {
                retValue[i] = new MyPendingChange(result[i]);
            }
            return retValue;
        }

        private MethodInfo methodCheckIn;
        public String CheckIn(MyPendingChange[] changes, String comment)
        {
            var array = Array.CreateInstance(MyPendingChange.SelfType, changes.Length);

            int i;
            for (i = 0; i < changes.Length; i++)
            {
                array.SetValue(changes[i].Self, i);
            }

            if (methodCheckIn == null)
            {
                // Found by the PendingChange array type plus string, matching the array built
                // above; comment is passed as given.
                methodCheckIn = SelfType.GetMethod("CheckIn", new Type[] { array.GetType(), typeof(string) });
            }
            VCS.HandledMessage = null;
            methodCheckIn.Invoke(Self, new Object[] { array, comment });
            if (!String.IsNullOrEmpty(VCS.HandledMessage))
            {
                return VCS.HandledMessage;
            }
            else
            {
                return null;
            }
        }

        private MethodInfo methodPendEdit;
        public String PendEdit(String[] localFiles)
        {
            if (methodPendEdit == null)
            {
                methodPendEdit = SelfType.GetMethod("PendEdit", new Type[] { typeof(string[]) });
            }
            VCS.HandledMessage = null;
            // Any exception thrown by the workspace method arrives as TargetInvocationException
            // and skips the HandledMessage check.
            methodPendEdit.Invoke(Self, new Object[] { localFiles });
            if (!String.IsNullOrEmpty(VCS.HandledMessage))
            {
                return VCS.HandledMessage;
            }
            else
            {
                return null;
            }
        }

        private MethodInfo methodPendAdd;
        public String PendAdd(String localFile)
        {
            if (methodPendAdd == null)
            {
                methodPendAdd = SelfType.GetMethod("PendAdd", new Type[] { typeof(string) });
            }

            VCS.HandledMessage = null;
            methodPendAdd.Invoke(Self, new Object[] { localFile });

            if (!String.IsNullOrEmpty(VCS.HandledMessage))
            {
                return VCS.HandledMessage;
            }
            else
            {
                return null;
            }
        }

        private MethodInfo methodPendDelete;
        public String PendDelete(String sourceFile)
        {
            if (methodPendDelete == null)
            {
                methodPendDelete = SelfType.GetMethod("PendDelete", new Type[] { typeof(string) });
            }

            VCS.HandledMessage = null;
            methodPendDelete.Invoke(Self, new Object[] { sourceFile });

            if (!String.IsNullOrEmpty(VCS.HandledMessage))
            {
                return VCS.HandledMessage;
            }
            else
            {
                return null;
            }
        }

        private MethodInfo methodMap;
        public void Map(String sourcePath, String localPath)
        {
            if (methodMap == null)
            {
                methodMap = SelfType.GetMethod("Map", new Type[] { typeof(string), typeof(string) });
            }
            // Both parameters are strings, so the lookup cannot catch swapped arguments;
            // sourcePath goes first and localPath second.
            methodMap.Invoke(Self, new Object[] { sourcePath, localPath });
        }
        #endregion
    }
}
