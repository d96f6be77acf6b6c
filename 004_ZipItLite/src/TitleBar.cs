using System.Windows.Controls;

namespace ZipItLite
{
    /// <summary>
    /// The title of a borderless window; its mouse events move and maximize the window.
    /// </summary>
    public class TitleBar : Label
    {
    }
}
