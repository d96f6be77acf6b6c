/*
 * Wraps a DotNetZip ZipFile behind IArchive so the rest of the program can create or open a zip,
 * list its entries, extract one entry to a stream or many entries to a folder, and apply queued
 * additions and removals. Extraction and saving report progress through a lambda attached to the
 * ZipFile's ExtractProgress or SaveProgress event for the length of one call. The lambda keeps its
 * running counts in a small transfer object shared with the calling method, and the handler is
 * detached in finally. Create or Open must run before the other operations, and Close disposes the
 * ZipFile so the instance can be opened again. Edits go through BeginUpdate, then AddEntry or
 * RemoveEntry, then CommitUpdate, which clears the queue whether or not it succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Threading;

using Ionic;
using Ionic.Zip;
using Ionic.Zlib;
using CommonUtils;

using ZipItModel.Archive;

namespace ZipItModel.SharpZLib
{
    /// <summary>
    /// Each instance holds at most one open ZipFile at a time, plus a lazily built entry list and a
    /// queue of pending edits.
    /// </summary>
    internal class DNZArchive : IArchive
    {
        /// <summary>
        /// Null until Create or Open, and null again after Close; every public operation checks it
        /// first and either returns or throws.
        /// </summary>
        private ZipFile zf;

        /// <summary>
        /// Add must stay the first member, because AddEntry never sets the type and relies on the
        /// default value of the field being Add.
        /// </summary>
        private enum UpdatetType
        {
            Add,
            Remove
        }

        /// <summary>
        /// One pending edit: a Remove uses only e, while an Add uses fileName, entryPath and
        /// password.
        /// </summary>
        private struct UpdateEntry
		{
			public UpdatetType t;
			public IArchiveEntry e;
			public string fileName;
			public string entryPath;
			public string password;
		}

        /// <summary>
        /// State shared between Extract's loop and its progress handler. The loop sets Extracting
        /// and AskOverwrite to true before each entry, so the handler reports a file begin and asks
        /// about overwriting at most once per entry. OverwriteAction is kept across entries, so an
        /// answer of YesToAll or SkipToAll carries over to the rest of the run.
        /// </summary>
        private sealed class ExtractTransfer
        {
            public ArchiveExtractArgs Args;
            public ArchiveOverwriteAction OverwriteAction;
            public bool Extracting;
            public bool AskOverwrite;
            /// <summary>
            /// The last BytesTransferred seen for the current entry; the handler reports only the
            /// difference from it.
            /// </summary>
            public long EntryTransfer;
            public int TransferredEntries;
        }

        /// <summary>
        /// The same kind of state for ExtractEntry, which handles a single entry and so needs no
        /// counts or overwrite answer.
        /// </summary>
        private sealed class EntryExtractTransfer
        {
            public ArchiveEntryExtractArgs EntryArgs;
            public bool Extracting;
            public long EntryTransfer;
        }

        /// <summary>
        /// TotalCount and TotalSize are filled before saving and sent when saving starts. FileSizes
        /// maps an added entry's name to the length of its source file.
        /// </summary>
        private sealed class CommitTransfer
        {
            public ArchiveComminArgs Args;
            public int TotalCount;
            public long TotalSize;
            public int TransferredCount;
            public long TransferredSize;
            public Dictionary<string, long> FileSizes;
        }

        /// <summary>
        /// Built on the first GetEntries call and returned unchanged after that. Close drops it,
        /// and a cancelled Extract points its items at the freshly read ZipFile.
        /// </summary>
        private List<IArchiveEntry> entries;

        /// <summary>
        /// Edits wait here until CommitUpdate applies them; CommitUpdate and CancelUpdate both
        /// empty it.
        /// </summary>
        private List<UpdateEntry> updateQueue = new List<UpdateEntry>();

        private PathEx path;

        public DNZArchive()
        {

        }

        #region Properties

        public PathEx Path
        {
            get
            {
                return path;
            }
        }

        private void SetPath(PathEx value)
        {
            path = value;
        }

        #endregion

        /// <summary>
        /// Does nothing when no archive is open. Any Compression value not covered by the switch
        /// keeps CompressionLevel.Default.
        /// </summary>
        public void SetCompressionLevel(Compression value)
        {
            if (zf == null)
                return;

            Ionic.Zlib.CompressionLevel compression = CompressionLevel.Default;

            switch (value)
            {
                case Compression.Store:
                    compression = CompressionLevel.Level0;
                    break;
                case Compression.Fast:
                    compression = CompressionLevel.Level3;
                    break;
                case Compression.Normal:
                    compression = CompressionLevel.Default;
                    break;
                case Compression.Good:
                    compression = CompressionLevel.Level7;
                    break;
                case Compression.Best:
                    compression = CompressionLevel.BestCompression;
                    break;
            }

            zf.CompressionLevel = compression;
        }

        #region Archive calculations

        /// <summary>
        /// Adds up entry.Size over the list; an empty list gives 0.
        /// </summary>
        public static long GetArchiveSize(List<IArchiveEntry> entries)
        {
            long value = 0;

            foreach (IArchiveEntry entry in entries)
            {
                value += entry.Size;
            }

            return value;
        }

        #endregion

        #region Create/Open/Close

        /// <summary>
        /// Makes an empty ZipFile in memory; no file exists at FileName until CommitUpdate saves to
        /// Path. UTF-8 is used for entry names only when the default encoding cannot hold them.
        /// </summary>
        public void Create(string FileName)
        {
            if (zf != null)
                throw new InvalidOperationException("Archive alrady created");

            this.SetPath(new PathEx(FileName));

            zf = new ZipFile();
            zf.AlternateEncoding = Encoding.UTF8;
            zf.AlternateEncodingUsage = ZipOption.AsNecessary;
        }

        /// <summary>
        /// Reads the existing zip at FileName and sets the same UTF-8 name handling that Create
        /// uses.
        /// </summary>
        public void Open(string FileName, Action<IArchiveProgressUpdate> onUpdate, CancellationToken cancellationToken)
        {
            if (zf != null)
                throw new InvalidOperationException("Archive alrady created");

            this.SetPath(new PathEx(FileName));

            zf = ZipFile.Read(FileName);
            zf.AlternateEncoding = Encoding.UTF8;
            zf.AlternateEncodingUsage = ZipOption.AsNecessary;
        }

        /// <summary>
        /// Every step checks for null first, so Close can run on an instance that was never opened.
        /// After it, Create or Open may be called again.
        /// </summary>
        public void Close()
        {
            if (entries != null)
                entries = null;

            if (Path != null)
                Path.Clear();

            if (zf != null)
            {
                zf.Dispose();
                zf = null;
            }
        }

        #endregion

        #region Reading

        #region Form Entries

        /// <summary>
        /// Returns null when no archive is open. The first call wraps each ZipEntry in a
        /// DNZArchiveEntry. CommitUpdate does not rebuild the list, so only Close resets it.
        /// </summary>
        public List<IArchiveEntry> GetEntries()
        {
            if (zf == null)
                return null;

            if (entries == null)
            {
                entries = new List<IArchiveEntry>();
                foreach (ZipEntry entry in zf)
                {
                    DNZArchiveEntry sEntry = new DNZArchiveEntry(entry);
                    entries.Add(sEntry);
                }
            }

            return entries;
        }

        #endregion

        #region Extracting Entries

        /// <summary>
        /// Writes one entry into args.OutputStream. args.Entry must be a DNZArchiveEntry from this
        /// class, or the cast below throws.
        /// </summary>
        public void ExtractEntry(ArchiveEntryExtractArgs args)
        {
            if (zf == null) throw new InvalidOperationException("Archive not opened");
            if (args.OutputStream == null || args.Entry == null) throw new ArgumentNullException();

            var transfer = new EntryExtractTransfer
            {
                EntryArgs = args,
                Extracting = false,
                EntryTransfer = 0L
            };

            // For BytesWritten the handler reports the change since the last event: events at 4096
            // and then 8192 bytes report 4096 and 4096. A begin is reported only while Extracting
            // is still true, which is once per call.
            EventHandler<ExtractProgressEventArgs> evtHandlerProgress = (o, e) =>
            {
                switch (e.EventType)
                {
                    case ZipProgressEventType.Extracting_EntryBytesWritten:

                        transfer.EntryArgs.OnProcessUpdate(new APUEFileProgress(
                            e.BytesTransferred - transfer.EntryTransfer));

                        transfer.EntryTransfer = e.BytesTransferred;

                        break;
                    case ZipProgressEventType.Extracting_BeforeExtractEntry:

                        if (transfer.Extracting)
                        {
                            transfer.EntryTransfer = 0;
                            transfer.EntryArgs.OnProcessUpdate(new APUEFileBegin(
                                e.CurrentEntry.FileName, e.CurrentEntry.UncompressedSize));
                            transfer.Extracting = false;
                        }

                        break;
                }
            };

            // Attached just before extraction starts and removed in finally, so events from other
            // calls do not reach this transfer.
            zf.ExtractProgress += evtHandlerProgress;

            try
            {
                transfer.Extracting = true;

                ZipEntry centry = ((DNZArchiveEntry)args.Entry).GetZipEntry();

                try
                {
                    // A password already in args is tried first. Otherwise a plain Extract is
                    // used, and a BadPasswordException from either path leads to the prompt below.
                    if (centry.UsesEncryption && !string.IsNullOrEmpty(args.Password))
                    {
                        centry.ExtractWithPassword(args.OutputStream, args.Password);
                    }
                    else
                    {
                        centry.Extract(args.OutputStream);
                    }
                }
                catch (BadPasswordException)
                {
                    // The caller is asked only when a callback exists and an earlier SkipAll has
                    // not been set on these args.
                    if (args.OnPassword != null && !args.SkipAll)
                    {
                        ArchivePasswordArgs e = new ArchivePasswordArgs();
                        e.FileName = centry.FileName;

                        args.OnPassword(e);

                        if (e.Action == ArchivePasswordAction.EnterPassword)
                        {
                            // The password is stored back into args, so a later call with the same
                            // args tries it first.
                            args.Password = e.Password;
                            try
                            {
                                // A second wrong password is reported through OnPasswordWrong if
                                // that callback is set. The exception is not rethrown, so the
                                // method returns normally.
                                centry.ExtractWithPassword(args.OutputStream, e.Password);
                            }
                            catch (BadPasswordException)
                            {
                                if (args.OnPasswordWrong != null)
                                {
                                    ArchivePasswordWrongArgs error = new ArchivePasswordWrongArgs();
                                    error.FileName = centry.FileName;

                                    args.OnPasswordWrong(error);
                                }
                            }
                        }
                        else if (e.Action == ArchivePasswordAction.Skip)
                        {
                            // A skipped entry reports its full uncompressed size as progress, so
                            // the progress total still adds up.
                            args.OnProcessUpdate(new APUEFileProgress(centry.UncompressedSize));
                        }
                        else if (e.Action == ArchivePasswordAction.SkipAll)
                        {
                            args.OnProcessUpdate(new APUEFileProgress(centry.UncompressedSize));
                            // SkipAll stays set on args, so later calls with the same args skip
                            // encrypted entries without asking.
                            args.SkipAll = true;
                        }
                    }
                    else if (args.SkipAll)
                    {
                        // An entry skipped by an earlier SkipAll counts as transferred too.
                        args.OnProcessUpdate(new APUEFileProgress(centry.UncompressedSize));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other error is shown to the user and then rethrown to the caller.
                MessageBox.Show(ex.Message);
                throw;
            }
            finally
            {
                zf.ExtractProgress -= evtHandlerProgress;
            }
        }

        #endregion

        #region Extracting the entries group / whole archive

        /// <summary>
        /// Extracts args.Entries, or the whole archive when that list is null or empty, into the
        /// folder args.Path. Passwords, overwrites and recognised errors are settled through the
        /// callbacks in args, and APUProgressComplete is always the last update.
        /// </summary>
        public void Extract(ArchiveExtractArgs args)
        {
            if (zf == null)
                throw new InvalidOperationException("Archive was not opened");
            if (args.Path == null)
                throw new ArgumentNullException();

            EventHandler<ExtractProgressEventArgs> evtHandlerProgress = null;

            var transfer = new ExtractTransfer
            {
                Args = args,
                OverwriteAction = ArchiveOverwriteAction.Skip,
                AskOverwrite = false,
                Extracting = false,
                TransferredEntries = 0,
                EntryTransfer = 0L
            };

            evtHandlerProgress = (o, e) =>
            {
                // Cancellation is checked on every event. Setting e.Cancel stops the library, and
                // a Cancel answer from an earlier overwrite prompt counts here as well.
                if (transfer.Args.Token.IsCancellationRequested || transfer.OverwriteAction == ArchiveOverwriteAction.Cancel)
                {
                    e.Cancel = true;
                    transfer.Args.OnProcessUpdate(new APUProgressCancaled());
                }
                else
                {
                    if (e.EventType == ZipProgressEventType.Extracting_EntryBytesWritten)
                    {
                        // Directory entries write no data, so they send no progress.
                        if (!e.CurrentEntry.IsDirectory)
                        {
                           transfer.Args.OnProcessUpdate(new APUFileProgress(
                                e.BytesTransferred - transfer.EntryTransfer));

                            transfer.EntryTransfer = e.BytesTransferred;
                        }
                    }
                    else if (transfer.Extracting && e.EventType == ZipProgressEventType.Extracting_BeforeExtractEntry)
                    {
                        // The loop sets Extracting before each entry and this branch clears it, so
                        // each file gets one begin with a running number; for example, the third
                        // file extracted gets 3.
                        if (!e.CurrentEntry.IsDirectory && transfer.Extracting)
                        {
                            transfer.EntryTransfer = 0;
                            transfer.Args.OnProcessUpdate(new APUFileBegin(
                                e.CurrentEntry.FileName, e.CurrentEntry.UncompressedSize,
                                ++transfer.TransferredEntries));
                        }

                        transfer.Extracting = false;
                    }
                    else if (e.EventType == ZipProgressEventType.Extracting_ExtractEntryWouldOverwrite)
                    {
                        // The caller is asked at most once per entry, and not at all after
                        // YesToAll or SkipToAll.
                        if (transfer.AskOverwrite &&
                            transfer.OverwriteAction != ArchiveOverwriteAction.SkipToAll &&
                            transfer.OverwriteAction != ArchiveOverwriteAction.YesToAll)
                        {
                            if (transfer.Args.OnOverwrite != null)
                            {
                                ArchiveOverwriteArgs overArgs = new ArchiveOverwriteArgs();
                                overArgs.FileName = e.CurrentEntry.FileName;
                                overArgs.ModDateNew = e.CurrentEntry.ModifiedTime;
                                overArgs.SizeNew = e.CurrentEntry.UncompressedSize;

                                // Builds the path of the file already on disk, so its date and
                                // size can be shown next to the entry's own.
                                string oldFile = e.ExtractLocation + @"\" + e.CurrentEntry.FileName;

                                try
                                {
                                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(oldFile);
                                    overArgs.ModDateOver = fileInfo.LastWriteTime;
                                    overArgs.SizeOver = fileInfo.Length;
                                }
                                catch
                                {
                                    // If the file can't be read, ModDateOver and SizeOver stay
                                    // unset but the prompt is still shown.
                                    MessageBox.Show("Can't get old file info");
                                }

                                transfer.Args.OnOverwrite(overArgs);
                                // The answer is kept for later entries. Because OverwriteAction
                                // starts as Skip, an existing file is skipped whenever OnOverwrite
                                // is null.
                                transfer.OverwriteAction = overArgs.Action;
                            }
                        }

                        // A skipped file still counts its full size as progress. DoNotOverwrite
                        // tells the library to leave the existing file alone.
                        if (transfer.OverwriteAction == ArchiveOverwriteAction.SkipToAll ||
                            transfer.OverwriteAction == ArchiveOverwriteAction.Skip)
                        {
                            transfer.Args.OnProcessUpdate(new APUFileProgress(e.CurrentEntry.UncompressedSize));
                            e.CurrentEntry.ExtractExistingFile = ExtractExistingFileAction.DoNotOverwrite;
                        }
                        else if (transfer.OverwriteAction == ArchiveOverwriteAction.YesToAll ||
                            transfer.OverwriteAction == ArchiveOverwriteAction.Yes)
                        {
                            e.CurrentEntry.ExtractExistingFile = ExtractExistingFileAction.OverwriteSilently;
                        }
                        else if (transfer.OverwriteAction == ArchiveOverwriteAction.Cancel)
                        {
                            e.Cancel = true;
                            transfer.Args.OnProcessUpdate(new APUProgressCancaled());
                        }

                        // Cleared so that another WouldOverwrite event for the same entry does not
                        // ask again.
                        transfer.AskOverwrite = false;
                    }
                }
            };

            zf.ExtractProgress += evtHandlerProgress;

            try
            {
                ICollection<ZipEntry> centries;

                if (args.Entries != null && args.Entries.Count > 0)
                {
                    // Only selected entries that have a ZipEntry behind them are kept.
                    centries = args.Entries.Where(p => ((DNZArchiveEntry)p).GetZipEntry() != null)
                        .Select(p => ((DNZArchiveEntry)p).GetZipEntry()).ToList();
                }
                else
                {
                    centries = zf.Entries;
                }

                // The size sums every entry, while the count leaves out directories, to match the
                // begins the handler reports.
                long fullarchiveSize = centries.Select(p => p.UncompressedSize).Sum();
                int fullarchiveSizeCount = centries.Where(p => !p.IsDirectory).Count();

                args.OnProcessUpdate(new APUProcessType(ArchiveProgressType.Extraction));
                args.OnProcessUpdate(new APUArchiveBegin(fullarchiveSize, fullarchiveSizeCount));

                // These carry across entries: a password once entered is tried first on later
                // encrypted entries, and skipAll and skipErrors stop later prompts.
                string password = string.Empty;
                bool skipAll = false;
                bool skipErrors = false;

                foreach (ZipEntry centry in centries)
                {
                    transfer.AskOverwrite = true;
                    transfer.Extracting = true;

                    try
                    {
                        // Removes a leftover .part or .decrypted file for this entry before it is
                        // extracted again.
                        this.DeleteUnfinishedFile(args.Path, centry.FileName);

                        if (centry.UsesEncryption && !string.IsNullOrEmpty(password))
                        {
                            // InvokeExtractProgressEvent makes the library raise WouldOverwrite,
                            // so the handler above decides what happens to an existing file.
                            centry.ExtractWithPassword(args.Path, ExtractExistingFileAction.InvokeExtractProgressEvent, password);
                        }
                        else
                        {
                            centry.Extract(args.Path, ExtractExistingFileAction.InvokeExtractProgressEvent);
                        }
                    }
                    catch (BadPasswordException)
                    {
                        if (skipAll)
                        {
                            // Under skipAll, an encrypted entry is counted as done without being
                            // extracted.
                            args.OnProcessUpdate(new APUFileProgress(centry.UncompressedSize));
                        }
                        else
                        {
                            if (args.OnPassword != null)
                            {
                                ArchivePasswordArgs e = new ArchivePasswordArgs();
                                e.FileName = centry.FileName;

                                args.OnPassword(e);

                                if (e.Action == ArchivePasswordAction.EnterPassword)
                                {
                                    // The new password is remembered for later entries even if it
                                    // turns out to be wrong for this one.
                                    password = e.Password;
                                    try
                                    {
                                        centry.ExtractWithPassword(args.Path, ExtractExistingFileAction.InvokeExtractProgressEvent, e.Password);
                                    }
                                    catch (BadPasswordException)
                                    {
                                        if (args.OnPasswordWrong != null)
                                        {
                                            ArchivePasswordWrongArgs error = new ArchivePasswordWrongArgs();
                                            error.FileName = centry.FileName;

                                            args.OnPasswordWrong(error);
                                        }

                                        // A second failure stops the whole extraction, not just
                                        // this entry.
                                        args.OnProcessUpdate(new APUProgressCancaled());

                                        break;
                                    }
                                }
                                else if (e.Action == ArchivePasswordAction.SkipAll)
                                {
                                    args.OnProcessUpdate(new APUFileProgress(centry.UncompressedSize));
                                    skipAll = true;
                                }
                                else if (e.Action == ArchivePasswordAction.Skip)
                                {
                                    args.OnProcessUpdate(new APUFileProgress(centry.UncompressedSize));
                                }
                                else if (e.Action == ArchivePasswordAction.Cancel)
                                {
                                    args.OnProcessUpdate(new APUProgressCancaled());

                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only two library errors are matched by their message text: a file and a
                        // directory that share a name, and a file that already exists where the
                        // path contains a backslash. Every other exception is rethrown.
                        if (ex.Message == "Cannot extract a file entry as a directory." ||
                            System.Text.RegularExpressions.Regex.IsMatch(ex.Message, "The file \".*\\\\.*\" already exists."))
                        {
                            if (!skipErrors)
                            {
                                if (args.OnMessage != null)
                                {
                                    ArchiveMessageArgs e = new ArchiveMessageArgs();
                                    e.FileName = centry.FileName;
                                    // The default answer is Cancel; the callback may change
                                    // Action, and any other answer turns on skipErrors for the
                                    // rest of the run.
                                    e.Message = "\r\nAll extracting entries will be canceled";
                                    e.Action = ArchiveMessageAction.Cancel;

                                    args.OnMessage(e);

                                    if (e.Action == ArchiveMessageAction.Cancel)
                                    {
                                        args.OnProcessUpdate(new APUProgressCancaled());

                                        break;
                                    }

                                    skipErrors = true;
                                }
                            }

                            // With skipErrors on, a failed entry is counted as done so the
                            // progress total still adds up.
                            if (skipErrors)
                                args.OnProcessUpdate(new APUFileProgress(centry.UncompressedSize));
                        }
                        else
                        {
                            throw;
                        }
                    }

                    // After a cancel, partial files of the current entry are removed again.
                    if (transfer.Args.Token.IsCancellationRequested)
                        this.DeleteUnfinishedFile(args.Path, centry.FileName);
                }
            }
            catch
            {
                // An error that escapes the loop reports a cancel before rethrowing; finally still
                // sends Complete afterwards.
                args.OnProcessUpdate(new APUProgressCancaled());
                throw;
            }
            finally
            {
                zf.ExtractProgress -= evtHandlerProgress;

                // DotNetZip keeps a cancel on the ZipFile and skips every later extraction, so the
                // file is read again and the cached entries are pointed at its entries.
                if (args.Token.IsCancellationRequested || transfer.OverwriteAction == ArchiveOverwriteAction.Cancel)
                {
                    // The cancelled ZipFile is kept until the end, because re-pointing the entries
                    // looks up each entry's name in it.
                    ZipFile canceled = zf;
                    zf = ZipFile.Read(canceled.Name);
                    zf.AlternateEncoding = Encoding.UTF8;
                    zf.AlternateEncodingUsage = ZipOption.AsNecessary;
                    if (entries != null)
                        foreach (DNZArchiveEntry entry in entries)
                            entry.SetZipEntry(zf[entry.GetZipEntry().FileName]);
                    canceled.Dispose();
                }

                // Sent in every case, after success, cancel or error alike.
                args.OnProcessUpdate(new APUProgressComplete());
            }

        }

        /// <summary>
        /// Moves the files that this archive's entries put below path up into path itself. A name
        /// already taken there is replaced, or with renameFiles the file gets a free name such as
        /// "a (1).txt". Folders left without files are removed.
        /// </summary>
        public void MoveFilesToRoot(string path, ref bool renameFiles)
        {
            if (zf == null)
                throw new InvalidOperationException("Archive was not opened");

            List<string> folders = new List<string>();
            foreach (ZipEntry centry in zf.Entries)
            {
                string source = System.IO.Path.Combine(path, centry.FileName);
                // Skips directories, entries at the root with no '/' in their name, and files not
                // on disk, such as entries that were skipped.
                if (centry.IsDirectory || centry.FileName.IndexOf('/') < 0 || !System.IO.File.Exists(source))
                    continue;

                // Records the entry's top-level folder so it can be removed later if it ends up
                // empty.
                folders.Add(System.IO.Path.Combine(path, centry.FileName.Substring(0, centry.FileName.IndexOf('/'))));
                string name = System.IO.Path.GetFileName(source);
                string target = System.IO.Path.Combine(path, name);
                // With renameFiles, "a.txt" becomes "a (1).txt", then "a (2).txt", until a free
                // name is found.
                for (int i = 1; renameFiles && System.IO.File.Exists(target); i++)
                    target = System.IO.Path.Combine(path, System.IO.Path.GetFileNameWithoutExtension(name) + " (" + i + ")" + System.IO.Path.GetExtension(name));

                // Without renameFiles an existing target is deleted first, since File.Move cannot
                // replace a file.
                if (System.IO.File.Exists(target))
                    System.IO.File.Delete(target);
                System.IO.File.Move(source, target);
            }

            // Many files share a folder, so each folder is checked once. It is deleted together
            // with its empty subfolders only if no files remain at any depth.
            foreach (string folder in folders.Distinct())
            {
                if (System.IO.Directory.Exists(folder) &&
                    System.IO.Directory.GetFiles(folder, "*", System.IO.SearchOption.AllDirectories).Length == 0)
                    System.IO.Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Deletes the .part and .decrypted files left by an interrupted extraction of fileName. A
        /// name whose full path leaves path, for example through "..", is not touched, and failures
        /// to delete are ignored.
        /// </summary>
        private void DeleteUnfinishedFile(string path, string fileName)
        {
            string part1 = path + @"\" + fileName + ".part";
            string part2 = path + @"\" + fileName + ".decrypted";
            if (System.IO.File.Exists(part1) && IsInsideFolder(path, part1))
            {
                try
                {
                    System.IO.File.Delete(part1);
                }
                catch
                {
                    // Skip
                }
            }
            if (System.IO.File.Exists(part2) && IsInsideFolder(path, part2))
            {
                try
                {
                    System.IO.File.Delete(part2);
                }
                catch
                {
                    // Skip
                }
            }
        }

        /// <summary>
        /// The trailing separator keeps "C:\out" from matching "C:\output\x". An empty folder means
        /// the current directory, the comparison ignores case, and any path error returns false.
        /// </summary>
        private static bool IsInsideFolder(string folder, string file)
        {
            try
            {
                string root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
                if (!root.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                    root += System.IO.Path.DirectorySeparatorChar;
                string full = System.IO.Path.GetFullPath(file);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #endregion

        #region Editing

        #region Queueing

        /// <summary>
        /// Only checks that no earlier edits are still waiting; it throws if any are.
        /// </summary>
        public void BeginUpdate()
        {
            if (updateQueue.Count > 0)
                throw new InvalidOperationException(
                    "Can't start a new queue while previous queue is pending");
        }

        /// <summary>
        /// entryPath may be empty but not null. Each addition carries its own password, and an
        /// empty one adds the file without encryption.
        /// </summary>
        public void AddEntry(string FileName, string entryPath, string password)
        {
            if (string.IsNullOrEmpty(FileName) || entryPath == null)
                throw new ArgumentNullException();

            updateQueue.Add(new UpdateEntry()
            {
                fileName = FileName,
                entryPath = entryPath,
                password = password
            });
        }

        /// <summary>
        /// The entry is only queued here; the archive changes at commit time.
        /// </summary>
        public void RemoveEntry(IArchiveEntry entry)
        {
            if (entry == null)
                throw new ArgumentNullException();

            updateQueue.Add(new UpdateEntry()
            {
                e = entry,
                t = UpdatetType.Remove
            });
        }

        #endregion

        /// <summary>
        /// Applies the queued edits in order, works out the progress totals, then saves either to
        /// Path or to a self-extracting program at SFXPath.
        /// </summary>
        public void CommitUpdate(ArchiveComminArgs args)
        {
            if (zf == null)
                throw new InvalidOperationException("No archive opened");

            var transfer = new CommitTransfer
            {
                Args = args,
                TotalCount = 0,
                TotalSize = 0L,
                TransferredCount = 0,
                TransferredSize = 0L,
                FileSizes = new Dictionary<string, long>()
            };
            
            // Cancelling through the token stops the library from inside its own event. An entry's
            // size is the added file's length or the kept entry's compressed size; a kept entry is
            // copied with its header, so the bytes reported are scaled to that size.
            // TransferredSize is the running count of the entry being written.
            EventHandler<SaveProgressEventArgs> evtHandlerProgress = (o, e) =>
            {
                if (transfer.Args.Token.IsCancellationRequested)
                {
                    e.Cancel = true;
                    transfer.Args.OnProcessUpdate(new APUProgressCancaled());
                }
                else if (e.EventType == ZipProgressEventType.Saving_Started)
                {
                    transfer.Args.OnProcessUpdate(new APUProcessType(ArchiveProgressType.Compression));
                    transfer.Args.OnProcessUpdate(new APUArchiveBegin(transfer.TotalSize, transfer.TotalCount));
                }
                else if (e.CurrentEntry != null && !e.CurrentEntry.IsDirectory)
                {
                    long size;
                    // The size is taken from FileSizes for an added file, or from CompressedSize
                    // for a kept entry.
                    if (!transfer.FileSizes.TryGetValue(e.CurrentEntry.FileName, out size))
                        size = e.CurrentEntry.CompressedSize;

                    if (e.EventType == ZipProgressEventType.Saving_BeforeWriteEntry)
                    {
                        // Reset at each entry, so progress deltas start again from zero.
                        transfer.TransferredSize = 0;
                        transfer.Args.OnProcessUpdate(new APUFileBegin(e.CurrentEntry.FileName, size, ++transfer.TransferredCount));
                    }
                    else if (e.EventType == ZipProgressEventType.Saving_EntryBytesRead && e.TotalBytesToTransfer > 0)
                    {
                        // Worked example: when 600 of 1200 bytes have been read and the size is
                        // 1000, done is 500 and the delta from the last value is reported.
                        long done = (long)((double)e.BytesTransferred * size / e.TotalBytesToTransfer);
                        transfer.Args.OnProcessUpdate(new APUFileProgress(done - transfer.TransferredSize));
                        transfer.TransferredSize = done;
                    }
                }
            };

            zf.SaveProgress += evtHandlerProgress;

            try
            {
                foreach (UpdateEntry entry in updateQueue)
                {
                    if (entry.t == UpdatetType.Remove)
                    {
                        DNZArchiveEntry dentry = (DNZArchiveEntry)entry.e;

                        // Only an entry backed by a ZipEntry from this class can be removed.
                        if (dentry.GetZipEntry() == null)
                            throw new ArgumentException("Given IArchiveEntry was doesn't fit this archive type");

                        zf.RemoveEntry(dentry.GetZipEntry());
                    }
                    else if (entry.t == UpdatetType.Add)
                    {
                        // The ZipFile's password is set just before AddFile, so this file gets it
                        // and no other.
                        if (!string.IsNullOrEmpty(entry.password))
                            zf.Password = entry.password;
                        else
                            zf.Password = null;

                        ZipEntry zentry = zf.AddFile(entry.fileName, entry.entryPath);
                        // Cleared right after, so later additions do not inherit this password.
                        zf.Password = string.Empty;

                        try
                        {
                            // If the source file can't be read, it is left out of FileSizes and
                            // its progress falls back to the entry's CompressedSize.
                            System.IO.FileInfo fileInfo = new System.IO.FileInfo(entry.fileName);
                            transfer.TotalSize += fileInfo.Length;
                            transfer.FileSizes[zentry.FileName] = fileInfo.Length;
                        }
                        catch
                        {
                        }
                    }
                    else
                        throw new InvalidOperationException("Unknown UpdatetType");
                }

                // Counts every non-directory entry that remains after the edits, both kept and
                // added ones.
                foreach (ZipEntry zentry in zf.Entries)
                {
                    if (zentry.IsDirectory)
                        continue;

                    transfer.TotalCount++;
                    transfer.TotalSize += zentry.CompressedSize;
                }

                if (transfer.Args.SFX)
                {
                    // A product version that is not a full version, such as "" or "1", leaves the
                    // file version unset instead of throwing.
                    Version fileVersion;
                    // TryParse leaves fileVersion null on failure.
                    Version.TryParse(transfer.Args.SFXProductVersion, out fileVersion);
                    var saveOptions = new SelfExtractorSaveOptions
                    {
                        Flavor = SelfExtractorFlavor.WinFormsApplication,
                        Quiet = false,
                        Description = transfer.Args.SFXTitle,
                        SfxExeWindowTitle = transfer.Args.SFXTitle,
                        Copyright = transfer.Args.SFXCopyright,
                        ProductName = transfer.Args.SFXProductName,
                        ProductVersion = transfer.Args.SFXProductVersion,
                        FileVersion = fileVersion
                    };

                    zf.SaveSelfExtractor(transfer.Args.SFXPath, saveOptions);
                }
                else
                {
                    // A normal save writes to the path given to Create or Open.
                    zf.Save(this.Path.FullPathWithRoot);
                }
            }
            catch
            {
                // A failure reports a cancel and rethrows; finally still runs.
                transfer.Args.OnProcessUpdate(new APUProgressCancaled());

                throw;
            }
            finally
            {
                zf.SaveProgress -= evtHandlerProgress;

                // The queue is emptied even on failure, so the caller must queue the edits again.
                this.CancelUpdate();

                transfer.Args.OnProcessUpdate(new APUProgressComplete());
            }
        }

        /// <summary>
        /// Drops the pending edits only. Removals already applied to the ZipFile by a failed commit
        /// stay in it.
        /// </summary>
        public void CancelUpdate()
        {
            updateQueue.Clear();
        }

        #endregion
    }
}
