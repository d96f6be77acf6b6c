/*
 * Holds drag data: either an archive entry, or a path and file name pair. Which one is set depends
 * on which of its two private constructors builds it.
 */
using System.IO;
using IO = System.IO;
using System.Windows;
using ZipItModel;
using Microsoft.Win32;

namespace ZipItVM.Helpers
{
	public class DragConteiner
	{
		private string _path;
		private string _filename;
		private IArchiveEntry _entry;

		private DragConteiner(string archivePath, IArchiveEntry entry)
		{
			_entry = entry;
		}

		private DragConteiner(string path, string filename)
		{
			_path = path;
			_filename = filename;
		}

		public void DropHandler(IO.Stream output)
		{
		}
	}
}
