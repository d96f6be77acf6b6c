/*
 * Checks the helpers from CommonUtils: command-line parsing, path cleaning and splitting, finding
 * .mvp files, sorting an observable collection, file associations in the registry, the PathEx path
 * type and a pausable stopwatch. Tests that touch the disk work in a random temp folder, and the
 * registry test uses a made-up extension and ProgId. Both clean up in finally blocks, so a failed
 * assertion still removes what was written.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using CommonUtils;
using Microsoft.Win32;
using Xunit;

namespace ZipIt.Tests
{
    public class CommonUtilsTests
    {
        [Fact]
        public void CommandLineReadsKeysValuesQuotesAndBareKeys()
        {
            // "-a=1" splits at '=', "--name" takes the following quoted value without its quotes,
            // "/flag" and "-last" have no value and read "true", "-b:c:\x" splits at the first
            // colon only, and "stray" follows a key that already has a value, so it is dropped.
            CommandLine cl = new CommandLine(new[] { "-a=1", "--name", "\"x y\"", "/flag", "-b:c:\\x", "stray", "-out", "c:\\dir", "-last" });

            Assert.Equal(new[] { "1" }, cl["a"]);
            Assert.Equal(new[] { "x y" }, cl["name"]);
            Assert.Equal(new[] { "true" }, cl["flag"]);
            Assert.Equal(new[] { "c:\\x" }, cl["b"]);
            Assert.Equal(new[] { "c:\\dir" }, cl["out"]);
            Assert.Equal(new[] { "true" }, cl["last"]);
            Assert.False(cl.HasParemeter("stray"));
        }

        [Fact]
        public void SplitPathAndCleanPath()
        {
            // Forward slashes turn into backslashes, and empty or "." segments and the leading and
            // trailing separators are dropped.
            Assert.Equal("a\\b\\c.txt", FileUtils.CleanPath("/a//b/./c.txt/"));

            string name, extension, root, rootPath, fullPath;
            // The extension is what follows the last dot, so c.tar.gz gives "gz"; rootPath is the
            // folder part with backslashes.
            FileUtils.SplitPath("docs/sub/c.tar.gz", out name, out extension, out root, out rootPath, out fullPath);
            Assert.Equal("c.tar.gz", name);
            Assert.Equal("gz", extension);
            Assert.Equal("docs\\sub", rootPath);
            Assert.Equal("docs\\sub\\c.tar.gz", fullPath);

            string[] names;
            // A doubled backslash mixed with a slash still gives three names and no empty one.
            FileUtils.SplitPath("docs\\\\sub/c.txt", out names);
            Assert.Equal(new[] { "docs", "sub", "c.txt" }, names);
        }

        [Fact]
        public void EnumerateDirectoryFilesFindsMvpFilesInAllFolders()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                Directory.CreateDirectory(Path.Combine(dir, "sub"));
                File.WriteAllText(Path.Combine(dir, "a.mvp"), "a");
                File.WriteAllText(Path.Combine(dir, "sub", "b.mvp"), "b");
                File.WriteAllText(Path.Combine(dir, "c.txt"), "c");

                // c.txt is not listed and b.mvp is found in the subfolder; results are paths, so
                // only file names are compared, after sorting.
                Assert.Equal(new[] { "a.mvp", "b.mvp" },
                    FileUtils.EnumerateDirectoryFiles(dir).Select(Path.GetFileName).OrderBy(n => n));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void SortOrdersItemsAndRaisesReset()
        {
            ObservableCollectionEx<int> items = new ObservableCollectionEx<int> { 3, 1, 2 };
            NotifyCollectionChangedAction? action = null;
            items.CollectionChanged += (o, e) => action = e.Action;

            // Sort raises one Reset event rather than a move per item; action keeps the last event
            // seen.
            items.Sort();

            Assert.Equal(new[] { 1, 2, 3 }, items);
            Assert.Equal(NotifyCollectionChangedAction.Reset, action);
        }

        [Fact]
        public void FileAssociationRoundTrip()
        {
            const string extension = ".ziptest";
            const string progId = "ZipItTest.Archive";
            try
            {
                Assert.False(FileAssociation.IsFilesAssociated(extension, progId));

                // Writes under HKEY_CLASSES_ROOT, so the test needs rights there; the icon value
                // is the quoted path with index 0, and the open command is the path followed by a
                // quoted %1.
                FileAssociation.AssociateFiles(true, extension, "/opt/zipit.exe", progId);
                Assert.True(FileAssociation.IsFilesAssociated(extension, progId));
                using (RegistryKey icon = Registry.ClassesRoot.OpenSubKey(progId + "\\DefaultIcon"))
                {
                    Assert.Equal("\"/opt/zipit.exe\",0", icon.GetValue(null));
                }
                using (RegistryKey command = Registry.ClassesRoot.OpenSubKey(progId + "\\shell\\open\\command"))
                {
                    Assert.Equal("/opt/zipit.exe \"%1\"", command.GetValue(null));
                }

                FileAssociation.AssociateFiles(false, extension, "/opt/zipit.exe", progId);
                Assert.False(FileAssociation.IsFilesAssociated(extension, progId));
            }
            finally
            {
                // Passing false keeps DeleteSubKeyTree from throwing when a key was never made.
                Registry.ClassesRoot.DeleteSubKeyTree(extension, false);
                Registry.ClassesRoot.DeleteSubKeyTree(progId, false);
            }
        }

        [Fact]
        public void PathExKeepsTheMachineRoot()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string file = Path.Combine(dir, "a.zip");
            try
            {
                Directory.CreateDirectory(dir);
                File.WriteAllText(file, "x");

                // An absolute file path keeps its drive root, so FullPathWithRoot and PathWithRoot
                // point at the real file and folder.
                PathEx path = new PathEx(file);

                Assert.True(File.Exists(path.FullPathWithRoot));
                Assert.True(Directory.Exists(path.PathWithRoot));
                Assert.Equal(Path.GetFullPath(dir), Path.GetFullPath(path.PathWithRoot));
                Assert.Equal("a.zip", path.Name);
                Assert.Equal("zip", path.Extension);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void PathExArchivePathsHaveNoRootAndSplitLowered()
        {
            // A relative archive path has an empty Root; Path keeps the case, while the Low forms
            // and SplitPathLow are lowercased.
            PathEx path = new PathEx("Docs\\Sub\\A.TXT");

            Assert.Equal(string.Empty, path.Root);
            Assert.Equal("Docs\\Sub", path.Path);
            Assert.Equal("docs\\sub\\a.txt", path.FullPathLow);
            Assert.Equal(new[] { "docs", "sub", "a.txt" }, path.SplitPathLow);
            Assert.Equal("Docs\\Sub", path.ConcatLevels(1));

            // After Clear on the original, the copy still holds the full path, so Copy does not
            // share state with the source.
            PathEx copy = new PathEx();
            copy.Copy(path);
            path.Clear();
            Assert.Equal("Docs\\Sub\\A.TXT", copy.FullPath);
            Assert.Equal(string.Empty, path.FullPath);
        }

        [Fact]
        public void PathExRelativeToKeepsTheDroppedFolderName()
        {
            // The dropped folder is Docs; the result starts at that folder name as written in the
            // file path, "docs", followed by the subfolders, without the file name.
            PathEx dropped = new PathEx("/data/x/Docs");

            Assert.Equal("docs\\sub", new PathEx("/data/x/docs/sub/b.txt").RelativeTo(dropped, true, true));
            Assert.Equal(string.Empty, new PathEx("/data/x/a.txt").RelativeTo(new PathEx("/data/x/a.txt"), true, true));
            // case counts without ignoreCase, and a path outside the folder keeps its own folders
            Assert.Equal("data\\x\\docs\\sub", new PathEx("/data/x/docs/sub/b.txt").RelativeTo(new PathEx("/data/X/y"), false, true));
            // With the last argument false, the dropped folder's own name is left out and only
            // "sub" remains.
            Assert.Equal("sub", new PathEx("/data/x/docs/sub/b.txt").RelativeTo(new PathEx("/data/x/docs"), true, false));
        }

        [Fact]
        public void StopwatchExDoesNotCountPausedTime()
        {
            StopwatchEx watch = new StopwatchEx();
            // Pause freezes ElapsedMilliseconds through the 300 ms sleep; about 100 ms of running
            // time remains, and the 90 to 290 range allows for scheduler delays.
            watch.Start();
            Thread.Sleep(50);
            watch.Pause();
            long paused = watch.ElapsedMilliseconds;
            Thread.Sleep(300);
            Assert.Equal(paused, watch.ElapsedMilliseconds);
            watch.Resume();
            Thread.Sleep(50);
            watch.Stop();
            Assert.InRange(watch.ElapsedMilliseconds, 90, 290);

            // Start after Stop begins from zero rather than carrying on from the earlier total.
            watch.Start();
            Assert.InRange(watch.ElapsedMilliseconds, 0, 40);
        }
    }
}
