using System.ComponentModel;

namespace ZipItVM
{
	/// <summary>
	/// Base for view models that raise INotifyPropertyChanged; derived classes pass the exact
	/// property name so bindings refresh.
	/// </summary>
	public class BaseVM : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
