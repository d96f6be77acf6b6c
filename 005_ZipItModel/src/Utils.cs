/*
 * Deletes every file directly inside the configured temp directory, leaving subfolders in place.
 */
using System.IO;
using System.Windows;
using System.Drawing.Imaging;

using ZipItModel.Archive;
using IWshRuntimeLibrary;
using System.Windows.Forms;

namespace ZipItModel
{
    public static class Utils
    {
        public static void CleanTempDirectory()
        {
            string[] Files = Directory.GetFiles(Settings.TempDir);
            foreach (string File in Files)
            {
                // Each file is deleted separately, so one failure shows a message and the loop
                // moves on; several failures mean several messages.
                try
                {
                    System.IO.File.Delete(File);
                }
                catch
                {
                    System.Windows.Forms.MessageBox.Show(ZipItModel.Resources.Strings.MsgTempDirCleanUpFailed);
                }
            }
        }
    }
}
