using System.Windows.Controls;

namespace Controls
{
    /// <summary>
    /// The archive tree; several nodes are selected through the view model, not the TreeView.
    /// </summary>
    public class TreeViewEx : TreeView
    {
    }
}
