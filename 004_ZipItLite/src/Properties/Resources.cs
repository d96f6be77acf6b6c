using System.Resources;

namespace ZipItLite.Properties
{
    /// <summary>
    /// The strings of Resources.resx. Written by hand: a class generated at build time is not
    /// seen by the XAML compiler's first pass.
    /// </summary>
    internal static class Resources
    {
        private static readonly ResourceManager resourceManager =
            new ResourceManager("ZipItLite.Properties.Resources", typeof(Resources).Assembly);

        internal static string License
        {
            get { return resourceManager.GetString("License"); }
        }
    }
}
