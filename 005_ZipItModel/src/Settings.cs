/*
 * TempDir is recomputed on each read as the executing assembly's directory followed by a fixed
 * suffix.
 */
using System.Reflection;
using System.IO;

namespace ZipItModel
{
	public static class Settings
	{
		public static string TempDir
		{
			get
			{
				return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + a.ac(-510521303);
			}
		}
	}
}
