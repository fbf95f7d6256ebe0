using System;
using System.IO;

namespace Workers
{
    public class LongPathWorker
    {
        /// <summary>
        /// Only paths longer than I_MAX_LENGTH are shortened; when shortening gives null, the path
        /// comes back unchanged.
        /// </summary>
        public static string GetCorrectPath(string fullPath)
        {
            if (fullPath.Length > I_MAX_LENGTH)
            {
                string s = ValidatePathLength(fullPath);
                if (!string.IsNullOrEmpty(s))
                    return s;
            }
            return fullPath;
        }
        
        /// <summary>
        /// Shared static state: ValidatePathLength records LastPath and EndPosition,
        /// GetNextPathVersion reads them and advances Index, which nothing here resets.
        /// </summary>
        private static int Index = 1;
        private static int EndPosition = 0;
        private static string LastPath = string.Empty;
        /// <summary>
        /// Returns LastPath with the characters ending at EndPosition replaced by Index, keeping
        /// the length. E.g. "a.bbb.ccc.x.y" with EndPosition 8 gives "a.bbb.cc1.x.y", then
        /// "a.bbb.cc2.x.y", and later "a.bbb.c10.x.y". Empty when nothing was recorded.
        /// </summary>
        public static string GetNextPathVersion
        {
            get
            {
                string res = LastPath;
                if (string.IsNullOrEmpty(res) || EndPosition == 0)
                    return string.Empty;
                string firstPart = res.Substring(0, EndPosition - (Index.ToString().Length - 1));
                firstPart = firstPart + Index.ToString();
                firstPart = firstPart + res.Substring(EndPosition + 1, res.Length - EndPosition - 1);
                Index++;
                return firstPart;
            }
        }

        /// <summary>
        /// Public and writable; every method here compares against it.
        /// </summary>
        public static int I_MAX_LENGTH = 259;

        /// <summary>
        /// Over the limit, cuts after the last backslash and keeps it ("C:\d\f.x" gives "C:\d\"),
        /// or gives empty if there is none.
        /// </summary>
        public static string GetDirectoryName(string fileName)
        {
            if (fileName.Length > I_MAX_LENGTH)
            {
                string result = string.Empty;
                for (int i = fileName.Length - 1; i >= 0; i--)
                {
                    if (fileName[i] == '\\')
                    {
                        result = fileName.Substring(0, i + 1);
                        break;
                    }
                }
                return result;
            }
            return Path.GetDirectoryName(fileName);
        }

        /// <summary>
        /// Shortens only file names split by '.' into four or five parts; the last two parts are
        /// kept. Half the excess, or more where the first two parts must keep a character, comes
        /// off the third part (five parts only) where it is long enough, the rest off the first
        /// two. E.g. excess 10 on "a.bbbbbbbb.cccccccc.x.y" gives "a.bbb.ccc.x.y". Fewer than four
        /// parts, or too little to cut, gives null.
        /// </summary>
        public static string ValidatePathLength(string path)
        {
            string result = path;
            int over = 0;
            if (path.Length > I_MAX_LENGTH)
            {
                over = path.Length - I_MAX_LENGTH;
                string fullName = Path.GetFileName(path);
                string[] splited = fullName.Split('.');
                if (splited.Length < 4)
                    return null;
                string part1 = splited[0] + "." + splited[1];
                string part2 = splited[2];
                if (splited.Length == 4)
                    part2 = string.Empty;
                if ((part1+part2).Length <= over)
                    return null;
                int div2 = Math.Max(over / 2, over - part1.Length + 1);

                if (part2.Length >= div2)
                {
                    part2 = part2.Substring(0, part2.Length - div2);
                    over -= div2;
                }
                else
                {
                    over -= part2.Length;
                    part2 = string.Empty;
                }

                part1 = part1.Substring(0, part1.Length - over);
                int length = splited.Length;
                string folderName = string.Empty;
                for (int i = path.Length - 1; i >= 0; i--)
                {
                    if (path[i] == '\\' || path[i] == '/')
                    {
                        folderName = path.Substring(0, i + 1);
                        break;
                    }
                }
                switch (length)
                {
                    
                    case 4:
                        result = folderName + part1;
                        // EndPosition marks the last character of the shortened prefix, where
                        // GetNextPathVersion writes its number.
                        EndPosition = result.Length - 1;
                        result = result + "." + splited[length - 2] + "." + splited[length - 1];
                        break;
                    case 5:
                        result = folderName + part1 + "." + part2;
                        EndPosition = result.Length - 1;
                        result = result + "." + splited[length - 2] + "." + splited[length - 1];
                        break;
                }
            }
            LastPath = result;
            return result;
        }
    }
    
}
