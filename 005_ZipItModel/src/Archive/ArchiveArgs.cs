using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace ZipItModel.Archive
{
    /// <summary>
    /// Extracting entries to a folder; no Entries extracts the whole archive. A null handler
    /// leaves its question unasked.
    /// </summary>
    public class ArchiveExtractArgs
    {
        public string Path { get; set; }
        public List<IArchiveEntry> Entries { get; set; }
        public CancellationToken Token { get; set; }
        public Action<IArchiveProgressUpdate> OnProcessUpdate { get; set; }
        public Action<ArchiveOverwriteArgs> OnOverwrite { get; set; }
        public Action<ArchivePasswordArgs> OnPassword { get; set; }
        public Action<ArchivePasswordWrongArgs> OnPasswordWrong { get; set; }
        public Action<ArchiveMessageArgs> OnMessage { get; set; }
    }

    /// <summary>
    /// Extracting one entry to a stream. Password and SkipAll carry the answers of the
    /// password prompt to the caller.
    /// </summary>
    public class ArchiveEntryExtractArgs
    {
        public IArchiveEntry Entry { get; set; }
        public Stream OutputStream { get; set; }
        public string Password { get; set; }
        public bool SkipAll { get; set; }
        public Action<IArchiveProgressEntryUpdate> OnProcessUpdate { get; set; }
        public Action<ArchivePasswordArgs> OnPassword { get; set; }
        public Action<ArchivePasswordWrongArgs> OnPasswordWrong { get; set; }
    }

    /// <summary>
    /// Saving the queued changes, as a zip or, with SFX, as a self-extracting exe at SFXPath.
    /// </summary>
    public class ArchiveComminArgs
    {
        public Action<IArchiveProgressUpdate> OnProcessUpdate { get; set; }
        public CancellationToken Token { get; set; }
        public bool SFX { get; set; }
        public string SFXPath { get; set; }
        public string SFXTitle { get; set; }
        public string SFXCopyright { get; set; }
        public string SFXProductName { get; set; }
        public string SFXProductVersion { get; set; }
    }

    public class ArchivePasswordArgs
    {
        public string FileName { get; set; }
        public string Password { get; set; }
        public ArchivePasswordAction Action { get; set; }
    }

    public class ArchivePasswordWrongArgs
    {
        public string FileName { get; set; }
    }

    public class ArchiveMessageArgs
    {
        public string FileName { get; set; }
        public string Message { get; set; }
        public ArchiveMessageAction Action { get; set; }
    }

    /// <summary>
    /// The entry that would be written (New) and the file it would replace (Over).
    /// </summary>
    public class ArchiveOverwriteArgs
    {
        public string FileName { get; set; }
        public DateTime ModDateNew { get; set; }
        public long SizeNew { get; set; }
        public DateTime ModDateOver { get; set; }
        public long SizeOver { get; set; }
        public ArchiveOverwriteAction Action { get; set; }
    }
}
