// STAND-IN for VirtualFileDataObject, outside code that can't be had. Rather than handing the
// files to the drop target while it reads them, it writes each file through its StreamContents
// into a temp folder between the start and end actions, then starts a file drop of them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace ZipItVM
{
	public class VirtualFileDataObject
	{
		private readonly Action _startAction;
		private readonly Action _endAction;
		private IEnumerable<FileDescriptor> _files = new FileDescriptor[0];

		public VirtualFileDataObject(Action startAction, Action endAction)
		{
			_startAction = startAction;
			_endAction = endAction;
		}

		/// <summary>
		/// One file of the drop; Name is its path below the dropped items, e.g. "docs\a.txt".
		/// </summary>
		public class FileDescriptor
		{
			public string Name { get; set; }
			public long? Length { get; set; }
			public DateTime? ChangeTimeUtc { get; set; }
			public Action<Stream> StreamContents { get; set; }
		}

		public void SetData(IEnumerable<FileDescriptor> files)
		{
			_files = files;
		}

		/// <summary>
		/// The files are written on a worker thread while the calling dispatcher keeps running,
		/// so the start and end actions and the progress they show can run on it. A failed write
		/// is thrown here and no drag starts.
		/// </summary>
		public static DragDropEffects DoDragDrop(DependencyObject dragSource, VirtualFileDataObject dataObject, DragDropEffects allowedEffects)
		{
			string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			List<string> items = new List<string>();
			Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
			DispatcherFrame frame = new DispatcherFrame();

			dataObject._startAction();
			Task writing = Task.Run(() =>
			{
				foreach (FileDescriptor file in dataObject._files)
				{
					string name = file.Name.TrimStart('\\');
					string path = Path.Combine(folder, name);
					Directory.CreateDirectory(Path.GetDirectoryName(path));
					using (FileStream stream = File.Create(path))
					{
						file.StreamContents(stream);
					}
					if (file.ChangeTimeUtc.HasValue)
						File.SetLastWriteTimeUtc(path, file.ChangeTimeUtc.Value);

					string item = Path.Combine(folder, name.Split('\\')[0]);
					if (!items.Contains(item))
						items.Add(item);
				}
			});
			// The frame ends once what the end action posted to the dispatcher has run.
			writing.ContinueWith(t =>
			{
				dataObject._endAction();
				dispatcher.BeginInvoke(new Action(() => frame.Continue = false));
			});
			Dispatcher.PushFrame(frame);
			writing.Wait();

			return DragDrop.DoDragDrop(dragSource ?? Application.Current.MainWindow,
				new DataObject(DataFormats.FileDrop, items.ToArray()), allowedEffects);
		}
	}
}
