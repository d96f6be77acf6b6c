/*
 * Each node of a bindable archive tree holds a parent link, a child collection and at most one
 * ArchiveUpdate. Children are kept in order as they are added: folders first, then by name. While
 * the attached update carries an Entry, Size, ModDate, IsFolder and IsFile read from that entry.
 * Otherwise they fall back to the node's own fields, which the constructors and setters fill.
 * IsNewFile and IsUpdatedFile sort entry-less updates by Method and Overwrite. Setting IsExpanded
 * to true walks up through Parent and expands every ancestor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media.Imaging;
using CommonUtils;
using ZipItModel;

namespace ZipItVM
{
    public class ArchiveEntryTreeVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Changed only through Parent_set, which AddChild, RemoveChild and RemoveChildren call, so
        /// it stays consistent with the parent's Children.
        /// </summary>
        private ArchiveEntryTreeVM m_parent = null;
        /// <summary>
        /// Holds at most one update: SetArchiveUpdate refuses to replace it until
        /// RemoveArchiveUpdate clears it.
        /// </summary>
        private ArchiveUpdate m_update = null;
        private ObservableCollectionEx<ArchiveEntryTreeVM> m_children = new ObservableCollectionEx<ArchiveEntryTreeVM>();
        private PathEx m_path = new PathEx();
        /// <summary>
        /// Fallback size, used only while no update with an Entry is attached; the same holds for
        /// m_modDate.
        /// </summary>
        private long m_nSize = 0;
        private DateTime m_modDate = new DateTime();
        /// <summary>
        /// Fallback folder flag. IsNewFile and IsUpdatedFile read it directly, and SetArchiveUpdate
        /// overwrites it when the update has an Entry.
        /// </summary>
        private bool m_bIsFolder=false;
        private bool m_bIsExpanded = false;
        private bool m_bIsSelected = false;
        /// <summary>
        /// Backing delegate for PropertyChanged; the custom accessors update it with a
        /// compare-exchange loop instead of a lock.
        /// </summary>
        private PropertyChangedEventHandler es_propertyChanged;
        private BitmapImage m_icon = null;

        public ArchiveEntryTreeVM(ArchiveUpdate update)
        {
            SetArchiveUpdate(update);
        }
        /// <summary>
        /// Builds a node with no update: name becomes the path and isFolder becomes the fallback
        /// folder flag that IsFolder returns.
        /// </summary>
        public ArchiveEntryTreeVM(string name, bool isFolder)
        {
            m_path.OriginalPath = name;
            m_bIsFolder = isFolder;
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            // Reads the current delegate, builds the combined one and swaps it in only if the
            // field still holds what was read. If another thread changed it in between,
            // CompareExchange returns a different delegate and the loop retries, so concurrent
            // subscriptions are not lost.
            add
            {
                PropertyChangedEventHandler oldHandler, currentHandler;
                do
                {
                    oldHandler = es_propertyChanged;
                    PropertyChangedEventHandler newHandler
                        = (PropertyChangedEventHandler)Delegate.Combine(oldHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(
                        ref es_propertyChanged, newHandler, oldHandler);
                } while (currentHandler != oldHandler);

            }
            // Same retry loop as add, with Delegate.Remove, so concurrent unsubscriptions are not
            // lost.
            remove
            {
                PropertyChangedEventHandler oldHandler, currentHandler;
                do
                {
                    oldHandler = es_propertyChanged;
                    PropertyChangedEventHandler newHandler
                        = (PropertyChangedEventHandler)Delegate.Remove(oldHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(
                        ref es_propertyChanged, newHandler, oldHandler);
                } while (currentHandler != oldHandler);
            }
        }
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (es_propertyChanged != null)
                es_propertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Throws on null and on a second call while an update is still attached. The folder flag
        /// is copied only from an update that has an Entry; updates without one keep the flag the
        /// node already had. The path is copied from ArchivePath, so Name reflects the location
        /// inside the archive. No change notification is raised.
        /// </summary>
        public void SetArchiveUpdate(ArchiveUpdate update)
        {
            if (update == null)
                throw new ArgumentNullException();

            if (m_update != null)
                throw new InvalidOperationException("already set ArchiveUpdate object.");

            m_update = update;
            // folder entry/folder update + file entry/folder update
            if (update.Entry != null)
                m_bIsFolder = m_update.Entry.IsFolder;
            m_path.Copy(update.ArchivePath);
        }
        /// <summary>
        /// Detaches the update so SetArchiveUpdate may be called again. Size, ModDate and IsFolder
        /// then revert to the fallback fields, while the copied path stays as it was.
        /// </summary>
        public void RemoveArchiveUpdate()
        {
            m_update = null;
        }

        #region Children
        public ObservableCollectionEx<ArchiveEntryTreeVM> Children
        {
            get { return m_children; }
        }
        /// <summary>
        /// Inserts before the first child that compares greater than or equal to the new one.
        /// Example: children [folder "b", file "a", file "c"] plus file "b". Folder b sorts first
        /// (-1), file "a" sorts before "b", and file "c" compares greater, so the new child goes in
        /// at index 2. Duplicates are not rejected, and an equal name lands before the existing
        /// child.
        /// </summary>
        public void AddChild(ArchiveEntryTreeVM child)
        {
            ArchiveEntryVMComparer comp = new ArchiveEntryVMComparer();
            int i=0;
            for (; i < m_children.Count; i++)
            {
                if (comp.Compare(m_children[i], child) >= 0)
                {
                    m_children.Insert(i, child);
                    break;
                }
            }
            // Reached with i equal to Count only if the loop never broke. After an insert inside
            // the loop, Count has grown by one, so this does not insert twice.
            if (i == m_children.Count)
                m_children.Insert(i, child);
            child.Parent_set(this);
        }
        /// <summary>
        /// Rejects a null child or one whose Parent is not this node, then unlinks it before
        /// removing it from the collection.
        /// </summary>
        public void RemoveChild(ArchiveEntryTreeVM child)
        {
            if (child == null || child.Parent != this)
                throw new ArgumentException("child");
            child.Parent_set(null);
            m_children.Remove(child);
        }
        /// <summary>
        /// Clears every child's parent link before emptying the collection, so no detached node
        /// keeps pointing back here.
        /// </summary>
        public void RemoveChildren()
        {
            foreach (ArchiveEntryTreeVM child in Children)
                child.Parent_set(null);
            m_children.Clear();
        }
        #endregion
        #region Parent
        public ArchiveEntryTreeVM Parent
        {
            get { return m_parent; }
        }
        private void Parent_set(ArchiveEntryTreeVM val)
        {
            m_parent = val;
        }
        #endregion
        #region ArchiveUpdate
        public ArchiveUpdate ArchiveUpdate
        {
            get { return m_update; }
        }
        private void ArchiveUpdate_set(ArchiveUpdate val)
        {
            m_update = val;
        }
        #endregion
        #region Path
        public PathEx Path
        {
            get { return m_path; }
        }
        public string Name   // ARCHIVE path version
        {
            get { return m_path.Name; }
        }
        /// <summary>
        /// Raises "Path" only; bindings to Name receive no notification of the change.
        /// </summary>
        public void SetPath(string path)
        {
            m_path.OriginalPath = path;
            OnPropertyChanged("Path");
        }
        #endregion
        #region Size
        /// <summary>
        /// The setter writes only the fallback, so while an entry-backed update is attached,
        /// setting Size has no visible effect; ModDate behaves the same way.
        /// </summary>
        public long Size
        {
            get 
            {
                if (m_update != null && m_update.Entry != null)
                    return m_update.Entry.Size;
                return m_nSize; 
            }
            set { m_nSize = value; }
        }
        #endregion
        #region ModDate
        public DateTime ModDate
        {
            get 
            {
                if (m_update != null && m_update.Entry != null)
                    return m_update.Entry.ModDate;
                return m_modDate; 
            }
            set { m_modDate = value; }
        }
        #endregion
        #region IsFolder
        public bool IsFolder
        {
            get 
            {
                if (m_update != null && m_update.Entry != null)
                    return m_update.Entry.IsFolder;
                return m_bIsFolder; 
            }
        }
        public bool IsFile
        {
            get 
            {
                if (m_update != null && m_update.Entry != null)
                    return !m_update.Entry.IsFolder;
                return !m_bIsFolder;
            }
        }
        #endregion
        #region IsNew
        /// <summary>
        /// True only for an entry-less update that is not flagged as a folder, has Method Add and
        /// has Overwrite false. IsUpdatedFile is the same test with Overwrite true, so at most one
        /// of the two is true.
        /// </summary>
        public bool IsNewFile
        {
            get 
            {
                if (m_update == null || m_update.Entry != null)
                    return false;
                if (m_bIsFolder == true)
                    return false;
                if (m_update.Method == ArchiveUpdate.UpdateMethod.Add && 
                    m_update.Overwrite == false)
                    return true; 
                return false; 
            }
        }
        #endregion
        #region IsUpdated
        public bool IsUpdatedFile
        {
            get
            {
                if (m_update == null || m_update.Entry != null)
                    return false;
                if (m_bIsFolder == true)
                    return false;
                if (m_update.Method == ArchiveUpdate.UpdateMethod.Add &&
                    m_update.Overwrite == true)
                    return true;
                return false;
            }
        }
        #endregion
        #region IsEncrypted
        /// <summary>
        /// An existing entry reports its own flag; an entry-less update counts as encrypted
        /// whenever it carries a non-empty password.
        /// </summary>
        public bool IsEncrypted
        {
            get 
            {
                if (m_update == null)
                    return false;
                // existing entry
                if (m_update.Entry != null)
                    return m_update.Entry.IsEncrypted;
                // new archive + new update : added,replaced file
                if (!String.IsNullOrEmpty(m_update.Password))
                    return true;
                return false;
            }
        }
        #endregion
        #region Icon
        public BitmapImage Icon
        {
            get { return m_icon; }
            set { m_icon = value; }
        }
        #endregion


        #region Sort
        /// <summary>
        /// Sorts this level, then recurses into each child, so the whole subtree ends up
        /// folder-first and then by name.
        /// </summary>
        public void Sort()
        {
            Children.Sort(new FolderFirstComparer());
            foreach (ArchiveEntryTreeVM node in Children)
                node.Sort();
        }
        private sealed class FolderFirstComparer : IComparer<ArchiveEntryTreeVM>
        {
            public int Compare(ArchiveEntryTreeVM x, ArchiveEntryTreeVM y)
            {
                if (x.IsFolder == true && y.IsFolder == false)
                    return -1;
                if (y.IsFolder == true && x.IsFolder == false)
                    return 1;
                // Path.Name is the same value Name returns, so this order matches
                // ArchiveEntryVMComparer. String.Compare here is culture-sensitive and
                // case-sensitive.
                return String.Compare(x.Path.Name, y.Path.Name);
            }
        }
        #endregion
        #region IsExpanded
        /// <summary>
        /// Notifies only on an actual change, but propagates upward whenever the value is true, so
        /// expanding a deep node expands every ancestor up to the root. Setting false collapses
        /// only this node.
        /// </summary>
        public bool IsExpanded
        {
            get { return m_bIsExpanded; }
            set
            {
                if (value != m_bIsExpanded)
                {
                    m_bIsExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }

                // Expand all the way up to the root.
                if (m_bIsExpanded && Parent != null)
                    Parent.IsExpanded = true;
            }
        }
        #endregion
        #region IsSelected
        public bool IsSelected
        {
            get { return m_bIsSelected; }
            set
            {
                if (value != m_bIsSelected)
                {
                    m_bIsSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Orders folders before files and otherwise by String.Compare on Name; it returns 0 only for
    /// two nodes of the same kind with equal names.
    /// </summary>
    public class ArchiveEntryVMComparer : IComparer<ArchiveEntryTreeVM>
    {
        public ArchiveEntryVMComparer()
        {
        }

        public int Compare(ArchiveEntryTreeVM x, ArchiveEntryTreeVM y)
        {
            if (x.IsFolder == true && y.IsFolder == false)
                return -1;
            if (y.IsFolder == true && x.IsFolder == false)
                return 1;
            return String.Compare(x.Name, y.Name);
        }

    }
}
