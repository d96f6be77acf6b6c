using Microsoft.Win32;
using OS;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace CommonUtils
{
    /// <summary>
    /// Some useful functions in file operating
    /// </summary>
    public class FileUtils
    {

        /// <summary>
        /// 文件路径的最大长度
        /// </summary>
        public const int MAX_PATH = 260;

        /// <summary>
        /// Split the full-path of file to path and file name
        /// </summary>
        /// <param name="path">The full-path of file</param>
        /// <param name="name">The file name exclude extension</param>
        /// <param name="extension">The file extension</param>
        /// <param name="root">The root path</param>
        /// <param name="rootPath">The path exclude root and file</param>
        /// <param name="fullPath">The full path exclude file name</param>
        public static void SplitPath(string path, out string name, out string extension, out string root, out string rootPath, out string fullPath)
        {
            // The result of CleanPath has no leading or trailing backslash. For example,
            // "C:/a//b/c.txt" becomes "C:\a\b\c.txt".
            fullPath = CleanPath(path);
            root = Path.GetPathRoot(fullPath);
            if (root.Length > 0)
            {
                // A root that starts with "\" also skips the separator after it. If nothing is
                // left after the root, the remainder is empty.
                if (root.Length + (root[0] == '\\' ? 1 : 0) < fullPath.Length)
                {
                    fullPath = fullPath.Substring(root.Length + (root[0] == '\\' ? 1 : 0));
                }
                else
                {
                    fullPath = string.Empty;
                }
            }
            // Everything before the last backslash goes to rootPath, and everything after it goes
            // to name. For example, "a\b\c.txt" gives rootPath "a\b" and name "c.txt".
            int index = fullPath.LastIndexOf("\\");
            if (index < 0)
            {
                rootPath = string.Empty;
                name = fullPath;
            }
            else
            {
                rootPath = fullPath.Substring(0, index).Trim();
                name = fullPath.Substring(index + 1, fullPath.Length - index - 1).Trim();
            }
            // Only the text after the last dot counts as the extension, so "x.tar.gz" gives "gz".
            // The name keeps its extension.
            index = name.LastIndexOf(".");
            if (index >= 0)
            {
                extension = name.Substring(index + 1, name.Length - index - 1);
            }
            else
            {
                extension = string.Empty;
            }            
        }

        /// <summary>
        /// Split full-path to items.
        /// </summary>
        /// <param name="path">The path of file system-object</param>
        /// <param name="names">The path items</param>
        public static void SplitPath(string path, out string[] names)
        {
            string newPath = CleanPath(path);
            string[] items = Regex.Split(newPath, @"\\");
            // Empty segments are left out, so a path such as "a\\b" yields no blank items.
            names = (from p in items
                        where !string.IsNullOrEmpty(p)
                        select p).ToArray();
        }

        /// <summary>
        /// Reformat path to stardard
        /// </summary>
        /// <param name="path">The target path</param>
        /// <returns>The reformated path</returns>
        public static string CleanPath(string path)
        {
            string newPath = path.Replace("/", "\\");
            // The order of these steps matters: "/" becomes "\" first, so every later pattern only
            // has to match backslashes.
            newPath = Regex.Replace(newPath, @"(?<!\.)\.\\", "\\");
            newPath = Regex.Replace(newPath, @"\\{2,}", @"\");
            newPath = Regex.Replace(newPath, @"\\$", string.Empty);
            newPath = Regex.Replace(newPath, @"^\\", string.Empty);
            // Each "..\" is removed outright and is not resolved against its parent, so "a\..\b"
            // becomes "a\b".
            newPath = Regex.Replace(newPath, @"\.{2}\\", string.Empty);
            return newPath;
        }

        /// <summary>
        /// Get the full name of specify path.
        /// </summary>
        /// <param name="shortPath">The path which may contain short names.</param>
        /// <returns>The full path name, no short name was contained in.</returns>
        public static string GetLongPathName(string shortPath)
        {
            if (string.IsNullOrEmpty(shortPath))
            {
                return shortPath;
            }
            StringBuilder longPath = new StringBuilder(MAX_PATH);
            int length = Win32.GetLongPathName(shortPath, longPath, longPath.Capacity);
            // The return value is the required size when the buffer is too small, so a second call
            // is made with a buffer of that size.
            if (length > 0 && length < longPath.Capacity)
            {
                return longPath.ToString(0, length);
            }
            else if (length > 0)
            {
                longPath = new StringBuilder(length);
                length = Win32.GetLongPathName(shortPath, longPath, longPath.Capacity);
                return longPath.ToString(0, length);
            }
            else
            {
                // A result of zero means the call failed, and the input is returned unchanged.
                return shortPath;
            }
        }

        /// <summary>
        /// Quickly Enumerate Named Associated File within Directory
        /// </summary>
        /// <param name="dir">Folder Location</param>
        /// <param name="pattern">The file name pattern, "*.mvp" unless given</param>
        /// <returns>File List</returns>
        public static List<String> EnumerateDirectoryFiles(String dir, String pattern = "*.mvp")
        {
            List<String> files = new List<string>();
            Stack<String> pending = new Stack<string>();
            // An explicit stack walks the tree without recursion. Folders that throw, such as ones
            // denied to the caller, are skipped.
            pending.Push(dir);
            while (pending.Count > 0)
            {
                String path = pending.Pop();
                try
                {
                    // Only files matching the pattern are collected, from the starting folder and
                    // every folder below it.
                    files.AddRange(Directory.GetFiles(path, pattern));
                    foreach (String subdir in Directory.GetDirectories(path))
                    {
                        pending.Push(subdir);
                    }
                }
                catch { }
            }
            return files;
        }
    }
}
