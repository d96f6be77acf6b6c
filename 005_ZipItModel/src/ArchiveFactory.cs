using ZipItModel.SharpZLib;

namespace ZipItModel
{
    /// <summary>
    /// Creates the archive implementation the program works with.
    /// </summary>
    public static class ArchiveFactory
    {
        public static IArchive CreateArchive()
        {
            return new DNZArchive();
        }
    }
}
