/*
 * Exercises the archive jobs behind IArchive. Each test builds the same small zip with
 * MakeArchive, reopens it with Open, then lists, extracts, updates, removes, packs as a
 * self-extractor or flattens. It checks the files left on disk and the values the archive wrote
 * into a Progress. Callbacks on the argument objects answer the password and overwrite questions
 * the archive raises, so each test drives one choice. xUnit makes a new class instance per test
 * and disposes it afterwards, so every test works in its own temp folder, and that folder is
 * deleted with all its content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;
using Xunit;
using ZipItModel;
using ZipItModel.Archive;

namespace ZipIt.Tests
{
    /// <summary>
    /// A temp folder and a test archive made in it through ArchiveFactory.CreateArchive().
    /// </summary>
    public abstract class TempArchive : IDisposable
    {
        /// <summary>
        /// A random name under the temp path keeps parallel or repeated runs from sharing files.
        /// </summary>
        protected readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        protected TempArchive()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // Recursive delete removes the sources, the archives and any extracted output
            // together.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Writes text into dir\src\name and returns the full path, which callers pass to AddEntry
        /// as the file to pack; a second call with the same name overwrites it.
        /// </summary>
        protected string Source(string name, string text)
        {
            string file = Path.Combine(dir, "src", name);
            // dir\src does not exist before the first call; CreateDirectory does nothing when it
            // already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
            return file;
        }

        /// <summary>
        /// docs\a.txt in clear, secret.txt and docs\key.txt under the password "pw".
        /// </summary>
        protected string MakeArchive()
        {
            // The archive is always test.zip, so later code can reopen it by this path.
            string zip = Path.Combine(dir, "test.zip");
            IArchive archive = ArchiveFactory.CreateArchive();
            // Writing follows Create, BeginUpdate, AddEntry, CommitUpdate, Close; the update tests
            // below keep the same order on an opened archive.
            archive.Create(zip);
            archive.BeginUpdate();
            // The second argument is the folder inside the archive (empty puts the file at the
            // root) and the third is the password, null for none. Contents are 5 + 6 + 1 = 12
            // bytes, the ArchiveSize the extraction test expects.
            archive.AddEntry(Source("a.txt", "hello"), "docs", null);
            archive.AddEntry(Source("secret.txt", "hidden"), string.Empty, "pw");
            archive.AddEntry(Source("key.txt", "k"), "docs", "pw");
            archive.CommitUpdate(new ArchiveComminArgs { OnProcessUpdate = p => { } });
            archive.Close();
            return zip;
        }

        protected static IArchive Open(string zip)
        {
            IArchive archive = ArchiveFactory.CreateArchive();
            // A default CancellationToken can never be cancelled, so opening always runs to the
            // end.
            archive.Open(zip, p => { }, default(System.Threading.CancellationToken));
            return archive;
        }

        /// <summary>
        /// Answers a password prompt with the test archive's password.
        /// </summary>
        protected static void EnterThePassword(ArchivePasswordArgs e)
        {
            // Same password MakeArchive used for secret.txt and docs\key.txt.
            e.Password = "pw";
            e.Action = ArchivePasswordAction.EnterPassword;
        }

        protected static IArchiveEntry Entry(IArchive archive, string fullPath)
        {
            // Single throws when no entry or more than one matches, so a wrong path fails the test
            // at once; FullPath uses backslashes.
            return archive.GetEntries().Single(e => e.FullPath == fullPath);
        }
    }

    /// <summary>
    /// The archive jobs through ArchiveFactory.CreateArchive(), on files made in a temp folder.
    /// </summary>
    public class ArchiveTests : TempArchive
    {
        /// <summary>
        /// Default extraction settings: progress goes into the given Progress, and every password
        /// prompt answers Skip, so encrypted entries are left out unless a test sets its own
        /// OnPassword.
        /// </summary>
        private ArchiveExtractArgs ExtractArgs(string path, Progress progress)
        {
            return new ArchiveExtractArgs
            {
                Path = path,
                OnProcessUpdate = p => p.UpdateArchiveProgress(progress),
                OnPassword = e => e.Action = ArchivePasswordAction.Skip
            };
        }

        [Fact]
        public void CreateAddCommitThenOpenListsTheEntries()
        {
            IArchive archive = Open(MakeArchive());

            // Sorted by FullPath the order is docs\a.txt, docs\key.txt, secret.txt, so entries[0]
            // is the clear "hello" file of 5 bytes and the IsEncrypted list reads false, true,
            // true.
            List<IArchiveEntry> entries = archive.GetEntries().OrderBy(e => e.FullPath).ToList();
            Assert.Equal(new[] { "docs\\a.txt", "docs\\key.txt", "secret.txt" }, entries.Select(e => e.FullPath));
            Assert.Equal("docs", entries[0].Path);
            Assert.Equal("a.txt", entries[0].Name);
            Assert.Equal("txt", entries[0].Extension);
            Assert.Equal(5, entries[0].Size);
            Assert.Equal(new[] { false, true, true }, entries.Select(e => e.IsEncrypted));
            // archive.Path is the folder that holds the zip; GetFullPath evens out separator and
            // trailing-slash differences.
            Assert.Equal(Path.GetFullPath(dir), Path.GetFullPath(archive.Path.PathWithRoot));

            // A second update on the opened archive adds names with spaces, parentheses, a hyphen
            // and a non-ASCII letter in a folder with a space.
            archive.BeginUpdate();
            archive.AddEntry(Source("My Report (final).docx", "r"), "my docs", null);
            archive.AddEntry(Source("budget-2024 café.txt", "b"), "my docs", null);
            archive.CommitUpdate(new ArchiveComminArgs { OnProcessUpdate = p => { } });
            archive.Close();
            // Reopening reads the names back from the file, not from what this object still holds.
            archive = Open(Path.Combine(dir, "test.zip"));
            IArchiveEntry report = Entry(archive, "my docs\\My Report (final).docx");
            Assert.Equal("my docs", report.Path);
            Assert.Equal("My Report (final).docx", report.Name);
            Assert.Equal("budget-2024 café.txt", Entry(archive, "my docs\\budget-2024 café.txt").Name);
            archive.Close();
        }

        [Fact]
        public void ExtractAllReportsProgress()
        {
            IArchive archive = Open(MakeArchive());
            string output = Path.Combine(dir, "out");
            Progress progress = new Progress();
            ArchiveExtractArgs args = ExtractArgs(output, progress);
            args.OnPassword = EnterThePassword;

            archive.Extract(args);

            Assert.Equal("hello", File.ReadAllText(Path.Combine(output, "docs", "a.txt")));
            Assert.Equal("hidden", File.ReadAllText(Path.Combine(output, "secret.txt")));
            Assert.Equal("k", File.ReadAllText(Path.Combine(output, "docs", "key.txt")));
            Assert.Equal(ArchiveProgressType.Extraction, progress.ProcessType);
            // 12 is the sum of the three entry sizes and 3 the entry count, since the password
            // handler lets the encrypted entries through.
            Assert.Equal(12, progress.ArchiveSize);
            Assert.Equal(12, progress.ArchiveProgress);
            Assert.Equal(3, progress.FileNumber);
            Assert.Equal(3, progress.FileNumberProgress);
            Assert.True(progress.IsStarted);
            Assert.True(progress.IsComplete);
            Assert.False(progress.IsCanceled);
        }

        [Fact]
        public void ExistingFilesAreSkippedOverwrittenOrCancelled()
        {
            IArchive archive = Open(MakeArchive());
            string output = Path.Combine(dir, "out");
            string file = Path.Combine(output, "docs", "a.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Only docs\a.txt is extracted, so exactly one overwrite question comes up per pass.
            List<IArchiveEntry> entries = new List<IArchiveEntry> { Entry(archive, "docs\\a.txt") };

            foreach (ArchiveOverwriteAction action in new[] { ArchiveOverwriteAction.Cancel, ArchiveOverwriteAction.Skip, ArchiveOverwriteAction.Yes })
            {
                // Rewritten each pass so every action meets the same 4-byte "mine" file, whatever
                // the previous pass left.
                File.WriteAllText(file, "mine");
                Progress progress = new Progress();
                ArchiveExtractArgs args = ExtractArgs(output, progress);
                args.Entries = entries;
                ArchiveOverwriteArgs asked = null;
                args.OnOverwrite = e =>
                {
                    asked = e;
                    e.Action = action;
                };

                archive.Extract(args);

                // The question names the file with a forward slash, unlike FullPath; SizeNew 5 is
                // "hello" and SizeOver 4 is "mine".
                Assert.Equal("docs/a.txt", asked.FileName);
                Assert.Equal(5, asked.SizeNew);
                Assert.Equal(4, asked.SizeOver);
                Assert.Equal(action == ArchiveOverwriteAction.Yes ? "hello" : "mine", File.ReadAllText(file));
                // Only Cancel marks the run as cancelled, yet every pass still ends with
                // IsComplete set.
                Assert.Equal(action == ArchiveOverwriteAction.Cancel, progress.IsCanceled);
                Assert.True(progress.IsComplete);
            }
        }

        [Fact]
        public void ExtractAfterACancelledOneWritesTheFiles()
        {
            IArchive archive = Open(MakeArchive());
            List<IArchiveEntry> entries = new List<IArchiveEntry> { Entry(archive, "docs\\a.txt") };
            System.Threading.CancellationTokenSource cancel = new System.Threading.CancellationTokenSource();
            // The token is already cancelled before Extract starts, so the first run ends
            // cancelled right away.
            cancel.Cancel();
            Progress progress = new Progress();
            ArchiveExtractArgs args = ExtractArgs(Path.Combine(dir, "canceled"), progress);
            args.Token = cancel.Token;
            archive.Extract(args);
            Assert.True(progress.IsCanceled);

            string output = Path.Combine(dir, "out");
            // The same archive object runs again with fresh arguments and no token; the file must
            // be written, so a cancelled run must not block later ones.
            args = ExtractArgs(output, new Progress());
            args.Entries = entries;
            archive.Extract(args);

            Assert.Equal("hello", File.ReadAllText(Path.Combine(output, "docs", "a.txt")));
        }

        [Fact]
        public void ToAllAnswersAreAskedOnce()
        {
            IArchive archive = Open(MakeArchive());
            string output = Path.Combine(dir, "out");
            Directory.CreateDirectory(Path.Combine(output, "docs"));
            File.WriteAllText(Path.Combine(output, "docs", "a.txt"), "mine");
            File.WriteAllText(Path.Combine(output, "docs", "key.txt"), "mine");
            ArchiveExtractArgs args = ExtractArgs(output, new Progress());
            args.Entries = new List<IArchiveEntry> { Entry(archive, "docs\\a.txt"), Entry(archive, "docs\\key.txt") };
            args.OnPassword = EnterThePassword;
            int asked = 0;
            // Both files already exist; answering YesToAll on the first question also covers
            // key.txt, so the handler runs once.
            args.OnOverwrite = e =>
            {
                asked++;
                e.Action = ArchiveOverwriteAction.YesToAll;
            };

            archive.Extract(args);

            Assert.Equal(1, asked);
            Assert.Equal("hello", File.ReadAllText(Path.Combine(output, "docs", "a.txt")));
            Assert.Equal("k", File.ReadAllText(Path.Combine(output, "docs", "key.txt")));
        }

        [Fact]
        public void WrongPasswordIsReportedAndStopsTheExtraction()
        {
            IArchive archive = Open(MakeArchive());
            string output = Path.Combine(dir, "out");
            Progress progress = new Progress();
            ArchiveExtractArgs args = ExtractArgs(output, progress);
            // secret.txt comes first, so the wrong password stops the run before docs\a.txt; the
            // report names the entry without a folder.
            args.Entries = new List<IArchiveEntry> { Entry(archive, "secret.txt"), Entry(archive, "docs\\a.txt") };
            args.OnPassword = e =>
            {
                e.Password = "nope";
                e.Action = ArchivePasswordAction.EnterPassword;
            };
            string wrong = null;
            args.OnPasswordWrong = e => wrong = e.FileName;

            archive.Extract(args);

            Assert.Equal("secret.txt", wrong);
            Assert.True(progress.IsCanceled);
            Assert.False(File.Exists(Path.Combine(output, "docs", "a.txt")));
        }

        [Fact]
        public void SkipAllSkipsEveryEncryptedEntryAfterOneQuestion()
        {
            IArchive archive = Open(MakeArchive());
            string output = Path.Combine(dir, "out");
            Progress progress = new Progress();
            ArchiveExtractArgs args = ExtractArgs(output, progress);
            int asked = 0;
            // SkipAll on the first prompt covers the second encrypted entry too, while the clear
            // docs\a.txt is still extracted and progress still reaches ArchiveSize.
            args.OnPassword = e =>
            {
                asked++;
                e.Action = ArchivePasswordAction.SkipAll;
            };

            archive.Extract(args);

            Assert.Equal(1, asked);
            Assert.True(File.Exists(Path.Combine(output, "docs", "a.txt")));
            Assert.False(File.Exists(Path.Combine(output, "secret.txt")));
            Assert.False(File.Exists(Path.Combine(output, "docs", "key.txt")));
            Assert.Equal(progress.ArchiveSize, progress.ArchiveProgress);
            Assert.False(progress.IsCanceled);
        }

        [Fact]
        public void ExtractEntryAsksForThePasswordAndKeepsIt()
        {
            IArchive archive = Open(MakeArchive());
            MemoryStream stream = new MemoryStream();
            ArchiveEntryExtractArgs args = new ArchiveEntryExtractArgs
            {
                Entry = Entry(archive, "secret.txt"),
                OutputStream = stream,
                OnProcessUpdate = p => { },
                OnPassword = EnterThePassword
            };

            // ExtractEntry writes one entry into the caller's stream and keeps the entered
            // password in args.Password.
            archive.ExtractEntry(args);

            Assert.Equal("hidden", System.Text.Encoding.UTF8.GetString(stream.ToArray()));
            Assert.Equal("pw", args.Password);
        }

        [Fact]
        public void RemovedEntryIsGoneAfterCommit()
        {
            string zip = MakeArchive();
            IArchive archive = Open(zip);
            archive.BeginUpdate();
            archive.RemoveEntry(Entry(archive, "docs\\a.txt"));
            Progress progress = new Progress();
            // Progress is collected so the test can see the removal commit reaching IsComplete.
            archive.CommitUpdate(new ArchiveComminArgs { OnProcessUpdate = p => p.UpdateArchiveProgress(progress) });
            archive.Close();

            Assert.True(progress.IsComplete);
            Assert.Equal(new[] { "docs\\key.txt", "secret.txt" }, Open(zip).GetEntries().Select(e => e.FullPath).OrderBy(n => n));
        }

        [Fact]
        public void CommitReportsProgressAndACancelLeavesTheArchive()
        {
            string zip = MakeArchive();
            IArchive archive = Open(zip);
            archive.BeginUpdate();
            // "twelve bytes" is 12 characters; with three existing entries FileNumber becomes 4,
            // and ArchiveSize counts more than the new file alone.
            archive.AddEntry(Source("new.txt", "twelve bytes"), "docs", null);
            Progress progress = new Progress();
            archive.CommitUpdate(new ArchiveComminArgs { OnProcessUpdate = p => p.UpdateArchiveProgress(progress) });
            archive.Close();

            Assert.Equal(ArchiveProgressType.Compression, progress.ProcessType);
            Assert.Equal(4, progress.FileNumber);
            Assert.Equal(4, progress.FileNumberProgress);
            Assert.True(progress.ArchiveSize > 12);
            Assert.Equal(progress.ArchiveSize, progress.ArchiveProgress);
            Assert.True(progress.IsComplete);
            Assert.False(progress.IsCanceled);

            archive = Open(zip);
            archive.BeginUpdate();
            archive.RemoveEntry(Entry(archive, "docs\\new.txt"));
            progress = new Progress();
            System.Threading.CancellationTokenSource cancel = new System.Threading.CancellationTokenSource();
            cancel.Cancel();
            // A commit whose token is already cancelled ends cancelled and complete, and the
            // reopened archive still has 4 entries, so the removal was not written.
            archive.CommitUpdate(new ArchiveComminArgs { OnProcessUpdate = p => p.UpdateArchiveProgress(progress), Token = cancel.Token });
            archive.Close();

            Assert.True(progress.IsCanceled);
            Assert.True(progress.IsComplete);
            Assert.Equal(4, Open(zip).GetEntries().Count);
        }

        [Fact]
        public void SelfExtractorHoldsTheEntries()
        {
            IArchive archive = Open(MakeArchive());
            string exe = Path.Combine(dir, "test.exe");

            // Called without BeginUpdate; with SFX set the entries are written to the exe at
            // SFXPath.
            archive.CommitUpdate(new ArchiveComminArgs
            {
                OnProcessUpdate = p => { },
                SFX = true,
                SFXPath = exe,
                SFXTitle = "Unregistered",
                SFXCopyright = "c",
                SFXProductName = "ZipIt",
                SFXProductVersion = "1.0.0.0"
            });
            archive.Close();

            // The exe is read with DotNetZip directly, whose entry names use forward slashes.
            using (ZipFile zf = ZipFile.Read(exe))
            {
                Assert.Equal(new[] { "docs/a.txt", "docs/key.txt", "secret.txt" }, zf.EntryFileNames.OrderBy(n => n));
            }
        }

        [Fact]
        public void BestCompressionIsSmallerThanStore()
        {
            // 18 characters times 5000 gives 90000 characters of highly repetitive text.
            string text = string.Concat(Enumerable.Repeat("compressible text ", 5000));
            Func<Compression, long> pack = level =>
            {
                string zip = Path.Combine(dir, level + ".zip");
                IArchive archive = ArchiveFactory.CreateArchive();
                archive.Create(zip);
                // Set before BeginUpdate; each level writes its own zip named after the enum
                // value, e.g. Store.zip.
                archive.SetCompressionLevel(level);
                archive.BeginUpdate();
                archive.AddEntry(Source("big.txt", text), string.Empty, null);
                archive.CommitUpdate(new ArchiveComminArgs { OnProcessUpdate = p => { } });
                archive.Close();
                return new FileInfo(zip).Length;
            };

            // Store keeps the bytes as they are, so headers make the zip bigger than the text;
            // Best must get below 90000 / 20 = 4500 bytes.
            Assert.True(pack(Compression.Store) > text.Length);
            Assert.True(pack(Compression.Best) < text.Length / 20);
        }

        [Fact]
        public void MoveFilesToRootFlattensAndRenamesOnClash()
        {
            IArchive archive = Open(MakeArchive());
            string output = Path.Combine(dir, "out");
            Directory.CreateDirectory(output);
            File.WriteAllText(Path.Combine(output, "a.txt"), "mine");
            // Default arguments skip the encrypted entries, so only docs\a.txt lands, next to an
            // existing a.txt holding "mine".
            archive.Extract(ExtractArgs(output, new Progress()));
            bool rename = true;

            // With rename set, the moved docs\a.txt clashes with a.txt and becomes "a (1).txt",
            // and the emptied docs folder goes away.
            archive.MoveFilesToRoot(output, ref rename);

            Assert.Equal("mine", File.ReadAllText(Path.Combine(output, "a.txt")));
            Assert.Equal("hello", File.ReadAllText(Path.Combine(output, "a (1).txt")));
            Assert.False(Directory.Exists(Path.Combine(output, "docs")));
        }
    }

    /// <summary>
    /// Plain auto-properties, so a test can read the last values the archive wrote through
    /// UpdateArchiveProgress.
    /// </summary>
    internal class Progress : IArchiveProgress
    {
        public ArchiveProgressType ProcessType { get; set; }
        public string FileName { get; set; }
        public long FileSize { get; set; }
        public long FileProgress { get; set; }
        public int FileNumber { get; set; }
        public int FileNumberProgress { get; set; }
        public long ArchiveSize { get; set; }
        public long ArchiveProgress { get; set; }
        public bool IsStarted { get; set; }
        public bool IsCanceled { get; set; }
        public bool IsComplete { get; set; }
    }
}
