/*
 * Contract for showing a modal dialog bound to a view model, with optional load and close
 * callbacks and an owner window.
 */
using System;

namespace ZipItVM.Interfaces
{
    public interface IModalDialogService
    {
        void ShowDialog<TViewModel>(IModalDialog view, TViewModel viewModel, Action<TViewModel> onDialogLoaded,
            Action<TViewModel> onDialogClose, IWindow owner = null);

        void ShowDialog<TViewModel>(IModalDialog view, TViewModel viewModel, IWindow owner = null);
    }
}
