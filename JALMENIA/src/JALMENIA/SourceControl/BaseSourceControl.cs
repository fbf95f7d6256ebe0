using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Text;
using Microsoft.Win32;
using JALMENIA.SourceControl.Gui;
using Workers;


namespace JALMENIA.SourceControl
{
	public enum VersionFilter
	{
		Latest,
		Date,
		Label,
		VersionID
	}

	public enum SCItemType
	{
		File, 
		Folder,
		Any,
		History
	}

	public class SCItemVersion
	{
		public readonly int VersionID;
		public readonly string User;
		public readonly DateTime ModifiedDate;
		public readonly string Name;
		public readonly string SourceFile;
		public readonly SCItemType Type;
		public readonly string Action;
		public readonly string Message;

        /// <summary>
        /// Name is the text after the last '/', or the whole path if there is none, e.g.
        /// "$/Db/t.sql" gives "t.sql"; sourceFile must not be null.
        /// </summary>
        public SCItemVersion(string sourceFile, SCItemType type, int versionID, string user, DateTime modifiedDate, string action, string message)
        {
            this.VersionID = versionID;
            this.User = user;
            this.ModifiedDate = modifiedDate;
            this.SourceFile = sourceFile;
            this.Type = type;
            this.Name = sourceFile.Substring(sourceFile.LastIndexOf('/') + 1);
            this.Action = action;
            this.Message = message;
        }

        public SCItemVersion(string sourceFile, SCItemType type, int versionID, string user, DateTime modifiedDate, string action)
            : this(sourceFile, type, versionID, user, modifiedDate, action, string.Empty)
        {
        }

        /// <summary>
        /// Version 0, null user and action, and DateTime.MinValue for the date.
        /// </summary>
        public SCItemVersion(string sourceFile, SCItemType type)
            : this(sourceFile, type, 0, null, new DateTime(), null)
        {
        }

        public SCItemVersion(string sourceFile, SCItemType type, int versionID)
            : this(sourceFile, type, versionID, null, new DateTime(), null)
        { 
        
        }
	}

	public class SCLoadedVersion
	{
		public readonly string SourcePath;
		public readonly int VersionID;
		public readonly string LocalPath;

		/// <summary>
		/// Leaves all fields null or 0.
		/// </summary>
		public SCLoadedVersion()
		{}
		public SCLoadedVersion(string sourcePath, int versionID, string localPath)
		{
			SourcePath = sourcePath;
			VersionID = versionID;
			LocalPath = localPath;
		}
	}

	public enum ResultType
	{
		Error,
		FileIsBusy,
		FileNotExists,
		NotMapped,
		Exeption,
		EverythingOk
	}
	public class SCResult
	{
		public readonly Exception Ex;
		private readonly string Msg;
		public readonly ResultType Type;
		/// <summary>
		/// For the Exeption type the text comes from Ex, so that constructor needs a non-null
		/// exception; the other constructor leaves Ex null.
		/// </summary>
		public string Message
		{
			get
			{
				if (Type == ResultType.Exeption)
					return Ex.Message;
				else
					return Msg;
			}
		}
        public SCResult(Exception ex)
        {
            Ex = ex;
            Type = ResultType.Exeption;
        }
        public SCResult(string msg, ResultType type)
        {
            this.Msg = msg;
            this.Type = type;
        }
		/// <summary>
		/// May return null when the message passed in was null.
		/// </summary>
		public override string ToString()
		{
			return Message;
		}
	}

	public class ExtractionType
	{
		public readonly VersionFilter Value;
		public readonly string Name;

        public ExtractionType(string name, VersionFilter value)
        {
            this.Name = name;
            this.Value = value;
        }

		/// <summary>
		/// Returns only Name, so lists display the name while Value carries the filter.
		/// </summary>
		public override string ToString()
		{
			return Name;
		}
	}
	/// <summary>
	/// This is base class, for all source control, you should derive all source control class from this class.
	/// </summary>
	public abstract class BaseSourceControl
	{
		#region Constants + Variables

		protected const char SC_PATH_DELIM = '/';			// path delimiter for source control repository
		protected const char DOS_PATH_DELIM = '\\';			// path delimiter for DOS
		/// <summary>
		/// Stands in for "%%" while GetCmdLine scans placeholders and is turned back into a single
		/// '%' afterwards, so a saved command line must not contain this text itself.
		/// </summary>
		protected const string PROXY_CHAR = "_SD8#";

        /// <summary>
        /// Read under HKEY_CURRENT_USER; the trailing backslash matters because registryPath is
        /// appended directly.
        /// </summary>
        protected const string REGISTRY_PATH = @"Software\TalriNor\SQL Examiner\SourceControlProviders\";

        /// <summary>
        /// Null until set or until LocalFolder is first read.
        /// </summary>
        private string _localFolder;


        #endregion
        /// <summary>
        /// Gets the provider name.
        /// </summary>
        /// <value>The provider name.</value>
        public abstract string ProviderName { get;}

        /// <summary>
        /// When false, LoadFromXmlNode ignores the node and leaves Name unchanged.
        /// </summary>
        public abstract bool NamingSupported { get;}

        public abstract string Name { get;set;}

        public abstract string Type { get; }
        public abstract string Description{get;}

		public abstract bool ChangesetSupported {get;}

		public abstract bool NeedMapping { get; }
		public abstract bool Mapped { get; }

		public abstract Panel Panel
		{ get; set;}

        /// <summary>
        /// Loads the last version.
        /// </summary>
        /// <param name="sourcePath">The source path.</param>
        /// <param name="loadedVersion">The loaded version.</param>
		public abstract SCResult LoadLastVersion(string sourcePath, out SCLoadedVersion loadedVersion);

        /// <summary>
        /// Loads the version by date.
        /// </summary>
        /// <param name="sourcePath">The source path.</param>
        /// <param name="Date">The date.</param>
        /// <param name="loadedVersion">The loaded version.</param>
        public abstract SCResult LoadVersionByDate(string sourcePath, DateTime Date, out SCLoadedVersion loadedVersion);
		
        /// <summary>
        /// Loads the version by label.
        /// </summary>
        /// <param name="sourcePath">The source path.</param>
        /// <param name="Label">The label.</param>
        /// <param name="loadedVersion">The loaded version.</param>
        public abstract SCResult LoadVersionByLabel(string sourcePath, string Label, out SCLoadedVersion loadedVersion);

		/// <summary>
		/// Loads specific version of source file to the local repository
		/// </summary>
		/// <param name="sourcePath">Source control path of file, to upload</param>
		/// <param name="versionID">Number of version wanted</param>
		/// <param name="loadedVersion">Information area about uploaded version</param>
		public abstract SCResult LoadVersionByVersionID(string sourcePath, int versionID, out SCLoadedVersion loadedVersion);

        public abstract SCResult LoadFolderLatest(string sourceRootFolder, bool bIncludeSubfolders, out List<SCLoadedVersion> loadedVersions, out string localFolderPath);
        public abstract SCResult LoadFolderByDate(string sourceRootFolder, DateTime Date, bool bIncludeSubfolders, out List<SCLoadedVersion> loadedVersions, out string localFolderPath);
        public abstract SCResult LoadFolderByLabel(string sourceRootFolder, string Label, bool bIncludeSubfolders, out List<SCLoadedVersion> loadedVersions, out string localFolderPath);
        public abstract SCResult LoadFilesList(string sourceRootFolder, SCItemType includedType, out List<SCItemVersion> loadedFiles);
		
        /// <summary>
        /// Loads the lables.
        /// </summary>
        /// <param name="sourcePath">The source path.</param>
        /// <param name="labels">The labels.</param>
        public abstract SCResult LoadLables(string sourcePath, out List<SCLabel> labels);

		public abstract SCResult LoadHistory(string sourcePath, out List<SCItemVersion> versions);


        /// <summary>
        /// Equalses the specified obj.
        /// </summary>
        /// <param name="obj">The obj.</param>
        public abstract bool Equals(Object obj);

		/// <summary>
		/// Determines is file checked out or not
		/// </summary>
		/// <param name="sourceFile">File to check</param>
		/// <returns>true = file checked out, false = not checked out</returns>
		public abstract bool IsCheckedOut(string sourceFile);

		/// <summary>
		/// Checks out a file, which is versioned at source control.
		/// </summary>
		/// <param name="sourceFile">What file should be checked out</param>
		/// <param name="localFile">Where the local file resides</param>
		/// <param name="filter">Versioning type</param>
		/// <returns>result of checkout</returns>
		public abstract SCResult Checkout(string sourceFile, string localFile, VersionFilter filter, object sync);

        public abstract SCResult Checkout(string[] sourceFile, string[] localFile, VersionFilter filter, object sync);

        /// <summary>
		/// Creates a file on source control.
		/// </summary>
		/// <param name="sourceFile">Where to create in repository</param>
		/// <param name="localFile">Path to file</param>
        public abstract SCResult Create(string sourceFile, string localFile);

		/// <summary>
		/// Creates a folder on source control.
		/// </summary>
		/// <param name="sourceFile">Where to create folder on source control</param>
		/// <param name="localFile">Path to file on disk</param>
		/// <param name="startPath">First created path</param>
		public abstract SCResult Create(string sourceFile, string localFile, string startPath, out string FirstCreated);

		/// <summary>
		/// Deletes a file on source control.
		/// </summary>
		/// <param name="sourceFile">Where to create</param>
		/// <param name="localFile">Path to file</param>
        public abstract SCResult Delete(string sourceFile, string localFile);

		/// <summary>
		/// Checkes in a file, to source control system.
		/// </summary>
		/// <param name="sourceFile">Source control file path</param>
		/// <param name="localFiles">Local file path</param>
		/// <param name="sComment">Comments to set to source control</param>
		public abstract SCResult Checkin(string[] sourceFile, string[] localFiles, string sComment);
        public abstract SCResult Checkin(string sourceFile, string localFile, string sComment);
		

        public abstract SCResult UndoCheckout(string sourceFile, string localFile);
        public abstract SCResult UndoCheckout(string[] sourceFile);
		
        
        /// <summary>
        /// Removes the specified source file.
        /// </summary>
        /// <param name="sourceFile">The source file.</param>
        public abstract SCResult Destroy(string sourceFile);

        /// <summary>
        /// Undeletes the specified source file.
        /// </summary>
        /// <param name="sourceFile">The source file.</param>
        public abstract SCResult Undelete(string sourceFile);
		
		/// <returns>result of action</returns>
		/// <summary>
		/// Create mapping to source controls repository
		/// </summary>
		/// <param name="sourcePath">Path on source control server</param>
		/// <param name="localPath">Path on local computer</param>
		public abstract SCResult CreateMapping(string sourcePath, string localPath);

		/// <summary>
		/// Removes mapping to source control repository
		/// </summary>
		/// <returns>result of action</returns>
		public abstract SCResult DeleteMapping();

		/// <summary>
		/// Determines is file/folder exist on source control serevr
		/// </summary>
		/// <param name="sourcePath">Path on source control</param>
		/// <returns>true = exist, false = not</returns>
		public abstract bool IsExist(string sourcePath);

		/// <summary>
		/// Removes empty folders
		/// </summary>
		/// <param name="sourceDir">Start root folder on source control server</param>
        public abstract void DeleteEmptyFolders(string sourceDir, bool deleteRoot);

        /// <summary>
        /// Creates the label.
        /// </summary>
        /// <param name="Name">The name.</param>
        /// <param name="Path">The path.</param>
        /// <param name="Comment">The comment.</param>
        public abstract string CreateLabel(string Name, string Path, string Comment);

		/// <summary>
		/// Determines whether specified source file is the last version
		/// </summary>
		/// <param name="sourcePath">File on source control server</param>
		/// <param name="versionID">Version of source file</param>
		/// <returns>true = latest, false = not</returns>
		public abstract bool IsLastVersion(string sourcePath, int versionID);

		public abstract void Connect();

		/// <summary>
		/// Default root is "$"; GetRoot below ignores its path and never reports an error.
		/// </summary>
		public virtual string RootRepositories {get{return "$";}}

		public virtual string GetRoot(string Path, out string sError)
		{
			sError = null;
			return "$";
		}

		/// <summary>
		/// Throws unless a provider overrides it, unlike CheckoutFolder, which returns an error
		/// result.
		/// </summary>
		public virtual SCResult LoadFolderByVersionID(string sourcePath, int versionID, bool bIncludeSubfolders, out List<SCLoadedVersion> loadedVersion, out string localRootFolder)
		{
			throw new NotImplementedException("LoadFolder not supported");
		}

		public virtual bool IsHistorySupportedMessage
		{
			get
			{
				return false;
			}
		}
		/// <summary>
		/// Determines can you create label on specified source control path
		/// </summary>
		/// <param name="sourcePath">PAth to validate</param>
		/// <returns>empty string if can, otherwise error message</returns>
		public virtual string CanCreateLabelOn(string sourcePath)
		{
			return String.Empty;
		}

		/// <summary>
		/// Default asks for a warning for every path.
		/// </summary>
		public virtual bool WarnWhenUpdating(string sourcePath)
		{
			return true;
		}


        /// <summary>
        /// Validates the specified validating panel, if you source control requires additional controls,
        /// to enter data. Otherwise is useless.
        /// </summary>
        /// <param name="validatingPanel">The validating panel.</param>
        /// <param name="sError">The s error.</param>
		public abstract bool Validate(Panel validatingPanel, out string sError);

		public abstract char[] InvalidPathChars
		{
			get;
		}
		public abstract char[] InvalidLabelChars
		{
			get;
		}

        public abstract bool UnicodePathsSupported
        {
			get;
        }

		public abstract string CorrectFileName(string file, char REPLACE_CHAR );
		
		public abstract string CheckPath(string path, bool isFolder);
		
		public abstract string CheckLabelName(string label);

        /// <summary>
        /// Default gives an error result instead of throwing, so callers always get an SCResult
        /// back.
        /// </summary>
        public virtual SCResult CheckoutFolder(string folderInRepo, string localFolder, VersionFilter filter, object sync, bool includeSubfolder)
        {
            return new SCResult("Error 1007.", ResultType.Error);
        }

        public abstract bool ValidateFileName(string file);

		public virtual bool NeedCheckOutForCreate
		{
			get
			{
				return false;
			}
		}
		public abstract void TestMethod();

		/// <summary>
		/// sError is empty on success or when naming is unsupported; a missing "name" attribute
		/// gives "Error 1006." and keeps the current Name.
		/// </summary>
		public virtual void LoadFromXmlNode(XmlNode initNode, out string sError)
		{
			sError = String.Empty;
			if (!NamingSupported)
				return;
			if (initNode.Attributes["name"] != null)
				Name = initNode.Attributes["name"].InnerText;
			else
				sError = "Error 1006.";
		}
		/// <summary>
		/// Writes the attribute even when NamingSupported is false; the writer must be inside an
		/// open start tag, as XmlWriter requires for attributes.
		/// </summary>
		public virtual void SaveToXmlNode(XmlWriter writer)
		{
            writer.WriteAttributeString("name", Name);
		}

		/// <summary>
		/// E.g. Name "Main" and ProviderName "P" give "Main (P)".
		/// </summary>
		public override string ToString()
		{
			return Name + " (" + ProviderName + ")";
		}

        /// <summary>
        /// Null or empty falls back to the application folder; with a base directory ending in a
        /// backslash, such as C:\App\, GetDirectoryName yields C:\App. Setting null or empty
        /// restores this default on the next read.
        /// </summary>
        public string LocalFolder
        {
            get 
            {
                if (string.IsNullOrEmpty(this._localFolder))
                    this._localFolder = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);
                return this._localFolder;
            }
            set
            {
                this._localFolder = value;
            }
        }

		/// <summary>
		/// Reads a command-line template from HKEY_CURRENT_USER under REGISTRY_PATH plus
		/// registryPath, or defaultValue when unset, which then must not be null. %N is replaced by
		/// arg[N-1] and %% gives a literal %. E.g. "get %1 -o %2" with "a", "b" gives "get a -o b".
		/// Numbers beyond arg.Length, and a % without digits, are left as written.
		/// </summary>
		public string GetCmdLine(string registryPath, string registryKey, string defaultValue, params string[] arg)
		{
			int num;
			bool bReplace = true;
			string cmdLine;
			string sNum = String.Empty;
			cmdLine = RegistryWork.GetStringValue(REGISTRY_PATH + registryPath, registryKey, defaultValue);
			// Escaping first keeps "%%1" from being read as placeholder 1; the char array is taken
			// after this, so the scan never sees the doubled marks.
			cmdLine = cmdLine.Replace("%%", PROXY_CHAR);
			char[] cArr = cmdLine.ToCharArray();
			int startPos = 0;
			do
			{
				bReplace = false;
				sNum = String.Empty;

				// Scans from startPos to the next '%' and collects the digits after it; startPos
				// then moves past them, so each pass handles one placeholder.
				for (int i = startPos; i < cArr.Length; i++)
				{
					if (cArr[i] == '%')
					{
						for (int j = i+1; j <= cArr.Length; j++)
						{
							if (j == cArr.Length || cArr[j] > '9' || cArr[j] < '0')
							{
								bReplace = true;
								startPos = j;
								break;
							}
							else
								sNum = sNum + cArr[j];
						}
					}
					if (bReplace == true)
						break;
				}
				if (Int32.TryParse(sNum, out num))
				{
					// Replace works on the whole string, so every occurrence of the same %N
					// changes at once. The value's own '%' signs are escaped until the end, so
					// later passes leave them alone.
					if (bReplace && (num <= arg.Length))
						cmdLine = cmdLine.Replace("%" + sNum, arg[num -1].Replace("%", PROXY_CHAR));
				}
			}while (bReplace == true && startPos != cArr.Length);
			
			// Restores each escaped "%%" as one '%', and the values' own '%' signs.
			cmdLine = cmdLine.Replace(PROXY_CHAR, "%");
			return cmdLine;
		}

		/// <summary>
		/// Replaces all delimiters with SourceControl specified delimiters
		/// </summary>
		/// <param name="path">path to convert</param>
		public virtual string to_SC_format(string path)
		{
			return path.Replace(DOS_PATH_DELIM, SC_PATH_DELIM);
		}

		/// <summary>
		/// Replaces all delimiters with system ones
		/// </summary>
		/// <param name="path">path to convert</param>
		public virtual string to_DOS_format(string path)
		{
			return path.Replace(SC_PATH_DELIM, DOS_PATH_DELIM);
		}


		/// <summary>
		/// Only checks existence and creates nothing. E.g. "C:\t\a.sql" becomes "C:\t\a1.sql", then
		/// "a2.sql", always counted from the original name.
		/// </summary>
		protected virtual string GetVacantFile(string fileName)
		{
			int nIndex = 1;
			string fNameI = fileName;
			while(true)
			{
				if (!File.Exists(fNameI))
					break;
				fNameI = GenerateFileName(fileName, nIndex++);
			}
			return fNameI;
		}
		/// <summary>
		/// True when the file is gone or never existed; false for a read-only file, which is left
		/// in place, and for path-length, I/O and access errors. Other exceptions propagate.
		/// </summary>
		protected virtual bool DeleteFile(string fileName)
		{
			FileInfo fi = new FileInfo(fileName);
			if (fi.Exists)
			{
				FileAttributes fAttr = fi.Attributes;
				if ((fAttr & FileAttributes.ReadOnly) != 0)
					return false;
                try
                {
                    File.Delete(fi.FullName);
                }
                catch (PathTooLongException)
                {
                    return false;
                }
                catch (IOException)
                {
                    return false;
                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }
			}
			return true;
		}
		
		/// <summary>
		/// Inserts the number before the extension: ("C:\t\a.sql", 2) gives "C:\t\a2.sql".
		/// </summary>
		private string GenerateFileName(string fileName, int index)
		{
			return String.Format("{0}{1}{2}",
				Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName)),
				index,
				Path.GetExtension(fileName));
		}

		/// <summary>
		/// Appends the number straight after the name: "C:\t\db" becomes "C:\t\db1", then
		/// "C:\t\db2".
		/// </summary>
		protected virtual string GetVacantFolder(string folderName)
		{
			int nIndex = 1;
			string fNameI = folderName;
			while(true)
			{
				if (!Directory.Exists(fNameI))
					break;
				fNameI = GenerateFolderName(folderName, nIndex++);
			}
			return fNameI;
		}
		/// <summary>
		/// Every file in all subfolders goes through DeleteFile first, so one read-only file stops
		/// the method with false after earlier files are already gone. Errors while listing files
		/// are not caught.
		/// </summary>
		protected virtual bool DeleteFolder(string folderName)
		{
			DirectoryInfo di = new DirectoryInfo(folderName);
            if (di.Exists)
            {
                string[] files = Directory.GetFiles(di.FullName, "*.*", SearchOption.AllDirectories);
                foreach (string file in files)
                {
                    if (!DeleteFile(file))
                        return false;
                }
                try
                {
                    Directory.Delete(di.FullName, true);
                }
                catch (PathTooLongException)
                {
                    return false;
                }
                catch (IOException)
                {
                    return false;
                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }
            }
			return true;
		}
		
		private string GenerateFolderName(string folderName, int index)
		{
			return String.Format("{0}{1}",
				folderName,
				index);
		}

		/// <summary>
		/// Clears only the read-only bit, keeps the other attributes, and does nothing when the
		/// file is missing.
		/// </summary>
		protected virtual void clear_readonly_flag(string file)
		{
			FileInfo fi = new FileInfo(file);
			if (fi.Exists)
			{
				FileAttributes fAttr = fi.Attributes;
				fAttr &= ~FileAttributes.ReadOnly;
				fi.Attributes = fAttr;
			}
		}

		/// <summary>
		/// Takes the text after the last '/' as the folder name under LocalFolder and makes it
		/// unique, e.g. "$/Proj/Db" gives LocalFolder\Db, or Db1 if that exists.
		/// </summary>
		protected virtual string GetLocalRootFolder(string sourceRootFolder)
		{
			string rootFolder = sourceRootFolder.Substring(sourceRootFolder.LastIndexOf('/') + 1);
			string localRootFolder = Path.Combine(LocalFolder, rootFolder);
			localRootFolder = GetVacantFolder(localRootFolder);

			return localRootFolder;
		}

		/// <summary>
		/// Round-trips str through the system ANSI code page (Encoding.Default), so characters it
		/// cannot hold are replaced or approximated. The result is rebuilt from big-endian UTF-16
		/// byte pairs, high byte first: bytes 0x00, 0x41 give 'A'.
		/// </summary>
		public virtual string ConvertToDefaultCoding(string str)
		{
			byte[] byteStr1 = Encoding.BigEndianUnicode.GetBytes(str);
			byte[] byteStr2 = Encoding.Convert(Encoding.BigEndianUnicode, Encoding.Default, byteStr1);
			byteStr1 = Encoding.Convert(Encoding.Default, Encoding.BigEndianUnicode, byteStr2);
			str = String.Empty;
			// byteStr1 is UTF-16 output and so has even length, which keeps j + 1 in range.
			for (int j = 0; j < byteStr1.Length; j+=2)
			{
				int iAsc1 = byteStr1[j];
				int iAsc2 = byteStr1[j + 1];
				iAsc1 <<= 8;
				int allAsc = iAsc1 + iAsc2;
				str = str + ((char)allAsc).ToString();
			}
            return str;
		}
        
        /// <summary>
        /// False by default; LoadSettings and ShowSettingsForm below do nothing unless overridden.
        /// </summary>
        public virtual bool IsSettingsSupported
        {
            get
            {
                return false;
            }
        }

        public virtual void LoadSettings(string registryKey)
        {
            return;
        }

        public virtual void ShowSettingsForm(string registryKey)
        {
            return;
        }

		/// <summary>
		/// Verifies the settings form, to say that everything is ok
		/// </summary>
		/// <param name="Error">Error to write out</param>
		/// <returns>true = OK, false = not</returns>
		public virtual bool VerifySettings(out string Error)
		{
			Error = String.Empty;
			return true;
		}

		/// <summary>
		/// Base returns null rather than an SCResult, so callers must allow for null.
		/// </summary>
		public virtual SCResult CreatePossible(string sourcePath)
		{
			return null;
		}

		public virtual bool CanOperateOneFile
		{
			get
			{
				return true;
			}
		}
        public abstract ExtractionType[] ExtractionTypesForFile
        {
            get;
        }

        public abstract ExtractionType[] ExtractionTypesForFolder
        {
            get;
        }

        /// <summary>
        /// Returns the path unchanged unless overridden.
        /// </summary>
        public virtual string CorrectPath(string path)
        {
            return path;
        }

        public abstract string VersionUnitName
        {
			get;
        }
	}
}
