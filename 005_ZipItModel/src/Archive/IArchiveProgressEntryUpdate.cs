/*
 * Declares two callback contracts that receive archive-wide or per-entry progress snapshots.
 */
namespace ZipItModel.Archive
{
    public interface IArchiveProgressUpdate
    {
        void UpdateArchiveProgress(IArchiveProgress ap);
    }

    public interface IArchiveProgressEntryUpdate
    {
        void UpdateArchiveProgressEntry(IArchiveProgressEntry ap);
    }
}
