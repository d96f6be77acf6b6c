/*
 * Holds the names that key views. HelpWindow and MainWindow look up windows kept in the object
 * storage service. MessageBox and RegisterMessageBox pick named dialog registrations in the Unity
 * container.
 */
namespace ZipItVM.Implementation
{
    public static class SLConstants
    {		
		#region Views

        public static string MainWindow = "MainWindow";
        public static string HelpWindow = "HelpWindow";
		public static string OverwriteDlg = "OverwriteDlg";
		public static string ProgressDlg = "ProgressDlg";
		public static string ProgressEntryDlg = "ProgressEntryDlg";
		public static string PasswordDlg = "PasswordDlg";
		public static string MessageDlg = "MessageDlg";
		public static string MessageBox = "MessageBox";
		public static string RegisterMessageBox = "RegisterMessageBox";

        #endregion
    }
}
