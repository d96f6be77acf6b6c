/*
 * Declares three enums: password prompt answers, answers to a message, and whether progress
 * concerns compression or extraction.
 */
namespace ZipItModel.Archive
{
    public enum ArchivePasswordAction
    {
        EnterPassword = 0,
        Skip = 1,
        SkipAll = 2,
        Cancel = 3,
    }

    public enum ArchiveMessageAction
    {
        SkipToAll = 0,
        Cancel = 1,
    }

    public enum ArchiveProgressType
    {
        Compression = 0,
        Extraction = 1,
    }
}
