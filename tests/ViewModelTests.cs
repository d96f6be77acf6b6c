/*
 * Tests check the progress view models and the object storage service against a small temporary
 * archive from the base class. The Extract helper opens that archive, feeds every progress update
 * into a fresh view model, and writes the output into an "out" folder under dir. The tests then
 * assert on the texts and numbers left behind. Another test extracts one entry into a memory
 * stream, and the last checks lookup by name and type in the storage service.
 */
using System.IO;
using System.Threading;
using Xunit;
using ZipItModel;
using ZipItModel.Archive;
using ZipItVM;
using ZipItVM.Implementaion;

namespace ZipIt.Tests
{
    public class ViewModelTests : TempArchive
    {
        /// <summary>
        /// Returns the view model once Extract returns, so its values reflect the whole run;
        /// passwords the archive asks for come from EnterThePassword.
        /// </summary>
        private ArchiveProgressVM Extract(CancellationToken token)
        {
            IArchive archive = Open(MakeArchive());
            ArchiveProgressVM progress = new ArchiveProgressVM();
            // Reset before the run so assertions see only values set by this extraction.
            progress.Clear();
            archive.Extract(new ArchiveExtractArgs
            {
                Path = Path.Combine(dir, "out"),
                Token = token,
                OnProcessUpdate = p => p.UpdateArchiveProgress(progress),
                OnPassword = EnterThePassword
            });
            return progress;
        }

        [Fact]
        public void ProgressDialogTextsAfterAnExtraction()
        {
            ArchiveProgressVM progress = Extract(CancellationToken.None);

            Assert.True(progress.IsExtracting);
            Assert.Equal("Successfully finished extraction", progress.ProcessTypeDesc);
            Assert.Equal("3/3", progress.FileNumberProgressDesc);
            Assert.Equal(1f, progress.ArchiveProgressPercent);
            Assert.Equal(1f, progress.FileProgressPercent);
            Assert.Equal(12, progress.ArchiveSize);
        }

        [Fact]
        public void ProgressDialogTextsAfterACancel()
        {
            CancellationTokenSource cancel = new CancellationTokenSource();
            // The token is already cancelled when extraction starts, so the run should end
            // canceled and complete, below full progress, with docs/a.txt never written.
            cancel.Cancel();

            ArchiveProgressVM progress = Extract(cancel.Token);

            Assert.True(progress.IsCanceled);
            Assert.True(progress.IsComplete);
            Assert.Equal("Canceled in the middle of archive \r\nextraction", progress.ProcessTypeDesc);
            Assert.True(progress.ArchiveProgressPercent < 1f);
            Assert.False(File.Exists(Path.Combine(dir, "out", "docs", "a.txt")));
        }

        [Fact]
        public void EntryProgressOfOneFileExtractedToAStream()
        {
            IArchive archive = Open(MakeArchive());
            ArchiveProgressEntryVM progress = new ArchiveProgressEntryVM();
            progress.Clear();
            // Start and Stop bracket the single-entry extraction; the password is passed directly
            // here rather than through a callback.
            progress.Start();

            archive.ExtractEntry(new ArchiveEntryExtractArgs
            {
                Entry = Entry(archive, "secret.txt"),
                OutputStream = new MemoryStream(),
                Password = "pw",
                OnProcessUpdate = p => p.UpdateArchiveProgressEntry(progress)
            });
            progress.Stop();

            Assert.Equal("secret.txt", progress.FileName);
            Assert.Equal(6, progress.FileSize);
            Assert.Equal(6, progress.TotalProgress);
            Assert.Equal(1f, progress.FileProgressPercent);
            Assert.Equal(1, progress.FileNumberProgress);
        }

        [Fact]
        public void ObjectStorageLooksUpByNameAndType()
        {
            ObjectStorageService storage = new ObjectStorageService();
            storage.AddInstance("Main", "window");

            Assert.Equal("window", storage.GetInstance<string>("Main"));
            // Lookup needs both name and type to match, so a string stored under "Main" is not
            // returned as ArchiveProgressVM.
            Assert.Null(storage.GetInstance<ArchiveProgressVM>("Main"));
            Assert.Null(storage.GetInstance<string>("Other"));
            // Asking as object succeeds, so a stored instance matches a base type.
            Assert.True(storage.HasInstance<object>("Main"));
            Assert.False(storage.HasInstance<ArchiveProgressVM>("Main"));
            // A name already registered cannot be added again.
            Assert.Throws<System.ArgumentException>(() => storage.AddInstance("Main", "again"));

            // Removal with a non-matching type leaves the string under "Main" in place.
            storage.RemoveInstance<ArchiveProgressVM>("Main");
            Assert.True(storage.HasInstance<string>("Main"));
            storage.RemoveInstance<string>("Main");
            Assert.False(storage.HasInstance<string>("Main"));
        }
    }
}
