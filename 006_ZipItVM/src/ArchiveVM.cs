using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Unity;
using CommonUtils;
using EFModelCommon;
using ZipItModel;
using ZipItModel.Archive;
using ZipItModel.IconManager;
using ZipItVM.Implementation;
using ZipItVM.Interfaces;

namespace ZipItVM
{
	/// <summary>
	/// View model of an archive. Exposes the archive entries, pending updates and archive operations to the view
	/// </summary>

	public class ArchiveVM : INotifyPropertyChanged
	{
		public ArchiveVM()
		{
			ArchiveEntryTree = new ObservableCollection<ArchiveEntryTreeVM>();
			_selectedTreeNodes = new List<ArchiveEntryTreeVM>();
			ArchiveProgress = new ArchiveProgressVM();
			ArchiveProgressEntry = new ArchiveProgressEntryVM();
			Password = string.Empty;
			_dispatcher = Dispatcher.CurrentDispatcher;

			UpdateArchiveState();
		}

		public ArchiveVM(OptionsVM options) : this()
		{
			Options = options;
		}

		#region Members

		string _archiveName;

		private Dictionary<string, List<ArchiveUpdate>> _archiveUpdates = new Dictionary<string, List<ArchiveUpdate>>();
		private bool _isSFX = false;
		private string _archiveStateDesc = string .Empty;
		private ArchiveEntryTreeVM _treeRoot;
		private List<ArchiveEntryTreeVM> _selectedTreeNodes;
		private Dispatcher _dispatcher;
		private IModalDialog _progressDialog;
		private CancellationTokenSource _cancelAdding;

		#endregion

		#region Events

		/// <summary>
		/// Event raised when an archive successfully loaded
		/// </summary>
		public event EventHandler ArchiveLoaded;

		/// <summary>
		/// Event raised when an archive failed to load
		/// </summary>
		public event EventHandler ArchiveLoadFailed;

		/// <summary>
		/// Event raised when an archive load was completed (succeeded or failed)
		/// </summary>
		public event EventHandler ArchiveLoadComplete;

		/// <summary>
		/// Event raised when a property in archive changes
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raised every time a property in archive changes
		/// </summary>
		protected virtual void OnPropertyChanged(string propertyName)
		{
			// Derived names are raised only when someone is subscribed. Archive also implies
			// IsLoaded, and Entries implies the tree and IsLoaded.
			if (PropertyChanged == null) return;

			PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

			if (propertyName == PropertyNames.Archive)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(PropertyNames.IsLoaded));
			}
			else if (propertyName == PropertyNames.Entries)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(PropertyNames.ArchiveEntryTree));
				PropertyChanged(this, new PropertyChangedEventArgs(PropertyNames.IsLoaded));
			}
			else if (propertyName == PropertyNames.SFX)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(PropertyNames.ArchiveEntryTree));
			}
		}

		#endregion

		#region Commands

		/// <summary>
		/// Command to create new archive
		/// </summary>
		public ICommand ArchiveCommand
		{
			get { return _archiveCommand ?? (_archiveCommand = new RelayCommand(o => OnArchiveCommand(), CanArchive)); }
		}
		RelayCommand _archiveCommand;

		/// <summary>
		/// When user wants to cancel adding files to archive
		/// </summary>
		public ICommand CancelProgressCommand
		{
			get { return _cancelProgressCommand ?? (_cancelProgressCommand = new RelayCommand(o => OnCancelProgressCommand(o), CanCancelProgress)); }
		}
		RelayCommand _cancelProgressCommand;

		#endregion

		#region Properties

		/// <summary>
		/// Archive object used
		/// </summary>
		public IArchive Archive
		{
			get { return _archive; }
			private set
			{
				_archive = value;
				OnPropertyChanged(PropertyNames.Archive);
			}
		}
		IArchive _archive;

		/// <summary>
		/// Root of tree of files found in archive
		/// </summary>
		public ObservableCollection<ArchiveEntryTreeVM> ArchiveEntryTree
		{
			get { return _archiveEntryTree; }
			private set
			{
				// This is set only from the constructor. The collection is cleared and refilled in
				// place, never replaced, so bindings keep the same instance.
				_archiveEntryTree = value;
				// don't raise property OnProperty because it leads to WPF error when ArchiveEntryTree gets set to a new object
			}
		}
		ObservableCollection<ArchiveEntryTreeVM> _archiveEntryTree;

		/// <summary>
		/// Archive overall options
		/// </summary>
		public OptionsVM Options
		{
			get { return _options; }
			private set
			{
				_options = value;
			}
		}
		OptionsVM _options;

		/// <summary>
		/// Archive progress view model
		/// </summary>
		public ArchiveProgressVM ArchiveProgress
		{
			get { return _archiveProgress; }
			private set
			{
				_archiveProgress = value;
			}
		}
		ArchiveProgressVM _archiveProgress = null;

		/// <summary>
		/// Archive progress entry view model
		/// </summary>
		public ArchiveProgressEntryVM ArchiveProgressEntry
		{
			get { return _archiveProgressEntry; }
			private set
			{
				_archiveProgressEntry = value;
			}
		}
		ArchiveProgressEntryVM _archiveProgressEntry = null;
		
		/// <summary>
		/// Password used for encrypted archives and entries
		/// </summary>
		public string Password
		{
			get { return _password; }
			set
			{
				_password = value;
			}
		}
		string _password = null;

		/// <summary>
		/// True, make SFX archive. False, make standard archive
		/// </summary>
		public bool SFX
		{
			get { return _isSFX; }
			set
			{
				_isSFX = value;
				ChangeRootText();
				OnPropertyChanged(PropertyNames.SFX);
			}
		}

		/// <summary>
		/// Sets the last processed location
		/// </summary>
		public string LastProcessLocation
		{
			get { return _lastProcessLocation; }
			set
			{
				_lastProcessLocation = value;
			}
		}
		string _lastProcessLocation = null;

		/// <summary>
		/// Current archive state
		/// </summary>
		public ArchiveState ArchiveState
		{
			get { return _archiveState; }
			private set
			{
				_archiveState = value;
				OnPropertyChanged(PropertyNames.ArchiveState);
			}
		}
		ArchiveState _archiveState;

		/// <summary>
		/// Returns a human-readable description of the archive and archive updates
		/// </summary>
		public string ArchiveStateDesc
		{
			get { return _archiveStateDesc; }
			private set
			{
				_archiveStateDesc = value;
				OnPropertyChanged(PropertyNames.ArchiveStateDesc);
			}
		}

		/// <summary>
		/// Gets or sets if a cancel have been triggered
		/// </summary>
		public bool IsCancelingProcessingArchive
		{
			get { return _isCancelingProcessingArchive; }
			set
			{
				_isCancelingProcessingArchive = value;
				OnPropertyChanged(PropertyNames.IsCancelingProcessingArchive);
			}
		}
		bool _isCancelingProcessingArchive = false;

		/// <summary>
		/// True while a long running operation is in progress
		/// </summary>
		public bool IsDoingLongOperation
		{
			get { return _isDoingLongOperation; }
			set
			{
				_isDoingLongOperation = value;
				OnPropertyChanged(PropertyNames.IsDoingLongOperation);
			}
		}
		bool _isDoingLongOperation = false;

		/// <summary>
		/// Indicates if archive is loaded
		/// </summary>
		public bool IsLoaded
		{
			get { return (Archive != null); }
		}

		/// <summary>
		/// True if archive can be extracted
		/// </summary>
		public bool CanExtract
		{
			get
			{
				// Extraction needs an opened archive with tracked entries and no pending changes.
				// A newly created empty archive therefore cannot be extracted.
				if (Archive == null) return false;
				if (_archiveUpdates.Count == 0) return false;
				if (UpdatesHasNewFiles()) return false;
				return true;
			}
		}

		/// <summary>
		/// Get the default extraction folder location for the current archive's contents
		/// </summary>
		public string DefaultExtractLocation
		{
			get
			{
				// An empty string means there is no default location.
				if (Archive == null || Archive.Path == null) return string.Empty;
				return Archive.Path.PathWithRoot;
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// Method to to create new archive, good for command handling, also COM handling
		/// </summary>
		/// <param name="fileName">Name of archive</param>
		/// <param name="bContext">True - create archive used as a part of Context Menu, false - create archive when this executes</param>
		public void CreateArchive(string fileName, bool bContext = false)
		{
			try
			{
				if (Archive != null)
					CloseArchive(false);

				Archive = ArchiveFactory.CreateArchive();
				Archive.Create(fileName);

				if (!bContext)
				{
					// The existing root node is reused and renamed, so files added before creation
					// stay under it.
					if (ArchiveEntryTree.Count > 0)
						ArchiveEntryTree[0].SetPath(Archive.Path.Name);
					else
						ArchiveEntryTree.Add(MakeEmpty());
				}
			}
			catch (Exception e)
			{
				CreateArchiveFailed(e);
			}
		}

		/// <summary>
		/// When an archive fails to create properly
		/// </summary>
		private void CreateArchiveFailed(Exception e)
		{
			CloseArchive(true);
			IModalDialog md = ServiceLocator.Instance.Container.Resolve<IModalDialog>(SLConstants.MessageBox);
			MessageBoxVM mdvm = new MessageBoxVM();
			mdvm.Title = "Archive Error";
			mdvm.OKButtonTitle = "OK";
			mdvm.Message = "While creating new archive an error occurred";
			mdvm.Type = MessageBoxType.Error;
			IModalDialogService modalSrv = ServiceLocator.Instance.GetInstance<IModalDialogService>();
			IObjectStorageService os = ServiceLocator.Instance.GetInstance<IObjectStorageService>();
			modalSrv.ShowDialog(md, mdvm, os.GetInstance<IWindow>(SLConstants.MainWindow));
		}

		/// <summary>
		/// Method to open archive, also handles COM execution of ZipIt
		/// </summary>
		/// <param name="fileName">Name of archive</param>
		/// <param name="bContext">True - opened archive is part of Context Menu, false - archive when this executes</param>
		public void OpenArchive(string fileName, bool bContext = false)
		{
			try
			{
				CloseArchive(true);

				if (!File.Exists(fileName))
					return;

				_cancelAdding = new CancellationTokenSource();

				// Archive is assigned from the worker thread, so PropertyChanged for Archive and
				// IsLoaded is raised off the UI thread.
				Task wrkTask1 = new Task(
					delegate
					{
						Archive = ArchiveFactory.CreateArchive();
						Archive.Open(fileName, UpdateProgressStatus, _cancelAdding.Token);
					});
				// This runs only when opening faults. t.Exception is an AggregateException, so
				// OpenError receives the wrapper rather than the inner exception.
				wrkTask1.ContinueWith((t) => { return _dispatcher.Invoke(new Action<Exception>(OpenError), t.Exception); }, TaskContinuationOptions.OnlyOnFaulted);

				if (!bContext)
				{
					// only in a GUI environment
					Task wrkTask2 = wrkTask1.ContinueWith((t) => 
						{ _dispatcher.Invoke(new Action(ArchiveAdded), DispatcherPriority.Loaded); }, TaskContinuationOptions.NotOnFaulted);
					wrkTask2.ContinueWith((t) => { return _dispatcher.Invoke(new Action<Exception>(OpenError), t.Exception); }, TaskContinuationOptions.OnlyOnFaulted);
				}

				IsDoingLongOperation = true;

				// In context mode the open completes on this thread before returning, and no tree
				// is built.
				if (bContext)
					wrkTask1.RunSynchronously();
				else
					wrkTask1.Start();
			}
			catch (Exception e)
			{
				OpenError(e);
			}
		}

		private void OpenError(Exception e)
		{
			IsDoingLongOperation = false;
			OnPropertyChanged(PropertyNames.Entries);

			CloseArchive(true);

			// inform user
			IModalDialog md = ServiceLocator.Instance.Container.Resolve<IModalDialog>(SLConstants.MessageBox);
			MessageBoxVM mdvm = new MessageBoxVM();
			mdvm.Title = "Archive Error";
			mdvm.OKButtonTitle = "OK";
			mdvm.Message = "While opening archive an error occurred";
			mdvm.Type = MessageBoxType.Error;
			IModalDialogService modalSrv = ServiceLocator.Instance.GetInstance<IModalDialogService>();
			IObjectStorageService os = ServiceLocator.Instance.GetInstance<IObjectStorageService>();
			modalSrv.ShowDialog(md, mdvm, os.GetInstance<IWindow>(SLConstants.MainWindow));
			if (ArchiveLoadFailed != null)
				ArchiveLoadFailed(this, null);
			if (ArchiveLoadComplete != null)
				ArchiveLoadComplete(this, null);
		}

		private void OpenComplete()
		{
			IsDoingLongOperation = false;
			ArchiveEntryTree.Add(_treeRoot);
			OnPropertyChanged(PropertyNames.Entries);
			UpdateArchiveState();

			if (ArchiveLoaded != null)
				ArchiveLoaded(this, null);
			if (ArchiveLoadComplete != null)
				ArchiveLoadComplete(this, null);
		}

		/// <summary>
		/// Method to fully close opened archive and clean GUI from archive entries
		/// </summary>
		public void CloseArchive(bool bCleanInNoArhive = true)
		{
			if (Archive != null)
				Archive.Close();

			// bCleanInNoArhive = false keeps the tree and pending updates when no archive is open.
			// CreateArchive relies on this so files added before creating an archive survive.
			if (Archive != null || (Archive == null && bCleanInNoArhive))
			{
				_archiveUpdates.Clear();
				ArchiveEntryTree.Clear();
				_selectedTreeNodes.Clear();
				_treeRoot = null;
				// Resetting SFX renames the root node and raises its notifications, so this runs
				// while the tree is cleared.
				SFX = false;
			}
			Archive = null;
			OnPropertyChanged(PropertyNames.Entries);
			UpdateArchiveState();
		}

		/// <summary>
		/// Takes archive updates and process it. This method updates entire archive and to update tree
		/// </summary>
		/// <param name="bContext">True - pack archive is part of Context Menu, false - pack archive when this executes</param>
		public void PackArchive(bool bContext = false)
		{
			try
			{
				if (Archive == null)
					throw new InvalidOperationException("Adding should only be possible when archive is created.");

				Archive.SetCompressionLevel(Options.Options.Compression);
				ArchiveProgress.Clear();
				_cancelAdding = new CancellationTokenSource();
				// The full path is captured before packing so OpenArchiveCommon can reopen the
				// file after Archive has been closed.
				_archiveName = Archive.Path.FullPathWithRoot;
				LastProcessLocation = Archive.Path.PathWithRoot;

				ArchiveComminArgs args = new ArchiveComminArgs();
				args.OnProcessUpdate = p =>
				{
					UpdateProgressStatus(p);
				};
				args.Token = _cancelAdding.Token;
				args.SFX = SFX;
				if (SFX)
				{
					// The SFX output path swaps a ".zipit" extension for ".exe". For example,
					// "x.zipit" becomes "x.exe".
					args.SFXPath = FixSFXName(Archive.Path.OriginalPath);
					args.SFXCopyright = "ZipIt by Example Vendor - www.vendor.example";
					args.SFXProductName = "ZipIt";
					args.SFXProductVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
					if (ZipItModel.License.Instance.IsRegistered)
						args.SFXTitle = "Limited version";
					else
						args.SFXTitle = "Unregistered";
				}

				// The pending updates are handed on: an entry goes when it is removed or replaced by
				// an Add at its path, and an Add stores its source file under its folder.
				Archive.BeginUpdate();
				foreach (List<ArchiveUpdate> updates in _archiveUpdates.Values)
					foreach (ArchiveUpdate update in updates)
					{
						if (update.Entry != null && (update.Method == ArchiveUpdate.UpdateMethod.Remove || updates.Exists(u => u.Method == ArchiveUpdate.UpdateMethod.Add)))
							Archive.RemoveEntry(update.Entry);
						else if (update.Method == ArchiveUpdate.UpdateMethod.Add)
							Archive.AddEntry(update.Path.OriginalPath, update.ArchivePath.Path, update.Password);
					}

				// The archive is closed after packing. The GUI path reopens it by name in
				// OpenArchiveCommon, and the other path clears state in PackComplete.
				Task wrkTask1 = new Task(() =>
				{
					Archive.CommitUpdate(args);
					Archive.Close();
				});
				wrkTask1.ContinueWith((t) => { return _dispatcher.Invoke(new Action<Exception>(PackError), t.Exception); }, TaskContinuationOptions.OnlyOnFaulted);

				// in GUI mode the packed archive is opened again, otherwise it is closed
				if (!SFX && !bContext)
				{
					Task wrkTask2 = wrkTask1.ContinueWith((t) =>
					{
						_dispatcher.Invoke(new Action(OpenArchiveCommon));
					}, TaskContinuationOptions.NotOnFaulted);
					wrkTask2.ContinueWith((t) => { return _dispatcher.Invoke(new Action<Exception>(PackError), t.Exception); }, TaskContinuationOptions.OnlyOnFaulted);
				}
				else
				{
					Task wrkTask2 = wrkTask1.ContinueWith((t) =>
					{
						_dispatcher.Invoke(new Action(PackComplete));
					}, TaskContinuationOptions.NotOnFaulted);
					wrkTask2.ContinueWith((t) => { return _dispatcher.Invoke(new Action<Exception>(PackError), t.Exception); }, TaskContinuationOptions.OnlyOnFaulted);
				}

				IsCancelingProcessingArchive = false;
				IModalDialogService modalSrv = ServiceLocator.Instance.GetInstance<IModalDialogService>();
				_progressDialog = ServiceLocator.Instance.Container.Resolve<IModalDialog>(SLConstants.ProgressDlg);	
				IObjectStorageService os = ServiceLocator.Instance.GetInstance<IObjectStorageService>();
				IWindow wnd = os.GetInstance<IWindow>(SLConstants.MainWindow);
				// the packing starts once the progress dialog is shown
				modalSrv.ShowDialog(_progressDialog, this,
					delegate
					{
						wrkTask1.Start();
					}, delegate { _progressDialog = null; }, wnd);
			}
			catch (Exception e)
			{
				PackError(e);
			}
		}

		private void PackError(Exception e)
		{
			// inform user
			CloseArchive(true);
			if (ArchiveProgress != null)
			{
				ArchiveProgress.IsCanceled = true;
				ArchiveProgress.IsComplete = true;
			}

			IModalDialog md = ServiceLocator.Instance.Container.Resolve<IModalDialog>(SLConstants.MessageBox);
			MessageBoxVM mdvm = new MessageBoxVM();
			mdvm.Title = "Archive Error";
			mdvm.OKButtonTitle = "OK";
			mdvm.Message = "While additing an error occurred";
			mdvm.Type = MessageBoxType.Error;
			IModalDialogService modalSrv = ServiceLocator.Instance.GetInstance<IModalDialogService>();
			IWindow owner;
			if (_progressDialog != null)
				owner = _progressDialog;
			else
			{
				IObjectStorageService os = ServiceLocator.Instance.GetInstance<IObjectStorageService>();
				owner = os.GetInstance<IWindow>(SLConstants.MainWindow);
			}
			modalSrv.ShowDialog(md, mdvm, owner);
		}

		/// <summary>
		/// Extracts current archive to desired location
		/// </summary>
		/// <param name="path">Path to extract archive to</param>
		/// <param name="toEntriesExtract">Default null. Manually entries to extract (when null all entries are extracted)</param>
		/// <param name="openEntry">When only one files is extracted it gets executed</param>
		public void ExtractArchive(string path, List<IArchiveEntry> toEntriesExtract = null, bool openEntry = false)
		{
			try
			{
				if (path == null)
					throw new ArgumentNullException();

				if (Archive == null)
					throw new InvalidOperationException("Cannot extract an archive when no archieve is opened.");

				IsCancelingProcessingArchive = false;
				LastProcessLocation = path;
				ArchiveProgress.Clear();
				_cancelAdding = new CancellationTokenSource();

				Task wrkTask1 = new Task(
					delegate
					{
						// The token is read from the field when the task runs. A new extract or
						// pack replacing _cancelAdding before then would change which source
						// cancels this work.
						Archive.Extract(new ArchiveExtractArgs { Path = path, Entries = toEntriesExtract, Token = _cancelAdding.Token, OnProcessUpdate = UpdateProgressStatus,
							OnOverwrite = OverwriteHandler, OnPassword = e => PasswordHandler(e, false), OnPasswordWrong = e => PasswordWrongHandler(e, false), OnMessage = MessageHandler });

						// When structure is not kept, extracted files are moved up into the target
						// folder. bRenameFiles is passed by reference and may be changed by the
						// callee.
						if (Options.Options.KeepStructure == false)
						{
							// flatter output
							bool bRenameFiles = false;
							if (Options.Options.RenameFiles == true)
								bRenameFiles = true;
							Archive.MoveFilesToRoot(path, ref bRenameFiles);
						}
					});
				wrkTask1.ContinueWith((t) => { return _dispatcher.Invoke(new Action<Exception>(ExtractError), t.Exception); }, TaskContinuationOptions.OnlyOnFaulted);

				if (openEntry)
				{
					// This runs only on successful completion. It assumes toEntriesExtract holds
					// at least one entry, which OpenFile guarantees by passing exactly one.
					Task wrkTask2 = wrkTask1.ContinueWith((t) => { Process.Start(Path.Combine(path, new ArchiveUpdate(toEntriesExtract[0]).ArchivePath.FullPath)); }, TaskContinuationOptions.OnlyOnRanToCompletion);
					wrkTask2.ContinueWith((t) => { _dispatcher.Invoke(new Action<Exception>(OpenFileError), t.Exception); }, TaskContinuationOptions.OnlyOnFaulted);
				}

				IsCancelingProcessingArchive = false;
				IModalDialogService modalSrv = ServiceLocator.Instance.GetInstance<IModalDialogService>();
				_progressDialog = ServiceLocator.Instance.Container.Resolve<IModalDialog>(SLConstants.ProgressDlg);
				IObjectStorageService os = ServiceLocator.Instance.GetInstance<IObjectStorageService>();
				IWindow wnd = os.GetInstance<IWindow>(SLConstants.MainWindow);
				modalSrv.ShowDialog(_progressDialog, this,
					delegate
					{
						wrkTask1.Start();
					}, delegate { _progressDialog = null; }, wnd);
			}
			catch (Exception e)
			{
				ExtractError(e);
			}
		}

		private void ExtractError(Exception e)
		{
			if (ArchiveProgress != null)
			{
				ArchiveProgress.IsCanceled = true;
				ArchiveProgress.IsComplete = true;
			}

			IModalDialog md = ServiceLocator.Instance.Container.Resolve<IModalDialog>(SLConstants.MessageBox);
			MessageBoxVM mdvm = new MessageBoxVM();
			mdvm.Title = "Archive Error";
			mdvm.OKButtonTitle = "OK";
			// A missing password is recognised only by the inner exception's message text
			// "ENOPASSWD". e is the AggregateException from the task.
			if (e.InnerException != null && e.InnerException.Message == "ENOPASSWD")
				mdvm.Message =
					"The data is encrypted and no password was provided, please provide a password and retry.";
			else
				mdvm.Message =
					"While extracting an error occurred";
			mdvm.Type = MessageBoxType.Error;
			IModalDialogService modalSrv = ServiceLocator.Instance.GetInstance<IModalDialogService>();
			IWindow owner;
			if (_progressDialog != null)
				owner = _progressDialog;
			else
			{
				IObjectStorageService os = ServiceLocator.Instance.GetInstance<IObjectStorageService>();
				owner = os.GetInstance<IWindow>(SLConstants.MainWindow);
			}
			modalSrv.ShowDialog(md, mdvm, owner);
		}

		/// <summary>
		/// Open file in installed software
		/// </summary>
		/// <param name="treeEntry">Tree entry of the file to open</param>
		public void OpenFile(ArchiveEntryTreeVM treeEntry)
		{
			if (treeEntry == null || !treeEntry.IsFile || treeEntry.ArchiveUpdate == null)
				return;

			if (treeEntry.IsNewFile || treeEntry.IsUpdatedFile)
			{
				try
				{
					Process.Start(treeEntry.ArchiveUpdate.Path.OriginalPath);
				}
				catch (Exception e)
				{
					OpenFileError(e);
				}
			}
			else
			{
				// Archived files are extracted to the temp folder and launched from there. New
				// files, and files that replace archived ones, are not yet packed and are
				// launched from their source path.
				string tempPath = Path.GetTempPath();
				List<IArchiveEntry> entries = new List<IArchiveEntry>(new IArchiveEntry[] { treeEntry.ArchiveUpdate.Entry });
				ExtractArchive(tempPath, entries, true);
			}
		}

		private void OpenFileError(Exception e)
		{
			// inform user
			IModalDialog md = ServiceLocator.Instance.Container.Resolve<IModalDialog>(SLConstants.MessageBox);
			MessageBoxVM mdvm = new MessageBoxVM();
			mdvm.Title = "Archive Error";
			mdvm.OKButtonTitle = "OK";
			mdvm.Message = "While trying to open a file an error occurred";
			mdvm.Type = MessageBoxType.Error;
			IModalDialogService modalSrv = ServiceLocator.Instance.GetInstance<IModalDialogService>();
			IObjectStorageService os = ServiceLocator.Instance.GetInstance<IObjectStorageService>();
			modalSrv.ShowDialog(md, mdvm, os.GetInstance<IWindow>(SLConstants.MainWindow));
		}

		/// <summary>
		/// Receives a drag of files from treeview with mouse so the data of files is passed correctly
		/// </summary>
		public void DragTreeFiles()
		{
			try
			{
				// STEP 1: get all files that are checked
				if (_selectedTreeNodes.Count == 0)
					return;

				List<ArchiveEntryTreeVM> files = new List<ArchiveEntryTreeVM>();
				List<ArchiveEntryTreeVM> toSearch = new List<ArchiveEntryTreeVM>(_selectedTreeNodes.ToArray());
				while (toSearch.Count > 0)
				{
					// move from the last element so that performance improves as we don't need to move elements each remove...
					ArchiveEntryTreeVM current = toSearch[toSearch.Count - 1];
					toSearch.RemoveAt(toSearch.Count - 1);

					// add children
					toSearch.AddRange(current.Children);

					if (current.IsFile &&
						current.ArchiveUpdate != null && current.ArchiveUpdate.Entry != null)
					{
						// is a selected file
						files.Add(current);
					}
				}

				if (files.Count == 0)
					return;

				// STEP 2: files are to be dragged need to prepare/init the virtual directory
				ArchiveProgressEntry.Clear();
				// The two callbacks bracket the drop's data transfer. They are posted to the UI
				// thread because the shell may call them from another thread.
				VirtualFileDataObject vfdo = new VirtualFileDataObject(
					delegate
					{
						_dispatcher.BeginInvoke(new Action(
							delegate
							{
								ArchiveProgressEntry.Start();
								ShowProgressEntryDialog();
							}));
					},
					delegate
					{
						_dispatcher.BeginInvoke(new Action(
							delegate
							{
								ArchiveProgressEntry.Stop();
								CloseProgressDialog();
							}));
					});

				string rootDir = string.Empty;
				// Paths are made relative to the parent of the first selected node unless that
				// parent is the root. For example, selecting "a\b" under "a" gives names starting
				// with "b\".
				if (_selectedTreeNodes[0].Parent != null && _selectedTreeNodes[0].Parent.Parent != null)
					rootDir = _selectedTreeNodes[0].Parent.Path.FullPath;
				string tempPath = string.Empty;
				bool bRenameFiles = false;
				List<VirtualFileDataObject.FileDescriptor> fileDescriptors = new List<VirtualFileDataObject.FileDescriptor>();

				foreach (ArchiveEntryTreeVM f in files)
				{
					// The stored path is cut by the length of rootDir. This assumes every file
					// path begins with rootDir, which holds because selection is limited to
					// siblings.
					string rel = f.ArchiveUpdate.ArchivePath.Path.Substring(rootDir.Length).Trim('\\') + "\\" + f.Name;
					if (f.ArchiveUpdate.Entry != null)
					{
						IArchiveEntry archiveEntry = f.ArchiveUpdate.Entry;
						fileDescriptors.Add(new VirtualFileDataObject.FileDescriptor
						{
							Name = rel,
							Length = f.Size,
							ChangeTimeUtc = f.ModDate,
							StreamContents = delegate(Stream stream)
							{
								Archive.ExtractEntry(new ArchiveEntryExtractArgs { Entry = archiveEntry, OutputStream = stream, Password = Password, OnProcessUpdate = UpdateProgressItemStatus,
									OnPassword = e => PasswordHandler(e, true), OnPasswordWrong = e => PasswordWrongHandler(e, true) });
							},
						});
					}
				}

				// ...you need to set the list of data before requesting the drag and drop operation
				vfdo.SetData(fileDescriptors);
				VirtualFileDataObject.DoDragDrop(null, vfdo, DragDropEffects.Copy);
			}
			catch (Exception e)
			{
				DragTreeFilesError(e);
			}
		}

		private void DragTreeFilesError(Exception e)
		{
			// inform user
			IModalDialog md = ServiceLocator.Instance.Container.Resolve<IModalDialog>(SLConstants.MessageBox);
			MessageBoxVM mdvm = new MessageBoxVM();
			mdvm.Title = "Archive Error";
			mdvm.OKButtonTitle = "OK";
			mdvm.Message = "While trying to drag and drop files an error occurred";
			mdvm.Type = MessageBoxType.Error;
			IModalDialogService modalSrv = ServiceLocator.Instance.GetInstance<IModalDialogService>();
			IObjectStorageService os = ServiceLocator.Instance.GetInstance<IObjectStorageService>();
			modalSrv.ShowDialog(md, mdvm, os.GetInstance<IWindow>(SLConstants.MainWindow));
		}

		/// <summary>
		/// Selects a given node in archive tree
		/// </summary>
		/// <param name="node">Node to select</param>
		public void SelectTreeNode(ArchiveEntryTreeVM node)
		{
			foreach (ArchiveEntryTreeVM e in _selectedTreeNodes)
				e.IsSelected = false;
			_selectedTreeNodes.Clear();

			if (node != null)
			{
				node.IsSelected = true;
				_selectedTreeNodes.Add(node);
			}
		}

		public void AddSelectedTreeNode(ArchiveEntryTreeVM node)
		{
			if (node == null)
			{
				foreach (ArchiveEntryTreeVM e in _selectedTreeNodes)
					e.IsSelected = false;
				_selectedTreeNodes.Clear();
				return;
			}

			// Selection is limited to siblings. Selecting a node with a different parent deselects
			// the earlier nodes and drops them from _selectedTreeNodes.
			foreach (ArchiveEntryTreeVM e in _selectedTreeNodes)
			{
				if (node.Parent != e.Parent) // only allow neighbors to be selected
					e.IsSelected = false;
			}
			_selectedTreeNodes.RemoveAll(e => !e.IsSelected);

			node.IsSelected = true;
			_selectedTreeNodes.Add(node);
		}

		public void DeselectTreeNode(ArchiveEntryTreeVM node)
		{
			if (node != null)
			{
				node.IsSelected = false;
				_selectedTreeNodes.Remove(node);
			}
		}

		public void Check()
		{
			IModalDialog md = ServiceLocator.Instance.Container.Resolve<IModalDialog>(SLConstants.MessageBox);
			MessageBoxVM mdvm = new MessageBoxVM();
			mdvm.Title = "Archive Error";
			mdvm.OKButtonTitle = "Close";
			mdvm.Message = "The file is corrupted. Try downloading it again.";
			mdvm.Type = MessageBoxType.Error;
			IModalDialogService modalSrv = ServiceLocator.Instance.GetInstance<IModalDialogService>();
			IObjectStorageService os = ServiceLocator.Instance.GetInstance<IObjectStorageService>();
			modalSrv.ShowDialog(md, mdvm, os.GetInstance<IWindow>(SLConstants.MainWindow));
			// The process ends as soon as the dialog returns, and no further cleanup runs here.
			Environment.Exit(0);
		}

		private void ArchiveAdded()
		{
			_treeRoot = MakeTreeRoot();
			OpenComplete();
		}

		/// <summary>
		/// Opens again the archive that was last packed
		/// </summary>
		private void OpenArchiveCommon()
		{
			if (string.IsNullOrEmpty(_archiveName))
				throw new ArgumentNullException("OpenArchiveCommon() method should not be called when no file name is specified.");
			OpenArchive(_archiveName, false);
		}

		/// <summary>
		/// Make a root of tree with given folder name, target is to provide a root for archive files
		/// </summary>
		/// <returns>Tree root</returns>
		private ArchiveEntryTreeVM MakeTreeRoot()
		{
			if (Archive == null)
				throw new InvalidOperationException("Tree root can only be created if Archive is valid.");
			return MakeTree();
		}

		private ArchiveEntryTreeVM MakeEmpty()
		{
			ArchiveEntryTreeVM atreeNode;

			if (Archive != null)
			{
				atreeNode = new ArchiveEntryTreeVM(Archive.Path.Name, true);
			}
			else
			{
				atreeNode = new ArchiveEntryTreeVM("New Archive", true);
			}
			atreeNode.Icon = IconManager.Instance.GetIconByExtension(".zipit");

			return atreeNode;
		}

		private void ChangeRootText()
		{
			if (ArchiveEntryTree.Count == 0)
				return;
			ArchiveEntryTreeVM treeRoot = ArchiveEntryTree[0];
			string originalPath = treeRoot.Path.OriginalPath;
			treeRoot.SetPath(FixSFXName(originalPath));
		}

		/// <summary>
		/// This forces the extension to match the mode. "a.zipit" becomes "a.exe" with SFX on,
		/// "a.exe" becomes "a.zipit" with it off, and "a" becomes "a.exe" or "a.zipit".
		/// </summary>
		private string FixSFXName(string path)
		{
			if (SFX)
			{
				// The comparison ignores case, so ".ZIPIT" and ".EXE" are also replaced.
				if (string.Compare(Path.GetExtension(path), ".zipit", true) == 0)
				{
					path = path.Substring(0, path.Length - Path.GetExtension(path).Length);
				}
				if (string.Compare(Path.GetExtension(path), ".exe", true) != 0)
				{
					path += ".exe";
				}
			}
			else
			{
				if (string.Compare(Path.GetExtension(path), ".exe", true) == 0)
				{
					path = path.Substring(0, path.Length - Path.GetExtension(path).Length);
				}
				if (string.Compare(Path.GetExtension(path), ".zipit", true) != 0)
				{
					path += ".zipit";
				}
			}
			return path;
		}

		private ArchiveEntryTreeVM MakeTree()
		{
			if (Archive == null)
				throw new InvalidOperationException("Tree root can only be created if Archive is valid.");

			ArchiveEntryTreeVM atreeNode = new ArchiveEntryTreeVM(Archive.Path.Name, true);
			atreeNode.Icon = IconManager.Instance.GetIconByExtension(".zipit");

			List<IArchiveEntry> pathes = Archive.GetEntries();

			foreach (IArchiveEntry path in pathes)
			{
				ArchiveUpdate fileUpdate = new ArchiveUpdate(path);
				HandleEmptyPath(fileUpdate);
				Insert(atreeNode, fileUpdate, 0);
			}

			return atreeNode;
		}

		private void AddUpdatePerFolder(ArchiveUpdate update)
		{
			if (ArchiveEntryTree.Count == 0)
				ArchiveEntryTree.Add(MakeEmpty());
			Insert(ArchiveEntryTree[0], update, 0);

			OnPropertyChanged(PropertyNames.ArchiveEntryTree);
		}

		/// <summary>
		/// Inserts an archive update into the tree below the given node
		/// </summary>
		/// <param name="atreeNode">the node we will append the entries of 'splitpath'</param>
		/// <param name="path">all relevant info about this file</param>
		/// <param name="tab">level of the path that is handled</param>
		private void Insert(ArchiveEntryTreeVM atreeNode, ArchiveUpdate path, int tab)
		{
			// The caller must not pass a level beyond the path's depth. An empty split path
			// therefore always throws here.
			if (path.ArchivePath.SplitPathLow.Length <= tab)
				throw new ArgumentException("Node in the tree is out of expected range.");

			// Children are matched by lower-cased name against the pre-lowered path segment, so
			// "Docs" and "docs" share one node. SingleOrDefault throws if two children ever
			// lower-case to the same name, so the tree must never hold such siblings.
			ArchiveEntryTreeVM aexisting = atreeNode.Children.Where(c => c.Path.Name.ToLower() == path.ArchivePath.SplitPathLow[tab]).SingleOrDefault();

			// This is the last segment of the path. For "a\b\c.txt", tab 0 and tab 1 create or
			// reuse folder nodes, and tab 2 places the entry itself.
			if (tab + 1 == path.ArchivePath.SplitPathLow.Length)
			{
				// assign this node to last node
				if (aexisting != null)
				{
					// A node that still holds an entry's update (a file added over an archived
					// one) lets it go first.
					if (aexisting.ArchiveUpdate != null)
					{
						aexisting.ArchiveUpdate.RemoveChildTreeNode();
						aexisting.RemoveArchiveUpdate();
					}
					// An existing node (for example a folder made earlier as an intermediate
					// level) takes over this update. The update and the node point at each other
					// so later removals can walk either way.
					path.SetChildTreeNode(aexisting);
					aexisting.SetArchiveUpdate(path);
				}
				else
				{
					// save this file in archive tree
					ArchiveEntryTreeVM aarchiveEntryTreeVM = new ArchiveEntryTreeVM(path);
					if (aarchiveEntryTreeVM.IsFile == true)
						aarchiveEntryTreeVM.Icon = IconManager.Instance.GetIconByExtension(path.Path.Extension);
					else
						aarchiveEntryTreeVM.Icon = IconManager.Instance.GetIconByExtension(".folder");
					path.SetChildTreeNode(aarchiveEntryTreeVM);
					atreeNode.AddChild(aarchiveEntryTreeVM);
				}
				return;
			}
			else
			{
				// create a sub-folder within atreeNode
				if (aexisting == null)
				{
					// Intermediate folders get the path joined up to this level and carry no
					// ArchiveUpdate. HandleEmptyFolderRecursively later removes them once they
					// have no children.
					aexisting = new ArchiveEntryTreeVM(path.ArchivePath.ConcatLevels(tab), true);
					aexisting.Icon = IconManager.Instance.GetIconByExtension(".folder");
					atreeNode.AddChild(aexisting);
				}

				// The level is advanced before the recursive call. Each call handles exactly one
				// segment, so recursion depth equals the number of segments.
				Insert(aexisting, path, ++tab);
			}
		}

		private void HandleArchiveMethodAndTree(ArchiveUpdate path)
		{
			if (path.UpdateTarget != null)
			{
				HandleArchiveMethodAndTree(path.UpdateTarget);
			}
			else if (path.Entry == null) // isDirectory
			{
				HandleEmptyPathRemove(path);
			}
			UpdateArchiveState();
		}

		private void HandleArchiveMethodAndTree(ArchiveEntryTreeVM node)
		{
			if (node == null)
				throw new ArgumentException("Node must be present to update its children.");

			ArchiveEntryTreeVM parent = node.Parent;

			HandleArchiveMethodRecursively(node);

			// The parent is captured before the node is detached, because detaching clears
			// node.Parent.
			if (parent != null)
				HandleEmptyFolderRecursively(parent);

			OnPropertyChanged(PropertyNames.ArchiveEntryTree);

			UpdateArchiveState();
		}

		/// <summary>
		/// This works post-order on a copy of the children, so removing nodes during the walk does
		/// not disturb enumeration. Each node is detached, and its update is marked Remove.
		/// </summary>
		private void HandleArchiveMethodRecursively(ArchiveEntryTreeVM node)
		{
			ArchiveEntryTreeVM[] children = node.Children.ToArray();
			// The array copy is needed because children are removed from node.Children during
			// recursion.
			foreach (ArchiveEntryTreeVM child in children)
			{
				HandleArchiveMethodRecursively(child);
			}

			node.RemoveChildren();

			if (node.Parent != null)
				node.Parent.RemoveChild(node);

			if (node.ArchiveUpdate != null)
			{
				ArchiveUpdate oldUpdate = node.ArchiveUpdate;
				node.RemoveArchiveUpdate();
				oldUpdate.RemoveChildTreeNode();
				oldUpdate.Method = ArchiveUpdate.UpdateMethod.Remove;

				// Updates with no archive entry are pending additions, so they are dropped from
				// the pending set entirely. Archive-backed updates stay, marked Remove.
				if (oldUpdate.Entry == null)
					HandleEmptyPathRemove(oldUpdate);
			}
		}
		/// <summary>
		/// This walks up the tree, pruning folders left empty by a removal, until it reaches a
		/// non-empty folder or the root.
		/// </summary>
		private void HandleEmptyFolderRecursively(ArchiveEntryTreeVM atreeNode)
		{
			if (atreeNode.IsFolder == false)
				throw new InvalidOperationException("Node must represent a folder.");
			
			// never remove the root node
			if (atreeNode == ArchiveEntryTree[0])
				return;

			if (atreeNode.Children.Count == 0)
			{
				ArchiveEntryTreeVM parent = atreeNode.Parent;

				// A non-root folder node always has a parent, so a missing one means the tree is
				// inconsistent.
				if (parent == null)
					throw new InvalidOperationException("Node must represent a folder.");

				if (atreeNode.ArchiveUpdate != null)
				{
					ArchiveUpdate oldUpdate = atreeNode.ArchiveUpdate;
					atreeNode.RemoveArchiveUpdate();
					oldUpdate.RemoveChildTreeNode();
					oldUpdate.Method = ArchiveUpdate.UpdateMethod.Remove;

					if (oldUpdate.Entry == null)
						HandleEmptyPathRemove(oldUpdate);
				}

				atreeNode.Parent.RemoveChild(atreeNode);

				HandleEmptyFolderRecursively(parent);
			}
		}

		/// <summary>
		/// Updates are grouped by lower-cased full archive path. Several updates can share one
		/// path, for example an archive entry and a new file replacing it.
		/// </summary>
		private void HandleEmptyPath(ArchiveUpdate path)
		{
			// consolidate this
			List<ArchiveUpdate> pNodes;
			if(_archiveUpdates.ContainsKey(path.ArchivePath.FullPathLow) == false)
			{
				pNodes = new List<ArchiveUpdate>();
				_archiveUpdates.Add(path.ArchivePath.FullPathLow, pNodes);
			}
			else
				pNodes = _archiveUpdates[path.ArchivePath.FullPathLow];

			pNodes.Add(path);
		}

		/// <summary>
		/// The key is removed once its list is empty. This keeps _archiveUpdates.Count meaningful
		/// for CanExtract and UpdateArchiveState.
		/// </summary>
		private void HandleEmptyPathRemove(ArchiveUpdate path)
		{
			// consolidate this
			if (_archiveUpdates.ContainsKey(path.ArchivePath.FullPathLow) == false)
				return;

			List<ArchiveUpdate> pNodes = _archiveUpdates[path.ArchivePath.FullPathLow];
			pNodes.Remove(path);
			if (pNodes.Count == 0)
				_archiveUpdates.Remove(path.ArchivePath.FullPathLow);
		}

		/// <summary>
		/// Any update whose method is not Keep counts as pending. This covers both additions and
		/// removals.
		/// </summary>
		public bool UpdatesHasNewFiles()
		{
			foreach (List<ArchiveUpdate> updatelist in _archiveUpdates.Values)
				foreach (ArchiveUpdate update in updatelist)
					if (update.Method != ArchiveUpdate.UpdateMethod.Keep)
						// we just need one match
						return true;
			return false;
		}
		#region Handlers

		/// <summary>
		/// Is raised every time adding progress changes
		/// </summary>
		/// <param name="progress">Progress update to show</param>
		private void UpdateProgressStatus(IArchiveProgressUpdate progress)
		{
			// access no UI thread object
			_dispatcher.Invoke(new Action<IArchiveProgressUpdate>(UpdateProgress), progress);
		}

		private void UpdateProgressItemStatus(IArchiveProgressEntryUpdate e)
		{
			// access no UI thread object
			_dispatcher.Invoke(new Action<IArchiveProgressEntryUpdate>(UpdateProgressItem), e);
		}

		private void OverwriteHandler(ArchiveOverwriteArgs e)
		{
			// This blocks the worker until the user answers, so the choice is written into e
			// before the archive continues.
			_dispatcher.Invoke(new Action<ArchiveOverwriteArgs>(HandleOverwrite), e);
		}

		private void PasswordHandler(ArchivePasswordArgs e, bool isExtractingFile)
		{
			_dispatcher.Invoke(new Action<ArchivePasswordArgs, bool>(HandlePassword), e, isExtractingFile);
		}

		private void PasswordWrongHandler(ArchivePasswordWrongArgs e, bool isExtractingFile)
		{
			_dispatcher.Invoke(new Action<ArchivePasswordWrongArgs, bool>(HandlePasswordWrong), e, isExtractingFile);
		}

		private void MessageHandler(ArchiveMessageArgs e)
		{
			_dispatcher.Invoke(new Action<ArchiveMessageArgs>(HandleMessageEntry), e);
		}
		#endregion

		#endregion
		#region CanMethods

		/// <summary>
		/// True if the archive can be processed
		/// </summary>
		public bool CanArchiveProcess
		{
			get
			{
				// An SFX request alone enables the command, even without an open archive.
				if (Archive != null && UpdatesHasNewFiles())
					return true;
				if (SFX)
					return true;
				return false;
			}
		}

		/// <summary>
		/// Checks if view model can do archive
		/// </summary>
		/// <param name="o">Should be null</param>
		/// <returns>True - can do archive, false - cannot</returns>
		private bool CanArchive(Object o)
		{
			return CanArchiveProcess;
		}

		private bool CanCancelProgress(Object o)
		{
			return !IsCancelingProcessingArchive;
		}

		#endregion

		#region Handlers

		/// <summary>
		/// When view model is asked to archive
		/// </summary>
		private void OnArchiveCommand()
		{
			PackArchive(false);
		}

		/// <summary>
		/// When view model is asked to cancel previously called archive
		/// </summary>
		/// <param name="o">Should be null</param>
		private void OnCancelProgressCommand(Object o)
		{
			// Cancellation is cooperative. The flag disables the cancel command until the next
			// operation resets it.
			if (_cancelAdding != null)
			{
				_cancelAdding.Cancel();
				IsCancelingProcessingArchive = true;
			}
		}
		#endregion

		#region General handlers

		/// <summary>
		/// Shows the progress dialog of a single entry
		/// </summary>
		private void ShowProgressEntryDialog()
		{
			IModalDialogService modalSrv = ServiceLocator.Instance.GetInstance<IModalDialogService>();
			_progressDialog = ServiceLocator.Instance.Container.Resolve<IModalDialog>(SLConstants.ProgressEntryDlg);
			IObjectStorageService os = ServiceLocator.Instance.GetInstance<IObjectStorageService>();
			IWindow wnd = os.GetInstance<IWindow>(SLConstants.MainWindow);
			modalSrv.ShowDialog(_progressDialog, ArchiveProgressEntry, null, delegate { _progressDialog = null; }, wnd);
		}

		/// <summary>
		/// Closes the currently shown progress dialog
		/// </summary>
		private void CloseProgressDialog()
		{
			// _progressDialog is the open dialog from pack, extract or entry drag; it is cleared
			// when that dialog closes, so an error box afterwards is owned by the main window.
			if (_progressDialog != null)
				_progressDialog.ForceClose();
		}

		/// <summary>
		/// Used to set current archive state
		/// </summary>
		private void UpdateArchiveState()
		{
			// Pending updates without an archive mean files were added before an archive was
			// created.
			if (Archive == null)
			{
				if (_archiveUpdates.Count > 0)
					ArchiveState = ArchiveState.NoArchiveUpdating;
				else
					ArchiveState = ArchiveState.NoArchive;
			}
			else
			{
				// archive is present
				if (Archive.GetEntries() != null && Archive.GetEntries().Count > 0)
				{
					if (UpdatesHasNewFiles())
						ArchiveState = ArchiveState.OpenedUpdating;
					else
						ArchiveState = ArchiveState.Opened;
				}
				else
				{
					if (UpdatesHasNewFiles())
						ArchiveState = ArchiveState.NewUpdating;
					else
						ArchiveState = ArchiveState.New;
				}
			}

			// Setting the the archives state's desc
			switch (this.ArchiveState)
			{
				case ArchiveState.NoArchive:
					ArchiveStateDesc = "Drag new files here to create a ZipIt";
					break;
				case ArchiveState.NoArchiveUpdating:
					ArchiveStateDesc = "Click 'Create ZipIt' to save your ZipIt with selected files";
					break;
				case ArchiveState.NewUpdating:
					ArchiveStateDesc = "New ZipIt with files selected - ready to be created";
					break;
				case ArchiveState.New:
					ArchiveStateDesc = "New ZipIt with files - nothing selected to be added";
					break;
				case ArchiveState.OpenedUpdating:
					ArchiveStateDesc = "Opened ZipIt with new files selected - ready to be updated";
					break;
				case ArchiveState.Opened:
					ArchiveStateDesc = "Opened ZipIt with no new files selected - nothing to change";
					break;

			}

			// Update the model
			OnPropertyChanged("ArchiveState");

			// Update the command manager
			CommandManager.InvalidateRequerySuggested();
		}

		/// <summary>
		/// Gets the path under which a file is stored in the archive
		/// </summary>
		/// <param name="InPath">Path to be worked on</param>
		/// <param name="CurrentPath">Path the relative paths are based on</param>
		/// <returns>The destination output name</returns>
		private string GetDestinationFilePath(PathEx InPath, PathEx CurrentPath)
		{
			string DestOutPath = string.Empty;

			switch (Options.Options.FilePathStoreMethod)
			{
				case FilePathStoreMethod.Relative:
					DestOutPath = InPath.RelativeTo(CurrentPath, true, true) + "\\" + InPath.Name;
					break;
				case FilePathStoreMethod.FullPath:
					DestOutPath = InPath.FullPath;
					break;
				case FilePathStoreMethod.FullPathWithDriveLetter:
					// The drive-letter branch is taken for an empty root or a network root. The
					// regex keeps only a root made solely of letters and colons, such as "C:",
					// which a network root never matches.
					if (InPath.Root == string.Empty || InPath.Root.Contains(@"\\"))
					{
						// may not have a drive letter if it goes to a network location
						StringBuilder path = new StringBuilder();
						Match m = Regex.Match(InPath.Root, @"^[A-Za-z:]+$");
						if (m.Length > 0)
							path.Append(m.ToString()).Append("\\");
						path.Append(InPath.FullPath);
						DestOutPath = path.ToString();
					}
					else
					{
						StringBuilder path = new StringBuilder();
						foreach (string s in InPath.SplitPath)
						{
							path.Append(s).Append("\\");
						}
						// get rid of extra '\' at the end
						path.Remove(path.Length - 1, 1);
						DestOutPath = path.ToString();
					}

					break;
				case FilePathStoreMethod.FilenamesOnly:
					DestOutPath = InPath.Name;
					break;
				// An unknown store method fails the whole add task.
				default:
					throw new InvalidOperationException();
			}
			return DestOutPath;
		}

		#endregion

		#region Other

		/// <summary>
		/// Gets the RelayCommand responsible for removing files from the collection.
		/// </summary>
		public ICommand RemoveFilesCommand
		{
			get { return removeFilesCommand ?? (removeFilesCommand = new RelayCommand(o => RemoveSelectedTreeNodes(), CanRemove)); }
		}
		RelayCommand removeFilesCommand;

		/// <summary>
		/// Gets the RelayCommand responsible for removing all updates not yet applied to an archive.
		/// </summary>
		public ICommand ClearFilesCommand
		{
			get { return clearFilesCommand ?? (clearFilesCommand = new RelayCommand(o => ClearFilesInArchiveUpdates(), o => CanClearFiles())); }
		}
		RelayCommand clearFilesCommand;

		/// <summary>
		/// Gets the delegate responsible for adding files to the collection.
		/// </summary>
		public Action<object> AddFilesDelegate
		{
			get
			{
				return new Action<object>(o => AddFilesAsync(o, false));
			}
		}

		/// <summary>
		/// Asynchronously adds file to archive
		/// </summary>
		/// <param name="names">The names of files to be added</param>
		/// <param name="bContext">True - run synchronously as part of Context Menu</param>
		public void AddFilesAsync(Object names, bool bContext = false)
		{
			if (names == null)
				throw new ArgumentNullException("You must specify file names.");

			// The object must be a string array. Any other type throws InvalidCastException before
			// any work starts.
			List<string> files = new List<string>((string[])names);
			if (files.Count == 0)
				return;
			// The extension comparison is case-sensitive here. Only a single dropped file ending
			// exactly in ".zipit" opens it instead of adding it.
			if (files.Count == 1 && string.Compare(Path.GetExtension(files[0]), ".zipit") == 0)
			{
				// an Archive is to be opened
				OpenArchive(files[0], false);
				return;
			}

			IsDoingLongOperation = true;

			Task wrkTask = new Task(delegate()
				{
					PathEx cPath = null;

					List<string> allFiles = new List<string>();
					foreach (string s in files)
					{
						try
						{
							// The first source path is the base for relative destination paths.
							// Every file in this run is stored relative to it under
							// RelativeFullPath.
							if (cPath == null)
								cPath = new PathEx(s);

							if (Directory.Exists(s))
							{
								// A subfolder that cannot be read is skipped, not the whole folder.
								allFiles.AddRange(FileUtils.EnumerateDirectoryFiles(s, "*"));
							}
							else if (File.Exists(s))
							{
								allFiles.Add(s);
							}
						}
						catch
						{}
					}

					// paths of the files handled in this run
					Dictionary<string, int> UpdatesApplied = new Dictionary<string, int>();

					foreach (string f in allFiles)
					{
						// if cannot get info skip the file
						FileInfo archivePathOut;
						try
						{
							archivePathOut = new FileInfo(f);
							if (!archivePathOut.Exists)
								continue;
						}
						catch
						{
							continue;
						}

						PathEx archivePath = new PathEx(f);

						// work with the destination path
						PathEx finalDestOutPath = new PathEx(GetDestinationFilePath(archivePath, cPath));

						// saves the path so that we know what files were added to the archive soon
						UpdatesApplied[finalDestOutPath.FullPathLow] = 0;

						// check if path is present in archive for the first time or its recheck
						ArchiveUpdate existingArchiveUpdate = null;
						if (_archiveUpdates.ContainsKey(finalDestOutPath.FullPathLow))
						{
							List<ArchiveUpdate> oldUpdates = _archiveUpdates[finalDestOutPath.FullPathLow];

							// updates without an archive entry are replaced by the new file
							for (int i = oldUpdates.Count - 1; i >= 0; i--)
							{
								if (oldUpdates[i].Entry == null)
								{
									// The tree and _archiveUpdates are changed on the UI thread.
									// Invoke blocks, so the index i is still valid when the
									// delegate runs.
									_dispatcher.Invoke(new Action(delegate
									                   	{
															oldUpdates[i].UpdateTarget.Parent.RemoveChild(oldUpdates[i].UpdateTarget);
															HandleEmptyPathRemove(oldUpdates[i]);
									                   	}));
								}
							}
							
							// Pending updates without an entry have just been dropped. What
							// remains, if anything, is an update backed by an existing archive
							// entry, and its last item becomes the predecessor of the new update.
							if (oldUpdates.Count > 0)
							{
								existingArchiveUpdate = oldUpdates[oldUpdates.Count - 1];
							}
						}

						bool bAddUpdate = false;

						// Update mode rules: AddAndReplace always adds. UpdateExisting and Synchronize
						// add only when a newer file replaces an existing entry. AddAndUpdate also
						// adds paths not yet present.
						switch (Options.Options.UpdateMode)
						{
							case UpdateMode.AddAndReplace:
								bAddUpdate = true;
								break;
							case UpdateMode.UpdateExisting:
								if (existingArchiveUpdate != null)
								{
									// Entry is read without a null check. This relies on
									// existingArchiveUpdate always being an archive-backed update
									// after the cleanup loop above.
									if (archivePathOut.LastWriteTime > existingArchiveUpdate.Entry.ModDate)
									{
										bAddUpdate = true;
									}
									else
										bAddUpdate = false;
								}
								else
									bAddUpdate = false;
								break;
							case UpdateMode.AddAndUpdate:
								if (existingArchiveUpdate != null)
								{
									if (archivePathOut.LastWriteTime > existingArchiveUpdate.Entry.ModDate)
									{
										bAddUpdate = true;
									}
									else
										bAddUpdate = false;
								}
								else
									bAddUpdate = true;
								break;
							case UpdateMode.Synchronize:
								if (existingArchiveUpdate != null)
								{
									if (archivePathOut.LastWriteTime > existingArchiveUpdate.Entry.ModDate)
									{
										bAddUpdate = true;
									}
									else
										bAddUpdate = false;
								}
								else
									bAddUpdate = false; // old entry that is not to be re-added
								break;
						}

						if (bAddUpdate == true)
						{
							_dispatcher.Invoke(new Action(delegate
							{
								ArchiveUpdate newUpdate = new ArchiveUpdate(ArchiveUpdate.UpdateMethod.Add, archivePath, finalDestOutPath, Password, existingArchiveUpdate != null);
								HandleEmptyPath(newUpdate);
								AddUpdatePerFolder(newUpdate);
							}));
						}
					}

					// in synchronize mode updates of files that were not handled are dropped
					if (Options.Options.UpdateMode == UpdateMode.Synchronize)
					{
						List<ArchiveUpdate> check = new List<ArchiveUpdate>();
						// first find entry update
						foreach (List<ArchiveUpdate> updatelist in _archiveUpdates.Values)
						{
							foreach (ArchiveUpdate update in updatelist)
							{
								if (UpdatesApplied.ContainsKey(update.ArchivePath.FullPathLow) == false)
									check.Add(update);
							}
						}

						// In context mode the task runs synchronously on the calling thread, so
						// the removal is done directly instead of being marshalled.
						if (bContext)
						{
							foreach (var remove in check)
								HandleEmptyPathRemove(remove);
						}
						else
						{
							_dispatcher.Invoke(new Action(delegate
							                   	{
													foreach (var remove in check)
														HandleEmptyPathRemove(remove);
							                   	}));
						}
					}

					// This is the final step on the UI thread. It clears the busy flag and
					// refreshes the state and command availability once all marshalled tree edits
					// have run.
					_dispatcher.Invoke(new Action(delegate
						{
							UpdateArchiveState();
							IsDoingLongOperation = false;
						}));
				});
			// Only faults reach AddFilesError. That handler closes the archive and clears all
			// pending updates.
			wrkTask.ContinueWith((t) => { return _dispatcher.Invoke(new Action<Exception>(AddFilesError), t.Exception); }, TaskContinuationOptions.OnlyOnFaulted);

			if (bContext)
				wrkTask.RunSynchronously();
			else
				wrkTask.Start();
		}

		private void AddFilesError(Exception e)
		{
			CloseArchive(true);
			IsDoingLongOperation = false;
			// inform user
			IModalDialog md = ServiceLocator.Instance.Container.Resolve<IModalDialog>(SLConstants.MessageBox);
			MessageBoxVM mdvm = new MessageBoxVM();
			mdvm.Title = "Archive Error";
			mdvm.OKButtonTitle = "OK";
			mdvm.Message = "While working with files an error occurred";
			mdvm.Type = MessageBoxType.Error;
			IModalDialogService modalSrv = ServiceLocator.Instance.GetInstance<IModalDialogService>();
			IObjectStorageService os = ServiceLocator.Instance.GetInstance<IObjectStorageService>();
			modalSrv.ShowDialog(md, mdvm, os.GetInstance<IWindow>(SLConstants.MainWindow));
		}
		
		/// <summary>
		/// Removes files from updates based on a list of TreeViewItems that are checked by th user
		/// </summary>
		private void RemoveSelectedTreeNodes()
		{
			if (ArchiveEntryTree == null || ArchiveEntryTree.Count == 0)
				throw new InvalidOperationException("Cannot be called when tree is empty.");
			// Removing while iterating assumes the removal does not change _selectedTreeNodes.
			foreach (ArchiveEntryTreeVM node in _selectedTreeNodes)
			{
				if (node == ArchiveEntryTree[0])
					throw new InvalidOperationException("Root node cannot be removed.");

				HandleArchiveMethodAndTree(node);
			}
		}

		private void RemoveSelectedTreeNodesError(Exception e)
		{
			CloseArchive(true);
			IsDoingLongOperation = false;
			// inform user
			IModalDialog md = ServiceLocator.Instance.Container.Resolve<IModalDialog>(SLConstants.MessageBox);
			MessageBoxVM mdvm = new MessageBoxVM();
			mdvm.Title = "Archive Error";
			mdvm.OKButtonTitle = "OK";
			mdvm.Message = "While working with files an error occurred";
			mdvm.Type = MessageBoxType.Error;
			IModalDialogService modalSrv = ServiceLocator.Instance.GetInstance<IModalDialogService>();
			IObjectStorageService os = ServiceLocator.Instance.GetInstance<IObjectStorageService>();
			modalSrv.ShowDialog(md, mdvm, os.GetInstance<IWindow>(SLConstants.MainWindow));
		}

		/// <summary>
		/// Checks whether or not files can be removed, this means when user has files checked
		/// </summary>
		/// <param name="o">Selected node</param>
		/// <returns>True - the node can be removed</returns>
		private bool CanRemove(object o)
		{
			// The command is disabled when nothing is passed or when the root is the target.
			if (o == null)
				return false;
			if (ArchiveEntryTree.Count == 0)
				return false;
			if (ArchiveEntryTree[0].Equals(o))
				return false;

			return true;
		}

		/// <summary>
		/// Clears all updated archive nodes
		/// </summary>
		private void ClearFilesInArchiveUpdates()
		{
			// updates to be removed
			List<ArchiveUpdate> removeList = new List<ArchiveUpdate>();

			// Pending additions are collected first and removed afterwards. Removing them inside
			// the loop would modify the dictionary while it is being enumerated.
			foreach (string key in _archiveUpdates.Keys)
			{
				List<ArchiveUpdate> values = _archiveUpdates[key];
				foreach (ArchiveUpdate update in values)
				{
					if( update.Entry == null)
					{
						if (update.UpdateTarget == null)
							throw new InvalidOperationException("Update tree needs to point to remove from the tree.");
						removeList.Add(update);
					}
				}
			}
			foreach (ArchiveUpdate update in removeList)
			{
				HandleArchiveMethodAndTree(update.UpdateTarget);
			}

			if (Archive == null)
				ArchiveEntryTree.Clear();
			else
			{
				// keep the archive entries and put them back into the tree
				foreach (List<ArchiveUpdate> values in _archiveUpdates.Values)
				{
					foreach (ArchiveUpdate update in values)
					{
						if (update.Entry != null)
						{
							update.Method = ArchiveUpdate.UpdateMethod.Keep;
							if (update.UpdateTarget == null)
							{
								AddUpdatePerFolder(update);
							}
						}
					}
				}
			}

			UpdateArchiveState();
		}

		/// <summary>
		/// Checks if there was updates to archive so user knows
		/// </summary>
		/// <returns>True - there were updates, false - no updates</returns>
		public bool CanClearFiles()
		{
			if (_archiveUpdates == null)
				return false;
			if (!UpdatesHasNewFiles())
				return false;

			return true;
		}

		private void UpdateProgress(IArchiveProgressUpdate e)
		{
			e.UpdateArchiveProgress(ArchiveProgress);
		}

		private void PackComplete()
		{
			CloseArchive(true);
		}

		private void UpdateProgressItem(IArchiveProgressEntryUpdate e)
		{
			e.UpdateArchiveProgressEntry(ArchiveProgressEntry);
		}

		private void HandleMessageEntry(ArchiveMessageArgs e)
		{
			IModalDialog md = ServiceLocator.Instance.Container.Resolve<IModalDialog>(SLConstants.MessageDlg);
			IModalDialogService modalSrv = ServiceLocator.Instance.GetInstance<IModalDialogService>();
			modalSrv.ShowDialog(md, e, (IWindow)_progressDialog);
		}

		private void HandleOverwrite(ArchiveOverwriteArgs e)
		{
			IModalDialog md = ServiceLocator.Instance.Container.Resolve<IModalDialog>(SLConstants.OverwriteDlg);
			// Cancel is preset so that closing the dialog without a choice cancels the overwrite.
			e.Action = ArchiveOverwriteAction.Cancel;

			OverwriteVM viewModel = new OverwriteVM(e);
			// the icon is obtained only with 32px size here, but can be obtained with 16xp or maybe even 48px too
			viewModel.Icon = IconManager.Instance.GetIconByExtensionLarge(Path.GetExtension(e.FileName));
			if (viewModel.Icon == null)
				viewModel.Icon = IconManager.Instance.GetIconByExtensionLarge(string.Empty);
			IModalDialogService modalSrv = ServiceLocator.Instance.GetInstance<IModalDialogService>();
			modalSrv.ShowDialog(md, viewModel, (IWindow)_progressDialog);
		}

		private void HandlePassword(ArchivePasswordArgs e, bool isExtractingFile)
		{
			IModalDialog md = ServiceLocator.Instance.Container.Resolve<IModalDialog>(SLConstants.PasswordDlg);
			// Cancel is preset so that dismissing the dialog without input cancels. When
			// extracting a single file, the cancel button is hidden.
			e.Action = ArchivePasswordAction.Cancel;

			PasswordVM viewModel = new PasswordVM(e);
			viewModel.IsCancelVisible = !isExtractingFile;
			viewModel.IsSkipAllVisible = true;

			IModalDialogService modalSrv = ServiceLocator.Instance.GetInstance<IModalDialogService>();
			modalSrv.ShowDialog(md, viewModel, (IWindow)_progressDialog);
		}

		private void HandlePasswordWrong(ArchivePasswordWrongArgs e, bool isExtractingFile)
		{
			IModalDialog md = ServiceLocator.Instance.Container.Resolve<IModalDialog>(SLConstants.MessageBox);
			MessageBoxVM mdvm = new MessageBoxVM();
			mdvm.Title = "Archive Error";
			if (isExtractingFile)
				mdvm.OKButtonTitle = "Retry";
			else
				mdvm.OKButtonTitle = "OK";
			mdvm.Message = "Password is incorrect for the archived file " + e.FileName;
			mdvm.Type = MessageBoxType.Error;
			IModalDialogService modalSrv = ServiceLocator.Instance.GetInstance<IModalDialogService>();
			modalSrv.ShowDialog(md, mdvm, (IWindow)_progressDialog);
		}
		#endregion
	}
}
