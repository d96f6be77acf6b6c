/*
 * Defines the contract for an archive backend: create or open a file, list its entries, and
 * extract one entry or all of them. Open takes a progress callback and a cancellation token.
 * Editing is grouped under BeginUpdate, AddEntry, RemoveEntry, CommitUpdate and CancelUpdate. The
 * file also declares compression levels from Store to Best, update modes, and how file paths are
 * stored in entries.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CommonUtils;

using ZipItModel.Archive;

namespace ZipItModel
{
    public interface IArchive
    {
        PathEx Path { get; }
        void Create(string fileName);
        void Open(string fileName, Action<IArchiveProgressUpdate> OnProcessUpdate, CancellationToken token);
        void Close();
        List<IArchiveEntry> GetEntries();
        void SetCompressionLevel(Compression comptression);
        void ExtractEntry(ArchiveEntryExtractArgs extractArgs);
        void Extract(ArchiveExtractArgs extractArgs);
        void MoveFilesToRoot(string path, ref bool renameFiles);
        void BeginUpdate();
        void AddEntry(string fileName, string entryPath, string password);
        void RemoveEntry(IArchiveEntry entry);
        void CommitUpdate(ArchiveComminArgs comArgs);
        void CancelUpdate();
    }

    public enum Compression
    {
        Store = 0,
        Fast = 1,
        Normal = 2,
        Good = 3,
        Best = 4
    }

    public enum UpdateMode
    {
        AddAndReplace = 0,
        AddAndUpdate = 1,
        UpdateExisting = 2,
        Synchronize = 3,
    }

    public enum FilePathStoreMethod
    {
        Relative = 0,
        FullPath = 1,
        FullPathWithDriveLetter = 2,
        FilenamesOnly = 3,
    }
}
