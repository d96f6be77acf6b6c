/*
 * Keeps one Visual as its visual child. The setter swaps that child in the visual tree, and the
 * two overrides report it, so WPF renders it.
 */
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

namespace ZipItLite
{
    /// <summary>
    /// An element that shows a Visual, such as a HostVisual, as its only child.
    /// </summary>
    [ContentProperty("Child")]
    public class VisualWrapper : FrameworkElement
    {
        private Visual _child;

        public Visual Child
        {
            get { return _child; }
            set
            {
                // The old child must leave the visual tree first, because a visual can have only
                // one parent.
                if (_child != null)
                    RemoveVisualChild(_child);
                _child = value;
                if (_child != null)
                    AddVisualChild(_child);
            }
        }

        protected override int VisualChildrenCount
        {
            get { return _child != null ? 1 : 0; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _child;
        }
    }
}
