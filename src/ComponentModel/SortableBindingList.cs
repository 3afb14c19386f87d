/*
 * Extends BindingList with sorting by a PropertyDescriptor. ApplySortCore sorts the wrapped list
 * in place with a comparer from PropertyComparerFactory, which closes PropertyComparer over the
 * property's runtime type so that values compare with Comparer<U>.Default. It then raises a Reset
 * so bound views reread the list. Sorting happens only when the wrapped list is a List<T>;
 * otherwise the call has no effect.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace ZalriTra.KzdLib.ComponentModel
{
    public class SortableBindingList<T> : BindingList<T>
    {

        PropertyDescriptor sortProperty;
        ListSortDirection sortDirection;
        bool isSorted;

        public SortableBindingList(IList<T> list)
           : base(list)
        {
        }

        /// <summary>
        /// List.Sort is not stable, so items with equal keys may change relative order. Reordering
        /// the inner list bypasses BindingList's per-item events, which is why a single Reset with
        /// index -1 follows.
        /// </summary>
        protected override void ApplySortCore(PropertyDescriptor property, ListSortDirection direction)
        {
            // Items is the list given to the constructor, so a caller's List<T> is reordered as
            // well.
            if (Items is List<T> items)
            {
                // Apply sort
                items.Sort(PropertyComparerFactory.Factory<T>(property, direction));
                //Set Sorted flag
                this.isSorted = true;
                //Save sort details
                this.sortProperty = property;
                this.sortDirection = direction;
                // Notify
                this.OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
            }
        }

        protected override bool SupportsSortingCore { get { return true; } }
        protected override void RemoveSortCore()
        {
        }
        protected override bool IsSortedCore { get { return this.isSorted; } }
        protected override PropertyDescriptor SortPropertyCore { get { return this.sortProperty; } }
        protected override ListSortDirection SortDirectionCore { get { return this.sortDirection; } }
    }
    public static class PropertyComparerFactory
    {
        /// <summary>
        /// Uses reflection because the property type is known only at run time. For an int property
        /// the result is PropertyComparer&lt;T, int&gt;, built through its (property, direction)
        /// constructor.
        /// </summary>
        public static IComparer<T> Factory<T>(PropertyDescriptor property, ListSortDirection direction)
        {
            var compType = typeof(PropertyComparer<,>);

            Type[] typeArgs = { typeof(T), property.PropertyType };
            var newType = compType.MakeGenericType(typeArgs);
            var comparer = (IComparer<T>)Activator.CreateInstance(newType, property, direction);
            return comparer;
        }
    }
    public sealed class PropertyComparer<T, U> : IComparer<T>
    {
        private readonly PropertyDescriptor property;
        private readonly ListSortDirection direction;
        private readonly Comparer<U> comparer;

        public PropertyComparer(PropertyDescriptor property, ListSortDirection direction)
        {
            this.property = property;
            this.direction = direction;
            comparer = Comparer<U>.Default;
        }
        /// <summary>
        /// Descending swaps the arguments instead of negating the result. Example: values 3 and 1
        /// compare positive ascending, so 1 sorts first, and negative descending, so 3 sorts first.
        /// </summary>
        public int Compare(T x, T y)
        {
            U valueX = (U)this.property.GetValue(x);
            U valueY = (U)this.property.GetValue(y);

            // Determine sort order
            if (this.direction == ListSortDirection.Ascending)
                return comparer.Compare(valueX, valueY);
            else
                return comparer.Compare(valueY, valueX);
        }
    }
}
