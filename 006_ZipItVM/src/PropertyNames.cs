namespace ZipItVM
{
	/// <summary>
	/// Names of the notifications ArchiveVM raises, each equal to its property's name; Entries
	/// stands for the entry list.
	/// </summary>
	public static class PropertyNames
	{
		public const string Archive = "Archive";
		public const string IsLoaded = "IsLoaded";
		public const string Entries = "Entries";
		public const string ArchiveEntryTree = "ArchiveEntryTree";
		public const string SFX = "SFX";
		public const string ArchiveState = "ArchiveState";
		public const string ArchiveStateDesc = "ArchiveStateDesc";
		public const string IsCancelingProcessingArchive = "IsCancelingProcessingArchive";
		public const string IsDoingLongOperation = "IsDoingLongOperation";
	}
}
