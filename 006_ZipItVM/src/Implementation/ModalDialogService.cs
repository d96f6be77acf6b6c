/*
 * Shows a modal dialog view bound to a view model. It can run callbacks with that same view model
 * when the view loads and when it closes.
 */
using System;
using ZipItVM.Interfaces;

namespace ZipItVM.Implementation
{
	public class ModalDialogService : IModalDialogService
	{
		public void ShowDialog<TDialogViewModel>(IModalDialog view, TDialogViewModel viewModel,
				Action<TDialogViewModel> onDialogLoaded, Action<TDialogViewModel> onDialogClose,
				IWindow owner = null)
		{
			view.DataContext = viewModel;

			// A null callback is skipped, so no handler is attached for it.
			if (onDialogLoaded != null)
				view.Loaded += (o, e) => onDialogLoaded(viewModel);

			if (onDialogClose != null)
				view.Closed += (o, e) => onDialogClose(viewModel);

			view.SetOwner(owner);
			view.ShowDialog();
		}

		public void ShowDialog<TDialogViewModel>(IModalDialog view, TDialogViewModel viewModel, IWindow owner = null)
		{
			// Passes null for both callbacks, so only the data context, the owner and the show
			// call take effect.
			ShowDialog<TDialogViewModel>(view, viewModel, null, null, owner);
		}
	}
}
