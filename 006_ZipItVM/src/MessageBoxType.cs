/*
 * Kinds of message box: error, warning or plain message.
 */
namespace ZipItVM
{
	public enum MessageBoxType
	{
		Error,
		Warning,
		Message
	}
}
