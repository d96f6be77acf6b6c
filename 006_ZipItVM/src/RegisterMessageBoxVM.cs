/*
 * Holds the text shown by the register prompt that OptionsVM opens.
 */
namespace ZipItVM
{
	public class RegisterMessageBoxVM
	{
		private string _message;

		public RegisterMessageBoxVM()
		{}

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
	}
}
