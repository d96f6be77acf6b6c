using System.Windows;
using ZipItVM.Interfaces;

namespace ZipItLite
{
    /// <summary>
    /// Base of the archive's dialogs: a Window already has the other IModalDialog members.
    /// </summary>
    public class ModalDialog : Window, IModalDialog
    {
        public void SetOwner(IWindow owner)
        {
            Owner = owner as Window;
        }

        public void ForceClose()
        {
            Close();
        }
    }
}
