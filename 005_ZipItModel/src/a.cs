using System.Globalization;

namespace ZipItModel
{
    /// <summary>
    /// STAND-IN for the program's hidden string table, which is missing. It decodes nothing:
    /// every id comes back as its own number's text, e.g. "-510520650".
    /// </summary>
    internal static class a
    {
        internal static string ac(int id)
        {
            return id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
