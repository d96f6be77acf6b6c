using System;
using CommonUtils;
using ZipItModel;

namespace ZipItVM
{
    // Since a Path in ArchiveUpdate is a full (internal) path, there is no
    // Common Root pattern shared among other ArchiveUpdate instances.
    // ArchiveUpdate and ArchiveTreeVM are different because ArchiveTreeVM
    // represents a virtual file system that works like an actual file system
    // that has a common root path.
    public class ArchiveUpdate
    {
        /// <summary>
        /// One pending change per entry; replacing is modeled as Add with Overwrite set.
        /// </summary>
        public enum UpdateMethod
        { Keep, Add, Remove }
        #region Entry
        IArchiveEntry m_entry;
        public IArchiveEntry Entry
        {
            get { return m_entry; }
        }
        void Entry_set(IArchiveEntry val)
        {
            m_entry = val;
        }
        #endregion
        #region Path
        PathEx m_path = new PathEx();
        public PathEx Path
        {
            get { return m_path; }
        }
        #endregion
        #region ArchivePath
        PathEx m_archivePath = new PathEx();
        public PathEx ArchivePath
        {
            get { return m_archivePath; }
        }
        #endregion
        #region Method
        UpdateMethod m_method;
        public UpdateMethod Method
        {
            get { return m_method; }
            set { m_method = value; }
        }
        #endregion
        #region UpdateTarget
        ArchiveEntryTreeVM m_vmUpdateTarget;
        public ArchiveEntryTreeVM UpdateTarget
        {
            get { return m_vmUpdateTarget; }
        }
        void UpdateTarget_set(ArchiveEntryTreeVM val)
        {
            m_vmUpdateTarget = val;
        }
        #endregion
        #region Password
        // this value will be applied when Method == add||replace
        // for keep or remove, password directive in entry determines while unzipping.
        string m_sPassword;
        public string Password
        {
            get { return m_sPassword; }
        }
        void Password_set(string val)
        {
            m_sPassword= val;
        }
        #endregion
        #region IsToBeOverwritten
        // these value will be applied when Method == add||replace
        // if true, existing file with same name in archive will be overwritten.
        bool m_bOverwrite;
        public bool Overwrite
        {
            get { return m_bOverwrite; }
        }
        void Overwrite_set(bool val)
        {
            m_bOverwrite = val;
        }
        #endregion

        // For keep and remove
        public ArchiveUpdate(IArchiveEntry entry)
        {
            // The entry must not be null; its FullPath is read straight away. Source and archive
            // paths start out the same.
            Entry_set(entry);
            Method = UpdateMethod.Keep;
            Path.OriginalPath = entry.FullPath;
            ArchivePath.Copy(Path);
            Overwrite_set(false);
        }
        // For add
        public ArchiveUpdate(UpdateMethod method, string path, string password)
        {
            Method = method;
            Path.OriginalPath = path;
            // The archive-side path mirrors the source path, so the file is stored under the same
            // name.
            ArchivePath.Copy(Path);
            Password_set(password);
            Overwrite_set(false);
        }
        // For replace
        public ArchiveUpdate(UpdateMethod method, string path, string archivePath, string password)
        {
            Method = method;
            Path.OriginalPath = path;
            // Separate archive path lets a source file be stored under another name.
            ArchivePath.OriginalPath = archivePath;
            Password_set(password);
            Overwrite_set(true);
        }
        // For add(+overwrite)
        public ArchiveUpdate(UpdateMethod method, PathEx path, PathEx archivePath, string password, bool bOverwrite)
        {
            Method = method;
            Path.Copy(path);
            ArchivePath.Copy(archivePath);
            Password_set(password);
            Overwrite_set(bOverwrite);
        }
        
        /// <summary>
        /// Links once to its tree node; a second link throws until RemoveChildTreeNode clears it.
        /// </summary>
        public void SetChildTreeNode(ArchiveEntryTreeVM node)
        {
            if (UpdateTarget != null)
                throw new InvalidOperationException("already set Archive to ArchiveEntryTreeVM");
            UpdateTarget_set(node);
        }
        public void RemoveChildTreeNode()
        {
            UpdateTarget_set(null);
        }
    }
}
