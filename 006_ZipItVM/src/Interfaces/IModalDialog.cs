/*
 * Abstracts a window that can be shown modally, given an owner and a data context, and closed
 * normally or forcibly.
 */
using System;
using System.Windows;

namespace ZipItVM.Interfaces
{
    public interface IModalDialog : IWindow
    {
        bool? DialogResult { get; set; }

        event EventHandler Closed;

        event RoutedEventHandler Loaded;

        void SetOwner(IWindow owner);

        bool? ShowDialog();
        object DataContext { get; set; }

        void Close();

        void ForceClose();

        bool IsLoaded { get; }
    }
}
