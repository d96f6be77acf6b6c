/*
 * Adapts a DotNetZip ZipEntry to IArchiveEntry. The name parts are split once in the constructor
 * and cached in fields. The folder flag, encryption flag, date and size are read live from the
 * wrapped entry on every access.
 */
using System;
using Ionic.Zip;

namespace ZipItModel.SharpZLib
{
    /// <summary>
    /// Wraps a DotNetZip entry and exposes its name, folder path and extension derived once
    /// from the entry's file name.
    /// </summary>
    class DNZArchiveEntry : IArchiveEntry
    {
        /// <summary>
        /// Null when the parameterless constructor is used; ModDate and Size then fall back to
        /// defaults.
        /// </summary>
        private ZipEntry m_Entry;
        private string m_Name;
        private string m_FullPath;
        private string m_Path;
        private string m_Extension;

        public DNZArchiveEntry()
        {

        }

        public DNZArchiveEntry(ZipEntry aEntry)
        {
            m_Entry = aEntry;
            setNames(m_Entry.FileName);
        }

        /// <summary>
        /// Separators are turned into backslashes first, so the split on the last backslash sees
        /// one separator form.
        /// </summary>
        private void setNames(string aFilePath)
        {
            setFullPath(aFilePath.Replace(@"/", @"\"));
            // Trimming runs on the whole path here and again on each part below, so spaces around
            // a separator are dropped too.
            setFullPath(FullPath.Trim());

            int Position = FullPath.LastIndexOf(@"\");
            bool Found = Position >= 0;

            if (!Found)
            {
                // A name with no separator is at the root, so Path is empty and Name is the whole
                // path.
                setPath(string.Empty);
                setName(FullPath);
            }
            else
            {
                setPath(FullPath.Substring(0, Position).Trim());
                // Example: dir/sub/file.tar.gz gives Path dir\sub and Name file.tar.gz; a trailing
                // separator, as in dir\, gives Path dir and an empty Name.
                setName(FullPath.Substring(Position + 1, FullPath.Length - Position - 1).Trim());
            }

            // The last dot wins, so file.tar.gz yields gz, and a leading dot, as in .hidden,
            // yields hidden.
            Position = Name.LastIndexOf(".");
            Found = Position >= 0;

            if (Found)
                setExtension(Name.Substring(Position + 1, Name.Length - Position - 1));
            else
                setExtension(string.Empty);
        }

        public string Name
        {
            get
            {
                return m_Name;
            }
        }

        private void setName(string aName)
        {
            m_Name = aName;
        }

        public string FullPath
        {
            get
            {
                return m_FullPath;
            }
        }

        private void setFullPath(string aFullPath)
        {
            m_FullPath = aFullPath;
        }

        public string Path
        {
            get
            {
                return m_Path;
            }
        }

        private void setPath(string aPath)
        {
            m_Path = aPath;
        }

        public string Extension
        {
            get
            {
                return m_Extension;
            }
        }

        private void setExtension(string aExtension)
        {
            m_Extension = aExtension;
        }

        public bool IsFolder
        {
            get
            {
                return m_Entry.IsDirectory;
            }
        }

        public bool IsEncrypted
        {
            get
            {
                // Any algorithm other than None counts as encrypted.
                return m_Entry.Encryption != EncryptionAlgorithm.None;
            }
        }
        public ZipEntry GetZipEntry()
        {
            return m_Entry;
        }

        /// <summary>
        /// Only the live properties follow the new entry; Name, FullPath, Path and Extension keep
        /// the values split from the previous one.
        /// </summary>
        public void SetZipEntry(ZipEntry aEntry)
        {
            m_Entry = aEntry;
        }

        public DateTime ModDate
        {
            get
            {
                // A missing entry reports default(DateTime) instead of throwing.
                return m_Entry == null ? new DateTime() : m_Entry.LastModified;
            }
        }

        public long Size
        {
            get
            {
                return m_Entry == null ? 0 : m_Entry.UncompressedSize;
            }
        }
    }
}
