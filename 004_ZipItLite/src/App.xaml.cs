/*
 * Startup fills the shared Unity container before any window exists. It registers one storage
 * object and the dialog service, and registers each dialog type under its own name as an
 * IModalDialog. It then seeds blank icons, then creates the main window and records it in storage.
 * Only after the window is shown is the first argument opened as an archive.
 */
using System.Drawing;
using System.Windows;
using Unity;
using ZipItModel.IconManager;
using ZipItVM.Implementaion;
using ZipItVM.Implementation;
using ZipItVM.Interfaces;

namespace ZipItLite
{
    /// <summary>
    /// Registers the services and dialogs, then shows the main window; a file path argument (the
    /// .zip association runs exe "%1") opens that archive.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            IUnityContainer container = ServiceLocator.Instance.Container;
            // RegisterInstance keeps this one object, so every resolve of IObjectStorageService
            // returns it; the main window is stored in it below.
            container.RegisterInstance<IObjectStorageService>(new ObjectStorageService());
            container.RegisterType<IModalDialogService, ModalDialogService>();
            // All dialogs map to the one interface IModalDialog, so only these names tell them
            // apart when they are resolved. Without a lifetime, each resolve creates a new window.
            container.RegisterType<IModalDialog, MessageBox>(SLConstants.MessageBox);
            container.RegisterType<IModalDialog, RegisterMessageBox>(SLConstants.RegisterMessageBox);
            container.RegisterType<IModalDialog, ProgressDlg>(SLConstants.ProgressDlg);
            container.RegisterType<IModalDialog, ProgressEntryDlg>(SLConstants.ProgressEntryDlg);
            container.RegisterType<IModalDialog, OverwriteDlg>(SLConstants.OverwriteDlg);
            container.RegisterType<IModalDialog, PasswordDlg>(SLConstants.PasswordDlg);
            container.RegisterType<IModalDialog, MessageDlg>(SLConstants.MessageDlg);

            // Blank default icons, where the icon lookups fall back.
            IconManager.Instance.AddBitmap(string.Empty, new Bitmap(16, 16));
            IconManager.Instance.AddBitmapLarge(string.Empty, new Bitmap(32, 32));

            MainWindow window = new MainWindow();
            // Stored under SLConstants.MainWindow so the window can be fetched from the storage
            // service by that name.
            ServiceLocator.Instance.GetInstance<IObjectStorageService>().AddInstance(SLConstants.MainWindow, window);
            MainWindow = window;
            window.Show();

            // Only Args[0] is used. Any further arguments are ignored.
            if (e.Args.Length > 0)
            {
                window.VM.OpenArchive(e.Args[0]);
            }
        }
    }
}
