/*
 * Plain holder for a message box's type, title, message and OK button text. It raises no change
 * notices, so its values should be set before the dialog is shown.
 */
using System;
namespace ZipItVM
{
	public class MessageBoxVM
	{
		private MessageBoxType _type;
		private string _title;
		private string _message;
		private string _okButtonTitle;

		public MessageBoxVM()
		{}

		public MessageBoxType Type
		{
			get
			{
				return _type;
			}
			set
			{
				_type = value;
			}
		}

		public string Title
		{
			get
			{
				return _title;
			}
			set
			{
				_title = value;
			}
		}

		public string Message
		{
			get
			{
				return _message;
			}
			set
			{
				_message = value;
			}
		}

		public string OKButtonTitle
		{
			get
			{
				return _okButtonTitle;
			}
			set
			{
				_okButtonTitle = value;
			}
		}
	}
}
