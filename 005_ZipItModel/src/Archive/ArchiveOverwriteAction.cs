/*
 * Enumerates five overwrite answers: yes or skip once, for all, or cancel.
 */
namespace ZipItModel.Archive
{
    public enum ArchiveOverwriteAction
    {
        Yes = 0,
        YesToAll = 1,
        Skip = 2,
        SkipToAll = 3,
        Cancel = 4,
    }
}
