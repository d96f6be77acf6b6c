/*
 * Static strings computed once on first use. Product, Root and MRevision come from the same calls
 * License uses for its key prefix, registry key and version.
 */
namespace ZipItModel
{
    public static class Rev
    {
		public static string MessagingService = a.ac(-510520858);
		public static string Product = a.ac(-510520900);
		public static string Revision = a.ac(-510520865);
		public static string MRevision = a.ac(-510520991);
		public static string Root = a.ac(-510521083);
        public static string K = a.ac(-510521042);
    }
}
