/*
 * Adds in-place sorting to ObservableCollection. It sorts the backing Items list directly, then
 * raises one Reset event, so bound views refresh once. The whole-list overloads pass a null
 * comparer, which sorts with T's default comparer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace CommonUtils
{
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        public ObservableCollectionEx()
        {
        }

        public void Sort()
        { 
            this.Sort(0,this.Count,null);
        }

        public void Sort(IComparer<T> comparer)
        {
            this.Sort(0, this.Count, comparer);
        }

        public void Sort(int index, int count, IComparer<T> comparer)
        {
            (Items as List<T>).Sort(index, count, comparer);
            base.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
