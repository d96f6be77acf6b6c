/*
 * Lists archive states, each with a matching Updating variant.
 */
namespace ZipItVM
{
	public enum ArchiveState
	{
		NoArchive, 
		NoArchiveUpdating,
		New,
		NewUpdating,
		Opened,
		OpenedUpdating
	}
}
