/*
 * Wraps an Options model for an options view. It exposes compression, update mode and path storage
 * as combo-box indexes that are cast straight to the model's enums. When built with a key root,
 * the options are loaded from that root, and each accepted change is saved back with SaveProperty
 * before a change notice is raised. For an unregistered license each setter accepts only one
 * value. Any other choice opens a register prompt owned by the main window and leaves the stored
 * option unchanged. PropertyChangedEventHandler uses reflection to mirror a property changed on
 * another object into the same-named property here.
 */
using System;
using Unity;
using ZipItModel;
using ZipItVM.Interfaces;
using ZipItVM.Implementaion;
using System.Reflection;
using System.ComponentModel;
using ZipItVM.Implementation;

namespace ZipItVM
{
	public class OptionsVM : BaseVM
	{
		/// <summary>
		/// Each index is cast directly to Compression, so a label's position is its enum number.
		/// For example, CompressionIndex 3 becomes (Compression)3.
		/// </summary>
		private static string[] _compOptions = new string[]
		                                     	{
		                                     		"Normal",
													"Best speed",
													"Best compression",
													"Store",
													"Default"
		                                     	};

		public string[] CompressionOptions
		{
			get
			{
				return _compOptions;
			}
		}

		/// <summary>
		/// Positions here are cast to UpdateMode by UpdateModeIndex in the same way.
		/// </summary>
		private static string[] _updModeOptions = new string[]
		                                          	{
		                                          		"Add and replace",
														"Add and update",
														"Add and freshen",
														"Add"
		                                          	};

		public string[] UpdateModeOptions
		{
			get
			{
				return _updModeOptions;
			}
		}

		/// <summary>
		/// Positions here are cast to FilePathStoreMethod by FilePathStoreMethodIndex in the same
		/// way.
		/// </summary>
		private static string[] _filePathStoreMethodOptions = new string[]
		                                                      	{
		                                                      		"Full path",
																	"Always relative",
																	"In archive only",
																	"No path"
		                                                      	};

		public string[] FilePathStoreMethodOptions
		{
			get
			{
				return _filePathStoreMethodOptions;
			}
		}

		/// <summary>
		/// Created inline, so the parameterless constructor also has options, left at the Options
		/// defaults.
		/// </summary>
		private Options _options = new Options();

		public OptionsVM()
		{}

		private string _keyRoot;
        public OptionsVM(string keyRoot)
        {
            _keyRoot = keyRoot;

            // A null or empty key root skips loading, and each setter then skips saving as well.
            if (!String.IsNullOrEmpty(_keyRoot))
                _options.Load(_keyRoot);            
        }

		bool _saveSettings;
		public bool SaveSettings
		{
			get
			{
				return _saveSettings;
			}
			set
			{
				_saveSettings = value;
			}
		}

		public Options Options
		{
			get
			{
				return _options;
			}
		}

        #region CopyTo

        /// <summary>
        /// Copies this view model's options into opt using Options.CopyTo.
        /// </summary>
        public void CopyTo(Options opt)
        {
            _options.CopyTo(opt);
        }

		#endregion

		#region CopyFrom

		public void CopyFrom(OptionsVM opt, bool generalOnly)
		{
			CopyFrom(opt.Options, generalOnly);
		}

		public void CopyFrom(Options opt, bool generalOnly)
		{
			// Assigns through the index setters, so the license check, saving and change notices
			// all apply. For an unregistered license, a value that is not allowed opens the
			// register prompt.
			this.CompressionIndex = ((int)opt.Compression);
			this.UpdateModeIndex = ((int)opt.UpdateMode);
			this.FilePathStoreMethodIndex = ((int)opt.FilePathStoreMethod);

			if (!generalOnly)
				throw new NotImplementedException();
		}

		#endregion

		public int CompressionIndex
		{
			get
			{
				return (int)_options.Compression;
			}
			set
			{
				// For unregistered users, any value except Normal is rejected, the stored
				// value stays the same, and no change is raised.
				if( !ZipItModel.License.Instance.IsRegistered && value != (int)Compression.Normal)
				{
					// The rejected value never reaches _options and no notice is raised, so the
					// getter keeps returning the old value.
					ShowRegisterMessageBox( "Only the best compression level is available in the unregistered version." );
				}
				else
				{
					_options.Compression = (Compression) value;

					// The value is saved before the change notice, so listeners see a value that
					// is already stored under the key root.
					if (!String.IsNullOrEmpty(_keyRoot))
						_options.SaveProperty(_keyRoot, "Compression");

					OnPropertyChanged("CompressionIndex");
				}
			}
		}
		
		public int UpdateModeIndex
		{
			get
			{
				return (int)_options.UpdateMode;
			}
			set
			{
				// For unregistered users, only AddAndReplace is accepted.
				if (!ZipItModel.License.Instance.IsRegistered && value != (int)UpdateMode.AddAndReplace)
				{
					ShowRegisterMessageBox("Only the add and replace mode is available in the unregistered version.");
				}
				else
				{
					_options.UpdateMode = (UpdateMode)value;
					
					// The value is saved under the key root only when one was given, then the
					// change is announced.
					if (!String.IsNullOrEmpty(_keyRoot))
						_options.SaveProperty(_keyRoot, "UpdateMode");

					OnPropertyChanged("UpdateModeIndex");
				}
			}
		}
		
		public int FilePathStoreMethodIndex
		{
			get
			{
				return (int)_options.FilePathStoreMethod;
			}
			set
			{
				// For unregistered users, only Relative is accepted.
				if (!ZipItModel.License.Instance.IsRegistered && value != (int)FilePathStoreMethod.Relative)
				{
					ShowRegisterMessageBox("Only full path storage is available in the unregistered version.");
				}
				else
				{
					_options.FilePathStoreMethod = (FilePathStoreMethod)value;
					
					// The value is saved under the key root only when one was given, then the
					// change is announced.
					if (!String.IsNullOrEmpty(_keyRoot))
						_options.SaveProperty(_keyRoot, "FilePathStoreMethod");
					
					OnPropertyChanged("FilePathStoreMethodIndex");
                }
			}
		}

        /// <summary>
        /// Reads the named property from sender and assigns it to the property of the same name
        /// here, so the setter's license check and save still run. For example, a CompressionIndex
        /// change on another OptionsVM copies its index. Any failure, such as no property of that
        /// name here, is swallowed.
        /// </summary>
        public void PropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                PropertyInfo pro = sender.GetType().GetProperty(e.PropertyName);
                typeof(OptionsVM).GetProperty(e.PropertyName).SetValue(this, pro.GetValue(sender, null), null);
            }
            catch { }
        }

		#region Private Methods

		/// <summary>
		/// Resolves the view registered as RegisterMessageBox and shows it modally with the given
		/// text. Its owner is the window stored as MainWindow, or null if none is stored.
		/// </summary>
		private void ShowRegisterMessageBox(string message)
		{
			IModalDialog view = ServiceLocator.Instance.Container.Resolve<IModalDialog>(SLConstants.RegisterMessageBox);
			RegisterMessageBoxVM vm = new RegisterMessageBoxVM();

			vm.Message = message;
            
			IModalDialogService serv = ServiceLocator.Instance.GetInstance<IModalDialogService>();
			IObjectStorageService service = ServiceLocator.Instance.GetInstance<IObjectStorageService>();
			IWindow owner = service.GetInstance<IWindow>(SLConstants.MainWindow);

			serv.ShowDialog(view, vm, owner);
		}

		#endregion
	}
}
