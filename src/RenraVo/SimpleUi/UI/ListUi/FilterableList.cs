using System;
using System.Collections;
using System.Collections.Generic;
using RenraVo.SimpleUi.Util;

namespace RenraVo.SimpleUi.UI.ListUi {
    /// <summary>
    /// A List that is a <code>ICollection</code> and a <code>IEnumerable</code> but not simply the <code>ICollection</code>.
    /// <para>
    /// This class handles filters and modifications of the collection via its api and this also makes it hard to implement all methods of ICollection / IEnumerable.
    /// The only exceptions are the readonly methods like 'Get(i)'.
    /// </para>
    ///
    /// <para>
    /// <code>CrudList</code>s display their data via this class. If you want filtering support you have to use many methods
    /// defined in this class, because the <code>CrudList</code> automatically react to method invocations defined here.
    /// </para>
    ///
    /// <para>
    /// Usually you want to pass the <code>FilterableList</code> into your <code>CrudList</code> implementation but you can also use
    /// this class on itself, without any ui markup.
    /// </para>
    /// </summary>
    public class FilterableList<T> : ICollection<T> {
        //observer pattern
        public Action onNowScrollingDown;

        //observer pattern
        public Action onNowScrollingUp;

        //the backing structure, containing all information
        private List<T> fullDataModelList;
        //if not null, the backing structure, containing a subset of the information, based on some filter
        private List<T> dataModelList;

        //callbacks to invoke if the 'derived' list is changed
        private Action<List<T>, List<T>, int> refreshListRequest;

        //the active filter
        // can be set via FilterableList.setFilter
        private Func<T, bool> filter;

        /// <summary>
        /// The list passed in is used as the full model directly, not copied; changing it from
        /// outside skips the refresh notifications.
        /// </summary>
        public FilterableList(List<T> list) {
            this.fullDataModelList = list;
        }

        //interfaces inherited from this class only use this list to get information or set
        // it will automatically return the filtered list (if any) or the full elements otherwise
        private List<T> currentList {
            // All reads go through this property, so Count, get, Contains and enumeration see only
            // the filtered items while a filter is set.
            get {
                if (dataModelList != null) {
                    return dataModelList;
                } else {
                    return fullDataModelList;
                }
            }
        }

        /// <summary>
        /// Apply the given filter function (or null) and refresh the list.
        /// <para>
        /// If the filter function is not null the resulting <code>currentList</code> will only contain those elements of
        /// fullDataModelList for which the filter function returns true.
        ///</para>
        ///
        /// Set null to disable filtering.
        /// </summary>
        public bool setFilter(Func<T, bool> filter) {
            // Setting a filter rebuilds the view at once; passing null brings back the full list.
            this.filter = filter;
            refreshList();
            return true;
        }

        private void applyCurrentFilterToDatamodel() {
            if (this.filter == null) {
                this.dataModelList = null;
            } else {
                // A fresh list each time, so an old list already handed to listeners keeps its
                // contents.
                this.dataModelList = new List<T>();
                foreach (T elem in fullDataModelList) {
                    if (filter(elem)) {
                        dataModelList.Add(elem);
                    }
                }
            }
        }

        /// <summary>
        /// <para>Re-receive the current information from the backing data model and re-compute the derived list that will be shown as listview.</para>
        ///
        /// <para>
        /// Optimization: 'pos' is the position of the element that has caused the refreshing. Can also be -1 if this was caused in another way possible.
        /// <br>
        /// Example:
        /// 10 new elements were added at position 35 -> pos = 35.
        /// </br>
        /// <br>
        /// 10 elements filter out elements (or other patterns) where 9 elements were added at position 36 and 1 element was added at position 300 -> pos = 36 (see further down).
        /// </br>
        /// Similar: 10 elements had their filter criteria fullfilled and hop into the list at positions 64, 30, 48, 1, 2, 100, 3, 2, 18, 999 -> pos = 1.
        /// An implementing gui-class can use the pos information to optimize for example the scrolling behaviour.
        /// If pos == -1 it is a hint that the complete data changed.
        /// </para>
        /// </summary>
        public bool refreshList(int pos = -1) {
            // The snapshot has to be taken before the filter runs again; listeners get the old and
            // new views to compare.
            List<T> oldCurrentList = currentList.Copy();
            applyCurrentFilterToDatamodel();
            return refreshListRequest.InvokeIfNotNull(oldCurrentList, currentList, pos);
        }

        public void addRefreshRequestListener(Action<List<T>, List<T>, int> refreshListener) {
            if (refreshListRequest == null) {
                refreshListRequest = refreshListener;
            } else {
                Action<List<T>, List<T>, int> existingAction = refreshListRequest;
                // Listeners are chained, newest first. There is no way to remove one, so each
                // addition keeps the earlier ones alive.
                refreshListRequest = (oldList, newList, pos) => {
                    refreshListener.InvokeIfNotNull(oldList, newList, pos);
                    existingAction.InvokeIfNotNull(oldList, newList, pos);
                };
            }
        }

        public void Add(T item) {
            fullDataModelList.Add(item);
            this.refreshList();
        }

        public bool Replace(T oldItem, T newItem) {
            bool result = fullDataModelList.Replace(oldItem, newItem);
            this.refreshList();
            return result;
        }

        /// <summary>
        /// Can optionally scroll completely to start (after jumpToStart).
        /// </summary>
        public void Insert(int pos, T item, bool jumpToStart) {
            // pos is an index into the full list; when a filter is set it need not match the
            // position shown.
            fullDataModelList.Insert(pos, item);
            if (jumpToStart) {
                // Passing 0 as pos asks the view to scroll to the start.
                this.refreshList(0);
            } else {
                this.refreshList();
            }
        }

        public bool Remove(T item) {
            bool result = fullDataModelList.Remove(item);
            // Removing an item that is not present changes nothing, so no refresh is sent.
            if (result) {
                this.refreshList();
            }
            return result;
        }

        public void Clear() {
            fullDataModelList.Clear();
            this.refreshList();
        }

        int ICollection<T>.Count {
            get {
                return currentList.Count;
            }
        }

        /// <summary>
        /// The number of elements in the <code>currentList</code> (the filtered list if a filter is active).
        /// </summary>
        internal int Count {
            get {
                return currentList.Count;
            }
        }

        public bool IsReadOnly {
            get {
                return false;
            }
        }

        internal bool isInRange(int i) {
            return currentList.isInRange(i);
        }

        /// <summary>
        /// The index is into the filtered view when a filter is set; use isInRange first, as
        /// out-of-range indexes throw.
        /// </summary>
        internal T get(int i) {
            return this.currentList[i];
        }

        public bool Contains(T item) {
            return currentList.Contains(item);
        }

        /// <summary>
        /// Copies only the currently visible items, not the full model.
        /// </summary>
        public void CopyTo(T[] array, int arrayIndex) {
            currentList.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator() {
            return currentList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return currentList.GetEnumerator();
        }
    }
}
