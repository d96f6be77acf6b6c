/*
 * Carries the archive overwrite arguments and an icon to an overwrite dialog. The parameterless
 * constructor supplies fresh arguments, and Icon raises no change notice.
 */
using ZipItModel.Archive;
using System.Windows.Media.Imaging;

namespace ZipItVM
{
	public class OverwriteVM
	{
        private ArchiveOverwriteArgs _args;
		private BitmapImage _icon;

        public OverwriteVM()
        {
            _args = new ArchiveOverwriteArgs();
        }

		public OverwriteVM(ArchiveOverwriteArgs args )
		{
			_args = args;
		}

		public ArchiveOverwriteArgs Args
		{
			get
			{
				return _args;
			}
		}

		public BitmapImage Icon
		{
			get
			{
				return _icon;
			}
			set
			{
				_icon = value;
			}
		}
	}
}
