using System.Linq;

namespace CommonUtils
{
    /// <summary>
    /// A path split into its parts by FileUtils.SplitPath. Archive-side paths such as
    /// "docs\a.txt" have no root; an absolute path of the machine keeps its root, so
    /// FullPathWithRoot reaches the same file.
    /// </summary>
    public class PathEx
    {
        private string _originalPath = string.Empty;
        private string _name = string.Empty;
        private string _extension = string.Empty;
        private string _root = string.Empty;
        private string _path = string.Empty;
        private string _fullPath = string.Empty;
        private string[] _splitPath = new string[0];

        public PathEx()
        {
        }

        public PathEx(string path)
        {
            OriginalPath = path;
        }

        /// <summary>
        /// Setting it splits the path. CleanPath drops leading separators, so the root ("C:\",
        /// "/" or "\\server\share") is cut off the path as given before the rest is split.
        /// </summary>
        public string OriginalPath
        {
            get { return _originalPath; }
            set
            {
                _originalPath = value;
                _root = System.IO.Path.IsPathRooted(value) ? System.IO.Path.GetPathRoot(value) : string.Empty;
                string root;
                FileUtils.SplitPath(value.Substring(_root.Length), out _name, out _extension, out root, out _path, out _fullPath);
                FileUtils.SplitPath(value, out _splitPath);
            }
        }

        public string Name
        {
            get { return _name; }
        }

        public string Extension
        {
            get { return _extension; }
        }

        public string Root
        {
            get { return _root; }
        }

        /// <summary>
        /// The folders without root and name, e.g. "docs\sub" for "C:\docs\sub\a.txt".
        /// </summary>
        public string Path
        {
            get { return _path; }
        }

        /// <summary>
        /// The folders and name without root.
        /// </summary>
        public string FullPath
        {
            get { return _fullPath; }
        }

        public string FullPathLow
        {
            get { return _fullPath.ToLower(); }
        }

        /// <summary>
        /// Every segment of the path, a drive such as "C:" included.
        /// </summary>
        public string[] SplitPath
        {
            get { return _splitPath; }
        }

        public string[] SplitPathLow
        {
            get { return _splitPath.Select(s => s.ToLower()).ToArray(); }
        }

        public string PathWithRoot
        {
            get { return System.IO.Path.Combine(_root, _path); }
        }

        public string FullPathWithRoot
        {
            get { return System.IO.Path.Combine(_root, _fullPath); }
        }

        public void Copy(PathEx path)
        {
            _originalPath = path._originalPath;
            _name = path._name;
            _extension = path._extension;
            _root = path._root;
            _path = path._path;
            _fullPath = path._fullPath;
            _splitPath = path._splitPath;
        }

        public void Clear()
        {
            Copy(new PathEx());
        }

        /// <summary>
        /// The first level + 1 segments joined, e.g. level 1 of "a\b\c.txt" is "a\b".
        /// </summary>
        public string ConcatLevels(int level)
        {
            return string.Join("\\", _splitPath, 0, level + 1);
        }

        /// <summary>
        /// The folder of this path relative to the folder of basePath, or with baseHolder to the
        /// folder that holds basePath, so that "C:\x\docs\a.txt" relative to the folder
        /// "C:\x\docs" is "docs". A path outside that folder gives its folder without root.
        /// </summary>
        public string RelativeTo(PathEx basePath, bool ignoreCase, bool baseHolder)
        {
            string[] folder = _splitPath.Take(_splitPath.Length - 1).ToArray();
            int baseLength = basePath.SplitPath.Length - (baseHolder ? 1 : 0);
            if (baseLength > folder.Length)
            {
                return _path;
            }
            for (int i = 0; i < baseLength; i++)
            {
                if (string.Compare(folder[i], basePath.SplitPath[i], ignoreCase) != 0)
                {
                    return _path;
                }
            }
            return string.Join("\\", folder, baseLength, folder.Length - baseLength);
        }
    }
}
