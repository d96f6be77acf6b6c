/*
 * Declares two progress contracts. One covers a whole archive operation, with per-file and overall
 * byte counts, file counters, and started, canceled and complete flags. The other is a lighter one
 * for a single entry, with its own running total.
 */
using ZipItModel.Archive;

namespace ZipItModel.Archive
{
    public interface IArchiveProgress
    {
        ArchiveProgressType ProcessType { get; set; }
        
        string FileName { get; set; }        
        long FileSize { get; set; }
        long FileProgress { get; set; }
        int FileNumber { get; set; }
        int FileNumberProgress { get; set; }

        long ArchiveSize { get; set; }
        long ArchiveProgress { get; set; }

        bool IsStarted { get; set; }
        bool IsCanceled { get; set; }
        bool IsComplete { get; set; }
    }

    public interface IArchiveProgressEntry
    {
        string FileName { get; set; }
        long FileSize { get; set; }
        long FileProgress { get; set; }
        long TotalProgress { get; set; }
        int FileNumberProgress { get; set; }
    }
}
