/*
 * Turns file extensions into WPF BitmapImage icons by asking the Windows shell for the icon of a
 * throwaway file with that extension, and caches the results per extension in separate small and
 * large dictionaries. FindIcon normalizes the extension and returns a cached image, or calls Add,
 * which creates an empty file under Settings.TempDir, fetches its shell icon, deletes the file and
 * converts the icon through CreateImage into a PNG-backed BitmapImage. Callers must first register
 * a fallback image under the empty key in each dictionary they use, because blank extensions and
 * failed lookups return that entry. Instance lazily creates one shared object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using System.Drawing.Imaging;
using System.Drawing;

namespace ZipItModel.IconManager
{
    public class IconManager
    {
        /// <summary>
        /// SHGFI_ICON is combined with one size flag; because SHGFI_LARGEICON is zero, SHGFI_ICON
        /// alone yields the large icon.
        /// </summary>
        public const uint SHGFI_ICON = 0x100;
        public const uint SHGFI_LARGEICON = 0x0;    // 'Large icon
        public const uint SHGFI_SMALLICON = 0x1;    // 'Small icon

        /// <summary>
        /// The field order and the fixed string lengths set the marshaled size that GetSmallIcon
        /// and GetLargeIcon pass as the size argument.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SHFILEINFO
        {
            public IntPtr handle;
            public IntPtr index;
            public uint attr;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=260)]
            public string display;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=80)]
            public string type;
        }

        [DllImport("shell32.dll")]
        public static extern IntPtr SHGetFileInfo(string path, uint fattrs, ref SHFILEINFO sfi, int size, uint flags);

        [DllImport("user32.dll")]
        public static extern bool DestroyIcon(IntPtr handle);

        private static IconManager instance;
	    /// <summary>
	    /// Keys are trimmed extensions without a leading dot, and the empty key holds the fallback
	    /// image; the default comparer is case-sensitive, so "TXT" and "txt" are cached separately.
	    /// </summary>
	    private Dictionary<string, BitmapImage> smallIcons;
	    private Dictionary<string, BitmapImage> largeIcons;

        public IconManager()
        {
            smallIcons = new Dictionary<string, BitmapImage>();
            largeIcons = new Dictionary<string, BitmapImage>();
        }

        /// <summary>
        /// The shell fills the struct with an icon handle for the path. The Icon returned owns a
        /// copy of it, and the shell's handle is destroyed.
        /// </summary>
        public static System.Drawing.Icon GetSmallIcon(string path)
        {
            SHFILEINFO x = new SHFILEINFO();
            SHGetFileInfo(path, 0, ref x, Marshal.SizeOf(x), SHGFI_ICON | SHGFI_SMALLICON);
            System.Drawing.Icon icon = (System.Drawing.Icon)System.Drawing.Icon.FromHandle(x.handle).Clone();
            DestroyIcon(x.handle);
            return icon;
        }

        /// <summary>
        /// Works like GetSmallIcon but with the large-icon flag; the shell's handle is destroyed
        /// once the clone owns its own copy.
        /// </summary>
        public static System.Drawing.Icon GetLargeIcon(string path)
        {
            SHFILEINFO x = new SHFILEINFO();
            SHGetFileInfo(path, 0, ref x, Marshal.SizeOf(x), SHGFI_ICON | SHGFI_LARGEICON);
            System.Drawing.Icon icon = (System.Drawing.Icon)System.Drawing.Icon.FromHandle(x.handle).Clone();
            DestroyIcon(x.handle);
            return icon;
        }

        public static IconManager Instance
        {
            get
            {
                if (instance == null)
                    instance = new IconManager();

                return instance;
            }
        }

        public BitmapImage GetIconByExtension(string extension)
        {
            return FindIcon(extension, smallIcons, false);
        }

        public BitmapImage GetIconByExtensionLarge(string extension)
        {
            return FindIcon(extension, largeIcons, true);
        }

		/// <summary>
		/// Example: " .Doc " trims to ".Doc", then becomes "Doc". A lone "." becomes the empty key
		/// and returns the fallback. If no fallback entry was registered, the empty-key lookups
		/// throw KeyNotFoundException.
		/// </summary>
		private BitmapImage FindIcon(string extension, Dictionary<string, BitmapImage> dit, bool isLarge)
        {
            if (string.IsNullOrEmpty(extension) || extension.Trim() == string.Empty)
                return dit[string.Empty];

            string ext = extension.Trim();
            if (ext[0] == '.')
                ext = ext.Remove(0, 1);

            // A name stored with a null image is also found here, so this lookup can return null.
            if (dit.ContainsKey(ext))
                return dit[ext];

            // Add stores the new image in the dictionary itself, so the next call for this
            // extension is served from the cache.
            BitmapImage image = Add(ext, dit, isLarge);
            if (image == null)
                return dit[string.Empty];

            return image;
        }
		
		/// <summary>
		/// Writes only to the small-icon dictionary and replaces any existing entry with the same
		/// name.
		/// </summary>
		public void AddBitmapImage(string name, BitmapImage image)
		{
			smallIcons[name] = image;
		}
		        
        public BitmapImage AddBitmap(string name, Bitmap image)
        {
            return CreateImage(name, image, smallIcons);
        }

        public BitmapImage AddBitmapLarge(string name, Bitmap image)
        {
            return CreateImage(name, image, largeIcons);
        }

		/// <summary>
		/// The Bitmap is encoded as PNG into one stream, whose bytes are copied into a fresh
		/// MemoryStream for the BitmapImage. A null image stores null under the name, and that null
		/// is what later lookups return.
		/// </summary>
		private BitmapImage CreateImage(string name, Bitmap image, Dictionary<string, BitmapImage> dit)
        {
            BitmapImage ebm = null;
            if (image != null)
            {
                MemoryStream ms = new MemoryStream();
                image.Save(ms, ImageFormat.Png);
                ebm = new BitmapImage();
                ebm.BeginInit();
                ebm.StreamSource = new System.IO.MemoryStream(ms.ToArray());
                ebm.EndInit();
            }
            dit[name] = ebm;
            return ebm;
        }

		/// <summary>
		/// Any exception from creating the directory, creating or deleting the file, or the shell
		/// call is swallowed. If no icon was obtained, Add returns null and FindIcon falls back to
		/// the empty-key image.
		/// </summary>
		private BitmapImage Add(string name, Dictionary<string, BitmapImage> dit, bool isLarge)
        {
			System.Drawing.Icon ico = null;
            if (ico == null)
            {
                try
                {
                    if (!System.IO.Directory.Exists(Settings.TempDir))
                    {
                        System.IO.Directory.CreateDirectory(Settings.TempDir);
                    }

                    // The file is created empty, so the icon the shell returns depends only on the
                    // extension appended at the end of the path.
                    string path = Settings.TempDir + a.ac(-510519321) + name;
                    using (var destinationStream = File.Create(path))
                    {
                        if (isLarge)
                            ico = GetLargeIcon(path);
                        else
                            ico = GetSmallIcon(path);
                    }

                    // If the delete throws, the icon has already been assigned, so it is still
                    // converted and cached below.
                    File.Delete(path);
                }
                catch
                {
                }
            }

            if (ico == null)
                return null;

            // CreateImage copies the bitmap's bytes, so the bitmap and the icon are freed after it.
            using (ico)
            using (Bitmap bmp = ico.ToBitmap())
            {
                return CreateImage(name, bmp, dit);
            }
        }
    }
}
