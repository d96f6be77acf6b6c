namespace ZipItModel.Archive
{
    /// <summary>
    /// Sets the kind of work the progress describes.
    /// </summary>
    public class APUProcessType : IArchiveProgressUpdate
    {
        private readonly ArchiveProgressType type;

        public APUProcessType(ArchiveProgressType type)
        {
            this.type = type;
        }

        public void UpdateArchiveProgress(IArchiveProgress ap)
        {
            ap.ProcessType = type;
        }
    }

    /// <summary>
    /// Total size and file count; the work starts.
    /// </summary>
    public class APUArchiveBegin : IArchiveProgressUpdate
    {
        private readonly long size;
        private readonly int count;

        public APUArchiveBegin(long size, int count)
        {
            this.size = size;
            this.count = count;
        }

        public void UpdateArchiveProgress(IArchiveProgress ap)
        {
            ap.ArchiveSize = size;
            ap.FileNumber = count;
            ap.IsStarted = true;
        }
    }

    /// <summary>
    /// The next file, counted from 1; its progress starts again at zero.
    /// </summary>
    public class APUFileBegin : IArchiveProgressUpdate
    {
        private readonly string name;
        private readonly long size;
        private readonly int number;

        public APUFileBegin(string name, long size, int number)
        {
            this.name = name;
            this.size = size;
            this.number = number;
        }

        public void UpdateArchiveProgress(IArchiveProgress ap)
        {
            ap.FileName = name;
            ap.FileProgress = 0;
            ap.FileSize = size;
            ap.FileNumberProgress = number;
        }
    }

    /// <summary>
    /// Bytes done since the last report, added to the file's and the archive's progress.
    /// </summary>
    public class APUFileProgress : IArchiveProgressUpdate
    {
        private readonly long bytes;

        public APUFileProgress(long bytes)
        {
            this.bytes = bytes;
        }

        public void UpdateArchiveProgress(IArchiveProgress ap)
        {
            ap.FileProgress += bytes;
            ap.ArchiveProgress += bytes;
        }
    }

    public class APUProgressCancaled : IArchiveProgressUpdate
    {
        public void UpdateArchiveProgress(IArchiveProgress ap)
        {
            ap.IsCanceled = true;
        }
    }

    public class APUProgressComplete : IArchiveProgressUpdate
    {
        public void UpdateArchiveProgress(IArchiveProgress ap)
        {
            ap.IsComplete = true;
        }
    }

    /// <summary>
    /// The next entry extracted to a stream, counted from 1; its progress starts again at zero.
    /// </summary>
    public class APUEFileBegin : IArchiveProgressEntryUpdate
    {
        private readonly string name;
        private readonly long size;

        public APUEFileBegin(string name, long size)
        {
            this.name = name;
            this.size = size;
        }

        public void UpdateArchiveProgressEntry(IArchiveProgressEntry ap)
        {
            ap.FileName = name;
            ap.FileProgress = 0;
            ap.FileSize = size;
            ap.FileNumberProgress++;
        }
    }

    /// <summary>
    /// Bytes done since the last report, added to the entry's and the total progress.
    /// </summary>
    public class APUEFileProgress : IArchiveProgressEntryUpdate
    {
        private readonly long bytes;

        public APUEFileProgress(long bytes)
        {
            this.bytes = bytes;
        }

        public void UpdateArchiveProgressEntry(IArchiveProgressEntry ap)
        {
            ap.TotalProgress += bytes;
            ap.FileProgress += bytes;
        }
    }
}
