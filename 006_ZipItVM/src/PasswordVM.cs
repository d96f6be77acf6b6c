/*
 * Carries archive password arguments and the visibility of the cancel and skip-all buttons to a
 * password dialog. The parameterless constructor fills the arguments with the file name
 * "test.txt". None of the properties raise change notices.
 */
using ZipItModel.Archive;

namespace ZipItVM
{
    public class PasswordVM
	{
		private ArchivePasswordArgs _args;
		private bool _cancelButtonVisible;
		private bool _skipAllButtonVisible;

		public bool IsCancelVisible
		{
			get
			{
				return _cancelButtonVisible;
			}
			set
			{
				_cancelButtonVisible = value;
			}
		}

		public bool IsSkipAllVisible
		{
			get
			{
				return _skipAllButtonVisible;
			}
			set
			{
				_skipAllButtonVisible = value;
			}
		}

		public PasswordVM()
		{
			_args = new ArchivePasswordArgs
			        	{
			        		FileName = "test.txt"
			        	};
		}

		public PasswordVM( ArchivePasswordArgs args )
		{
			_args = args;
		}

		public ArchivePasswordArgs Args
		{
			get
			{
				return _args;
			}
		}
	}
}
