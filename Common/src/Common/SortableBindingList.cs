using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Common
{
    /// <summary>
    /// A BindingList that a DataGridView can sort by clicking a column header. Sorting reorders
    /// the list itself, so the grid and every other user of the list see the same order.
    /// </summary>
    public class SortableBindingList<T> : BindingList<T>
    {
        private bool mIsSorted;
        private ListSortDirection mSortDirection;
        private PropertyDescriptor mSortProperty;

        public SortableBindingList() : base()
        {
        }

        protected override bool SupportsSortingCore => true;

        protected override bool IsSortedCore => mIsSorted;

        protected override ListSortDirection SortDirectionCore => mSortDirection;

        protected override PropertyDescriptor SortPropertyCore => mSortProperty;

        protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
        {
            IEnumerable<T> sorted = (direction == ListSortDirection.Ascending)
                ? Items.OrderBy(item => prop.GetValue(item), Comparer<object>.Default)
                : Items.OrderByDescending(item => prop.GetValue(item), Comparer<object>.Default);
            List<T> items = sorted.ToList();

            // Items is the list itself; refilling it in place keeps every reference to the list
            // valid, and one Reset tells the grid to redraw.
            Items.Clear();
            foreach (T item in items)
            {
                Items.Add(item);
            }

            mSortProperty = prop;
            mSortDirection = direction;
            mIsSorted = true;
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        protected override void RemoveSortCore()
        {
            mIsSorted = false;
            mSortProperty = null;
        }
    }
}
