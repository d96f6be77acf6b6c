using Microsoft.Win32;

namespace ZipItModel
{
    /// <summary>
    /// Order matters: Options.Load compares Compression by value, and values are stored as ints.
    /// </summary>
    public enum Compression { SuperFast, Fast, Normal, Maximum, Ultra }
    public enum FilePathStoreMethod { Relative, FullPath, RootOnly, None }
    public enum UpdateMode { AddAndReplace, Add, Replace}
}
