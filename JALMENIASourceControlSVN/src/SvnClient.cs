/*
 * Runs the Subversion command-line client as a child process for each source-control operation and
 * turns its output into results. Each operation builds an argument string, mostly by asking the
 * provider's GetCmdLine for a command template with its parameters, and percent-encodes repository
 * paths that hold special characters before handing the string to Execute. Execute adds --xml,
 * credentials, proxy options and global options, starts UtilExe, and reports any standard-error
 * text through sError. Queries then read the returned XmlDocument with XPath into SCItemVersion
 * lists. Repository discovery instead fetches a server page over HTTP. The static UtilExe must be
 * set before any svn command runs.
 */
namespace JALMENIA.SourceControl.SVN
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Threading.Tasks;
    using System.Xml;

    internal class SvnClient
    {
        /// <summary>
        /// Path of the svn executable, shared by every instance. While it is empty, starting the
        /// process fails and the exception message comes back in sError.
        /// </summary>
        public static string UtilExe = string.Empty;

        /// <summary>
        /// Supplies the command templates, credentials, server name and proxy settings that are
        /// read on every call. It is set once, in the constructor.
        /// </summary>
        private SvnProvider Provider;

        public SvnClient(SvnProvider provider)
        {
            this.Provider = provider;
        }

        /// <summary>
        /// Runs "svn add" on a local path, which is not percent-encoded; the default template adds
        /// --parents. Like every mutating call here, it uses plain-text mode and counts success
        /// only as an empty standard error, so a warning on stderr also reports failure.
        /// </summary>
        public bool AddFile(string sFileName, out string sError)
        {
            string cmdId = "Subversion\\Commands";
            string defaultCmdLine = " add \"%1\" --parents ";
            string[] cmdParam = new string[] { sFileName };
            string args = this.Provider.GetCmdLine(cmdId, "add", defaultCmdLine, cmdParam);
            this.Execute(args, false, out sError);
            return string.IsNullOrEmpty(sError);
        }

        /// <summary>
        /// Commits a working-copy folder, with the comment filling the second template slot. The
        /// folder is a local path, so it is not encoded.
        /// </summary>
        public bool CheckIn(string localFolder, string sComment, out string sError)
        {
            string cmdId = "Subversion\\Commands";
            string defaultCmdLine = " commit \"%1\" -m \"%2\" ";
            string[] cmdParam = new string[] { localFolder, sComment };
            string args = this.Provider.GetCmdLine(cmdId, "commit", defaultCmdLine, cmdParam);
            this.Execute(args, false, out sError);
            return string.IsNullOrEmpty(sError);
        }

        public bool CheckOut(string sourceFolder, string localFolder, bool bIncludeSubFolders, out string sError)
        {
            // A repository path is percent-encoded only when it holds one of the
            // NeedEscapePathChars. The local target is used as given.
            sourceFolder = this.NeedEscapePath(sourceFolder) ? this.EscapePath(sourceFolder) : sourceFolder;
            string cmdId = "Subversion\\Commands";
            string defaultCmdLine = " checkout \"%1\" \"%2\" ";
            string[] cmdParam = new string[] { sourceFolder, localFolder };
            string args = this.Provider.GetCmdLine(cmdId, "checkout", defaultCmdLine, cmdParam);
            if (!bIncludeSubFolders)
            {
                // -N makes the checkout non-recursive. It is appended after the template, so it
                // applies whatever GetCmdLine returns.
                args = args + " -N ";
            }
            this.Execute(args, false, out sError);
            return string.IsNullOrEmpty(sError);
        }

        public bool copy(string sourcePath, string destPath, string Comment, out string sError)
        {
            // Either end of the copy may be a repository path, so source and destination are
            // encoded independently.
            sourcePath = this.NeedEscapePath(sourcePath) ? this.EscapePath(sourcePath) : sourcePath;
            destPath = this.NeedEscapePath(destPath) ? this.EscapePath(destPath) : destPath;
            string cmdId = "Subversion\\Commands";
            string defaultCmdLine = " copy \"%1\" \"%2\" -m \"%3\" ";
            string[] cmdParam = new string[] { sourcePath, destPath, Comment };
            string args = this.Provider.GetCmdLine(cmdId, "copy", defaultCmdLine, cmdParam);
            this.Execute(args, false, out sError);
            return string.IsNullOrEmpty(sError);
        }

        /// <summary>
        /// Schedules a path for deletion through the "delete" template. The path is not encoded,
        /// unlike in DeleteFileSC.
        /// </summary>
        public bool DeleteFile(string localFile, out string sError)
        {
            string cmdId = "Subversion\\Commands";
            string defaultCmdLine = " delete \"%1\" ";
            string[] cmdParam = new string[] { localFile };
            string args = this.Provider.GetCmdLine(cmdId, "delete", defaultCmdLine, cmdParam);
            this.Execute(args, false, out sError);
            return string.IsNullOrEmpty(sError);
        }

        /// <summary>
        /// Skips GetCmdLine and builds the arguments directly. The encoded path goes through
        /// QuoteArgument, and an empty log message is passed with -m.
        /// </summary>
        public bool DeleteFileSC(string sFileName, out string sError)
        {
            sFileName = this.NeedEscapePath(sFileName) ? this.EscapePath(sFileName) : sFileName;
            string args = string.Format(" delete {0} -m \"\" ", QuoteArgument(sFileName));
            this.Execute(args, false, out sError);
            return string.IsNullOrEmpty(sError);
        }

        public bool DownloadFile(string sourceFile, VersionFilter filterType, object filterData, string localFolder, out string sError)
        {
            throw new NotImplementedException("SVN");
        }

        /// <summary>
        /// Checks out a folder at the chosen revision or date. The local folder is created first,
        /// and if that fails the message is returned without running svn. The version filter and
        /// then -N are appended after the template, in that order.
        /// </summary>
        public bool DownloadFolder(string sourceFolder, VersionFilter filterType, object filterObject, string localFolder, bool includeSubFolder, out string sError)
        {
            sourceFolder = this.NeedEscapePath(sourceFolder) ? this.EscapePath(sourceFolder) : sourceFolder;
            string cmdId = "Subversion\\Commands";
            string defaultCmdLine = " checkout \"%1\" \"%2\" ";
            string[] cmdParam = new string[] { sourceFolder, localFolder };
            string args = this.Provider.GetCmdLine(cmdId, "checkout", defaultCmdLine, cmdParam);
            try
            {
                if (!Directory.Exists(localFolder))
                {
                    Directory.CreateDirectory(localFolder);
                }
            }
            catch (Exception exception)
            {
                sError = exception.Message;
                return false;
            }
            args = args + this.GetParamVersionFilter(filterType, filterObject);
            if (!includeSubFolder)
            {
                args = args + " -N";
            }
            this.Execute(args, false, out sError);
            return string.IsNullOrEmpty(sError);
        }

        /// <summary>
        /// Shortcut for XML output with authentication.
        /// </summary>
        private XmlDocument Execute(string sParams, out string sError)
        {
            return this.Execute(sParams, true, true, out sError);
        }

        /// <summary>
        /// Shortcut that keeps authentication but lets the caller choose XML or plain text.
        /// </summary>
        private XmlDocument Execute(string sParams, bool isXmlSupported, out string sError)
        {
            return this.Execute(sParams, isXmlSupported, true, out sError);
        }

        /// <summary>
        /// Arguments are appended in this order: --xml, then, when needAuth is set, credentials
        /// (only if a user name is set), proxy options (only for http or https servers with the
        /// proxy enabled) and the provider's global options. Any standard-error text makes the
        /// method return null with that text in sError. Otherwise the output becomes an
        /// XmlDocument.
        /// </summary>
        private XmlDocument Execute(string sParams, bool isXmlSupported, bool needAuth, out string sError)
        {
            sError = string.Empty;
            Process process = new Process();
            if (isXmlSupported)
            {
                // Only callers that parse the output as XML pass true. Mutating commands pass
                // false.
                sParams = sParams + " --xml ";
            }
            if (needAuth)
            {
                if (!string.IsNullOrEmpty(this.Provider.Username))
                {
                    // Both values go through QuoteArgument, so spaces, quotes and trailing
                    // backslashes survive Windows argument parsing.
                    sParams = sParams + string.Format(" --username {0} --password {1}", QuoteArgument(this.Provider.Username), QuoteArgument(this.Provider.Password));
                }
                // The case-insensitive "http" prefix covers both http and https server names.
                if (this.Provider.LongServerName.StartsWith("http", StringComparison.InvariantCultureIgnoreCase) && this.Provider.cfgProxy.EnableProxy)
                {
                    sParams = sParams + this.Provider.cfgProxy.ToCmdLine();
                }
                // Fetched with an empty default and no parameters, and appended last on every
                // authenticated call.
                sParams = sParams + this.Provider.GetCmdLine("Subversion\\Commands", "globaloptions", string.Empty, new string[0]);
            }
            ProcessStartInfo info = new ProcessStartInfo(UtilExe, sParams);
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            // Output is decoded as UTF-8, so non-ASCII names and messages in the XML read
            // correctly.
            info.StandardOutputEncoding = Encoding.UTF8;
            process.StartInfo = info;
            try
            {
                process.Start();
                // Standard error is read alongside, and standard output to the end before
                // WaitForExit. Otherwise a full pipe could block the child process and the wait
                // would never return.
                Task<string> errorReader = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                sError = errorReader.Result;
                process.Close();
                // Standard-error text counts as failure even if svn exits normally; the exit code
                // is never checked.
                if (!string.IsNullOrEmpty(sError))
                {
                    return null;
                }
                XmlDocument document = new XmlDocument();
                if (isXmlSupported)
                {
                    // Malformed XML throws here and lands in the general catch, so sError carries
                    // the parser message and null is returned.
                    document.LoadXml(output);
                }
                else
                {
                    // Plain-text results are wrapped as a root "text" element whose "out"
                    // attribute holds the raw output, so every mode returns an XmlDocument.
                    XmlElement element = document.CreateElement("text");
                    element.SetAttribute("out", output);
                    document.AppendChild(element);
                }
                return document;
            }
            catch (Win32Exception)
            {
                // Process.Start throws Win32Exception when the executable cannot be found or
                // started, which is why this fixed hint about the svn path is given.
                sError = "The executable file svn.exe was not found. Please specify the correct path in the Tools -> Options -> Source Control Providers.";
            }
            catch (Exception exception)
            {
                sError = exception.Message;
            }
            return null;
        }

        /// <summary>
        /// Quotes one argument by the Windows command-line rules, where backslashes are literal
        /// unless they come before a double quote. A run of n backslashes before a quote therefore
        /// becomes 2n+1, and a run at the end becomes 2n before the closing quote. Example: a\"b
        /// gives "a\\\"b", and C:\dir\ gives "C:\dir\\". Null is treated as empty and yields "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (value == null)
            {
                value = string.Empty;
            }
            StringBuilder builder = new StringBuilder("\"");
            // Counts backslashes not yet written, because how many to emit depends on the
            // character that follows them.
            int backslashes = 0;
            foreach (char ch in value)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (ch == '"')
                {
                    builder.Append('\\', (backslashes * 2) + 1);
                }
                else
                {
                    builder.Append('\\', backslashes);
                }
                builder.Append(ch);
                backslashes = 0;
            }
            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }

        /// <summary>
        /// Percent-encodes a path. Each % becomes %25 first, so the % signs added next are not
        /// encoded again. Then each NeedEscapePathChars character becomes % plus its uppercase hex
        /// code. Example: a@b%c gives a@b%25c, then a%40b%25c. Callers reach this only when
        /// NeedEscapePath is true, so a path whose only special character is % is passed unencoded.
        /// </summary>
        private string EscapePath(string file)
        {
            if (file.Contains("%"))
            {
                file = file.Replace("%", "%25");
            }
            foreach (char ch in this.NeedEscapePathChars)
            {
                if (file.IndexOf(ch) != -1)
                {
                    string oldValue = ch.ToString();
                    // {0:X} adds no padding, but every listed character is above 0x0F, so each
                    // gives two digits; for example, '#' becomes %23.
                    string newValue = string.Format("%{0:X}", (int) ch);
                    file = file.Replace(oldValue, newValue);
                }
            }
            return file;
        }

        /// <summary>
        /// Lists a repository path at the chosen revision or date, recursively with -R. Each
        /// /lists/list/entry becomes an SCItemVersion holding its kind, last commit revision and
        /// author. The date is always DateTime.Now, not the commit date.
        /// </summary>
        public List<SCItemVersion> GetFilesList(string sPath, VersionFilter filterType, object filterObject, bool bIncludeSubFolder, out string sError)
        {
            string path = this.NeedEscapePath(sPath) ? this.EscapePath(sPath) : sPath;
            string cmdId = "Subversion\\Commands";
            string defaultCmdLine = " list \"%1\" %2 %3 ";
            string[] cmdParam = new string[] { path, this.GetParamVersionFilter(filterType, filterObject), bIncludeSubFolder ? "-R" : string.Empty };
            string args = this.Provider.GetCmdLine(cmdId, "list", defaultCmdLine, cmdParam);
            XmlDocument document = this.Execute(args, true, out sError);
            if (!string.IsNullOrEmpty(sError))
            {
                return null;
            }
            List<SCItemVersion> list = new List<SCItemVersion>();
            XmlNodeList nodeList = document.SelectNodes("/lists/list/entry");
            try
            {
                foreach (XmlNode node in nodeList)
                {
                    string kind = node.Attributes["kind"].InnerText;
                    string fileName = node.SelectSingleNode("name").InnerText;
                    // svn list reports names relative to the target. When the target is the file
                    // itself, its name equals the last segment of the path, so sPath is used as
                    // is; otherwise the name is joined onto sPath. Example: sPath ".../trunk" and
                    // name "a.txt" give ".../trunk/a.txt". The unencoded sPath is used, and
                    // GetShortPath later strips the server prefix.
                    if (!sPath.EndsWith("/" + fileName))
                    {
                        fileName = sPath + "/" + fileName;
                    }
                    else
                    {
                        fileName = sPath;
                    }
                    // Any kind other than "dir", compared case-insensitively, is treated as a
                    // file.
                    SCItemType type = (string.Compare(kind, "dir", true) == 0) ? SCItemType.Folder : SCItemType.File;
                    XmlNode commitNode = node.SelectSingleNode("commit");
                    int version = int.Parse(commitNode.Attributes["revision"].InnerText);
                    XmlNode authorNode = commitNode.SelectSingleNode("author");
                    string author = (authorNode != null) ? authorNode.InnerText : string.Empty;
                    fileName = this.GetShortPath(fileName);
                    SCItemVersion item = new SCItemVersion(fileName, type, version, author, DateTime.Now, string.Empty);
                    list.Add(item);
                }
            }
            catch (Exception exception)
            {
                // Any failure while reading entries, such as a missing commit node or a
                // non-numeric revision, is rethrown as a plain Exception whose message is the full
                // text of the original, stack trace included.
                throw new Exception(exception.ToString());
            }
            return list;
        }

        /// <summary>
        /// Builds one history item per log entry of "svn log -v", holding revision, author, date,
        /// message and a comma-separated list of actions taken from the entry's changed paths.
        /// Every item carries the same shortened sPath.
        /// </summary>
        public List<SCItemVersion> GetHistory(string sPath, out string sError)
        {
            XmlDocument document = this.log(sPath, out sError);
            if (!string.IsNullOrEmpty(sError))
            {
                return null;
            }
            List<SCItemVersion> list = new List<SCItemVersion>();
            XmlNodeList entries = document.SelectNodes("/log/logentry");
            foreach (XmlNode node in entries)
            {
                try
                {
                    int version = int.Parse(node.Attributes["revision"].InnerText);
                    XmlNode authorNode = node.SelectSingleNode("author");
                    string author = (authorNode != null) ? authorNode.InnerText : string.Empty;
                    DateTime date = DateTime.Now;
                    // A missing, unparseable or odd date falls back to the current time, and a
                    // missing msg element (paths hidden by access rules) to an empty message.
                    XmlNode dateNode = node.SelectSingleNode("date");
                    if ((dateNode == null) || !DateTime.TryParse(dateNode.InnerText, out date))
                    {
                        date = DateTime.Now;
                    }
                    XmlNode msgNode = node.SelectSingleNode("msg");
                    string message = (msgNode != null) ? msgNode.InnerText : string.Empty;
                    XmlNodeList nodeList = node.SelectNodes("paths/path");
                    // Example: paths with actions M, A and M give the sorted list Added, Modified,
                    // which becomes the text "Added, Modified".
                    List<string> actions = this.ParseXmlActions(nodeList);
                    string action = string.Empty;
                    foreach (string name in actions)
                    {
                        action = action + name + ", ";
                    }
                    // Drops the final ", "; an entry with no recognised action keeps an empty text.
                    if (action.Length > 0)
                    {
                        action = action.Remove(action.Length - 2);
                    }
                    sPath = this.GetShortPath(sPath);
                    SCItemVersion item = new SCItemVersion(sPath, SCItemType.History, version, author, date, action, message);
                    list.Add(item);
                }
                catch (Exception exception)
                {
                    throw new Exception(exception.ToString());
                }
            }
            return list;
        }

        /// <summary>
        /// Finds repository names under a root URL and returns an empty string on success, with the
        /// names in listRepositories. On an exception it returns the message and sets the list to
        /// null. When the page is not a recognised listing, it returns a fixed message and leaves
        /// the list empty.
        /// </summary>
        public string GetRepositories(string sRepositoriesRoot, out List<string> listRepositories)
        {
            try
            {
                string pageText = this.GetURLPageText(sRepositoriesRoot);
                listRepositories = new List<string>();
                // A page starting with an XML declaration is read as the svn XML index, taking the
                // name attribute of each /svn/index/dir node.
                if (pageText.StartsWith("<?xml"))
                {
                    XmlDocument document = new XmlDocument();
                    document.LoadXml(pageText);
                    foreach (XmlNode node in document.SelectNodes("/svn/index/dir"))
                    {
                        listRepositories.Add(node.Attributes["name"].InnerText);
                    }
                }
                else
                {
                    // Otherwise the page must be an HTML index with a matching title and a <ul>
                    // block. Anything else gets this message and an empty list.
                    string notListed = "Unable to retrieve the list of repositories from the server. Please specify the full path to Subversion repository.";
                    if (!this.ValidRepositoriesHTML(pageText))
                    {
                        return notListed;
                    }
                    int start = pageText.IndexOf("<ul>");
                    int end = pageText.IndexOf("</ul>");
                    if ((start < 0) || (end < 0))
                    {
                        return notListed;
                    }
                    // Keeps the trimmed text between the first <ul> and </ul>; the +4 skips the
                    // "<ul>" tag itself.
                    pageText = pageText.Substring(start + 4, (end - start) - 4).Trim();
                    // Splitting on the two-character sequence of a quote and ">" and on "/<"
                    // leaves link text at odd indices. For example, the item <li><a
                    // href="r1/">r1/</a></li> splits into <li><a href="r1/, then r1, then /a></li>
                    // merged with the start of the next item. Index 1 is therefore r1, and each
                    // later name is two pieces further on.
                    string[] strArray = pageText.Split(new string[] { "\">", "/<" }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 1; i < strArray.Length; i += 2)
                    {
                        listRepositories.Add(strArray[i]);
                    }
                }
            }
            catch (WebException webException)
            {
                // Network errors are reported by message in the same way as other failures.
                listRepositories = null;
                return webException.Message;
            }
            catch (Exception exception)
            {
                listRepositories = null;
                return exception.Message;
            }
            return string.Empty;
        }

        /// <summary>
        /// Fetches a page with the provider's credentials sent up front and a timeout, and returns
        /// it decoded as UTF-8 whatever charset the server declares.
        /// </summary>
        public string GetURLPageText(string url)
        {
            if (url.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
            {
                // For https URLs this replaces the process-wide
                // ServicePointManager.CertificatePolicy, so the new policy stays in force for
                // every later request in the process.
                ServicePointManager.CertificatePolicy = new AcceptAllCertificatePolicy();
            }
            UTF8Encoding enc = new UTF8Encoding();
            HttpWebRequest request = (HttpWebRequest) WebRequest.Create(url);
            request.Credentials = new NetworkCredential(this.Provider.Username, this.Provider.Password);
            request.PreAuthenticate = true;
            // A 30 second timeout, in milliseconds.
            request.Timeout = 30000;
            using (HttpWebResponse response = (HttpWebResponse) request.GetResponse())
            {
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), enc))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Runs "svn --version" without --xml and without credentials, proxy or global options. The
        /// version text ends up in the "out" attribute of the root "text" element.
        /// </summary>
        public XmlDocument GetVersionClient(out string sError)
        {
            return this.Execute(" --version", false, false, out sError);
        }

        /// <summary>
        /// Turns a version filter into svn -r arguments. Latest gives nothing; VersionID gives "
        /// -r" plus the value, so 42 gives " -r42"; Date gives a braced date. Any other filter
        /// throws NotImplementedException.
        /// </summary>
        private string GetParamVersionFilter(VersionFilter filterType, object filterObject)
        {
            if (filterType != VersionFilter.Date)
            {
                if (filterType == VersionFilter.Latest)
                {
                    return string.Empty;
                }
                if (filterType != VersionFilter.VersionID)
                {
                    throw new NotImplementedException(string.Format("LoadVersion: Filter = {0} - {1}.", ((int) filterType).ToString(), filterType.ToString()));
                }
                return string.Format(" -r{0}", filterObject.ToString());
            }
            // filterObject must be a DateTime here, or the cast throws.
            DateTime date = (DateTime) filterObject;
            // The quoted literals keep the dash, space and colon fixed whatever the current
            // culture. Precision is to the minute, and the value is formatted as stored, without
            // time-zone conversion.
            string dateText = date.ToString("yyyy'-'MM'-'dd' 'HH':'mm");
            // The date goes inside braces, which svn reads as a date revision. The inner quotes
            // keep the space inside a single argument.
            return (" -r {\"" + dateText + "\"}");
        }

        private string GetShortPath(string FullPath)
        {
            if (FullPath.StartsWith(this.Provider.LongServerName))
            {
                return FullPath.Substring(this.Provider.LongServerName.Length + 1);
            }
            return FullPath;
        }

        /// <summary>
        /// Runs "svn info" with XML output and authentication, returning null and setting sError on
        /// failure.
        /// </summary>
        public XmlDocument info(string sourcePath, out string sError)
        {
            sourcePath = this.NeedEscapePath(sourcePath) ? this.EscapePath(sourcePath) : sourcePath;
            string cmdId = "Subversion\\Commands";
            string defaultCmdLine = " info \"%1\" ";
            string[] cmdParam = new string[] { sourcePath };
            string args = this.Provider.GetCmdLine(cmdId, "info", defaultCmdLine, cmdParam);
            return this.Execute(args, out sError);
        }

        /// <summary>
        /// Any status error counts as not locked. Otherwise the file is locked when a lock element
        /// appears under wc-status of the first matching entry.
        /// </summary>
        public bool IsLocked(string sourceFile)
        {
            string error;
            XmlDocument document = this.status(sourceFile, out error);
            if (!string.IsNullOrEmpty(error))
            {
                return false;
            }
            XmlNode node = document.SelectSingleNode("/status/target/entry/wc-status/lock");
            return (node != null);
        }

        /// <summary>
        /// Locks one file; as elsewhere, success means an empty standard error.
        /// </summary>
        public bool Lock(string sourceFile, out string sError)
        {
            sourceFile = this.NeedEscapePath(sourceFile) ? this.EscapePath(sourceFile) : sourceFile;
            string cmdId = "Subversion\\Commands";
            string defaultCmdLine = " lock \"%1\" ";
            string[] cmdParam = new string[] { sourceFile };
            string args = this.Provider.GetCmdLine(cmdId, "lock", defaultCmdLine, cmdParam);
            this.Execute(args, false, out sError);
            return string.IsNullOrEmpty(sError);
        }

        /// <summary>
        /// -v adds the changed paths that GetHistory turns into action names.
        /// </summary>
        public XmlDocument log(string sourcePath, out string sError)
        {
            sourcePath = this.NeedEscapePath(sourcePath) ? this.EscapePath(sourcePath) : sourcePath;
            string cmdId = "Subversion\\Commands";
            string defaultCmdLine = " log \"%1\" -v ";
            string[] cmdParam = new string[] { sourcePath };
            string args = this.Provider.GetCmdLine(cmdId, "log", defaultCmdLine, cmdParam);

            return this.Execute(args, out sError);
        }

        public XmlDocument status(string sourcePath, out string sError)
        {
            // Only paths starting with http, svn or file, in any case, are encoded; other paths
            // are passed as given.
            if (sourcePath.StartsWith("http", StringComparison.InvariantCultureIgnoreCase) || sourcePath.StartsWith("svn", StringComparison.InvariantCultureIgnoreCase) || sourcePath.StartsWith("file", StringComparison.InvariantCultureIgnoreCase))
            {
                sourcePath = this.NeedEscapePath(sourcePath) ? this.EscapePath(sourcePath) : sourcePath;
            }
            string cmdId = "Subversion\\Commands";
            string defaultCmdLine = " status \"%1\" ";
            string[] cmdParam = new string[] { sourcePath };
            string args = this.Provider.GetCmdLine(cmdId, "status", defaultCmdLine, cmdParam);
            return this.Execute(args, out sError);
        }

        /// <summary>
        /// Releases a lock, with the path encoded the same way as in Lock.
        /// </summary>
        public bool UnLock(string sourceFile, out string sError)
        {
            sourceFile = this.NeedEscapePath(sourceFile) ? this.EscapePath(sourceFile) : sourceFile;
            string cmdId = "Subversion\\Commands";
            string defaultCmdLine = " unlock \"%1\" ";
            string[] cmdParam = new string[] { sourceFile };
            string args = this.Provider.GetCmdLine(cmdId, "unlock", defaultCmdLine, cmdParam);
            this.Execute(args, false, out sError);
            return string.IsNullOrEmpty(sError);
        }

        /// <summary>
        /// Reverts local changes with "svn revert". The argument is a local path, so it is not
        /// encoded.
        /// </summary>
        public bool UndoCheckOut(string localPath, out string sError)
        {
            string cmdId = "Subversion\\Commands";
            string defaultCmdLine = " revert \"%1\" ";
            string[] cmdParam = new string[] { localPath };
            string args = this.Provider.GetCmdLine(cmdId, "revert", defaultCmdLine, cmdParam);
            this.Execute(args, false, out sError);
            return string.IsNullOrEmpty(sError);
        }

        /// <summary>
        /// Returns a fresh array on each read, and both NeedEscapePath and EscapePath use this same
        /// set.
        /// </summary>
        private char[] NeedEscapePathChars
        {
            get
            {
                return new char[] { '@', '#', ';', '^', '{', '}', '[', ']' };
            }
        }

        /// <summary>
        /// '%' on its own does not trigger encoding.
        /// </summary>
        private bool NeedEscapePath(string file)
        {
            return (file.IndexOfAny(this.NeedEscapePathChars) != -1);
        }

        /// <summary>
        /// Maps the svn action letters A, D, M and R to words, adding each word at most once and
        /// ignoring other letters. The result is sorted alphabetically, so its order does not
        /// follow the order of the paths.
        /// </summary>
        private List<string> ParseXmlActions(XmlNodeList nodeList)
        {
            string added = "Added";
            string deleted = "Deleted";
            string modified = "Modified";
            string replaced = "Replaced";
            List<string> list = new List<string>();
            foreach (XmlNode node in nodeList)
            {
                string action = node.Attributes["action"].InnerText;
                if (action != null)
                {
                    switch (action)
                    {
                        case "A":
                            if (!list.Contains(added))
                            {
                                list.Add(added);
                            }
                            break;

                        case "D":
                            if (!list.Contains(deleted))
                            {
                                list.Add(deleted);
                            }
                            break;

                        case "M":
                            if (!list.Contains(modified))
                            {
                                list.Add(modified);
                            }
                            break;

                        case "R":
                            if (!list.Contains(replaced))
                            {
                                list.Add(replaced);
                            }
                            break;
                    }
                }
            }
            list.Sort();
            return list;
        }

        /// <summary>
        /// Accepts a page only when the text between the first &lt;title&gt; and &lt;/title&gt;
        /// contains both "Collection" and "Repositories", ignoring case. The +7 skips the
        /// "&lt;title&gt;" tag itself.
        /// </summary>
        private bool ValidRepositoriesHTML(string sText)
        {
            int start = sText.IndexOf("<title>", StringComparison.OrdinalIgnoreCase);
            int end = sText.IndexOf("</title>", StringComparison.OrdinalIgnoreCase);
            if ((start < 0) || (end < 0))
            {
                return false;
            }
            string title = sText.Substring(start + 7, (end - start) - 7);
            return ((title.IndexOf("Collection", StringComparison.OrdinalIgnoreCase) > -1) && (title.IndexOf("Repositories", StringComparison.OrdinalIgnoreCase) > -1));
        }
    }
}
