/*
 * Tests the dictionary extensions (lookups with defaults or factories, create-on-miss, conditional
 * calls, full outer join), Between, JoinStrings, TimeoutAfter on tasks, and SortableBindingList
 * sorting through IBindingList. Each test builds its own data, so none depends on another.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using ZalriTra.KzdLib.ComponentModel;
using ZalriTra.KzdLib.Foundation;

namespace ZalriTra.KzdLib.Tests
{
    public class HelperTests
    {
        [Fact]
        public void DictionaryHelpers()
        {
            // "z" maps to 0, so a stored zero must come back rather than the fallback 9.
            var d = new Dictionary<string, int> { { "a", 1 }, { "z", 0 } };
            Assert.Equal(0, d.GetValueOrDefault("z", 9));
            Assert.Equal(9, d.GetValueOrDefault("b", 9));
            Assert.Equal(9, d.GetValueOrDefault("b", () => 9));
            // The throwing factory shows that the factory runs only on a miss.
            Assert.Equal(1, d.GetValueOrDefault("a", () => { throw new InvalidOperationException(); }));
            Assert.Equal("1", d.GetValueOrDefault("a", v => v.ToString(), () => "none"));
            Assert.Equal("none", d.GetValueOrDefault("b", v => v.ToString(), () => "none"));
            Assert.Equal("none", d.GetValueOrDefault("b", v => v.ToString(), "none"));

            int created = 0;
            // The first call runs the factory (created becomes 1, value 2) and stores it; the
            // second finds "b", so created stays 1.
            Assert.Equal(2, d.GetValueOrCreate("b", k => ++created + 1));
            Assert.Equal(2, d.GetValueOrCreate("b", () => ++created + 1));
            Assert.Equal(1, created);

            var seen = new List<string>();
            // The first action gets the value when the key exists; otherwise the second runs, and
            // with no second action nothing happens.
            d.InvokeIfContainsKey("a", v => seen.Add("then" + v), () => seen.Add("else"));
            d.InvokeIfContainsKey("c", v => seen.Add("then" + v), () => seen.Add("else"));
            d.InvokeIfContainsKey("c", v => seen.Add("then" + v));
            Assert.Equal(new[] { "then1", "else" }, seen);
            // Returns the mapped value when found, or the default -1.
            Assert.Equal(10, d.InvokeIfContainsKey("a", v => v * 10, -1));
            Assert.Equal(-1, d.InvokeIfContainsKey("c", v => v * 10, -1));

            var left = new Dictionary<int, string> { { 1, "x" }, { 2, "y" } };
            var right = new Dictionary<int, int> { { 2, 20 }, { 3, 30 } };
            // Keys from both sides appear once; a missing left value becomes "-" and a missing
            // right value -1.
            Assert.Equal(new[] { "1:x:-1", "2:y:20", "3:-:30" },
                left.FullOuterJoin(right, "-", -1).Select(t => t.Item1 + ":" + t.Item2 + ":" + t.Item3));
        }

        [Fact]
        public async Task SmallHelpers()
        {
            Assert.True(5.Between(5, 7));
            Assert.True(7.Between(5, 7));
            Assert.False(8.Between(5, 7));
            // Bounds are inclusive and not swapped, so a reversed pair matches nothing.
            Assert.False(5.Between(7, 5));
            // A null element is joined as an empty string.
            Assert.Equal("a,,b", new[] { "a", null, "b" }.JoinStrings(","));

            Assert.Equal(3, await Task.FromResult(3).TimeoutAfter(TimeSpan.FromSeconds(5)));
            // A 5-second task with a 50 ms limit is expected to throw TimeoutException.
            await Assert.ThrowsAsync<TimeoutException>(() => Task.Delay(5000).ContinueWith(t => 1).TimeoutAfter(TimeSpan.FromMilliseconds(50)));
            // A faulted task's own exception comes back unwrapped, not as AggregateException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => Task.FromException<int>(new InvalidOperationException()).TimeoutAfter(TimeSpan.FromSeconds(5)));
        }

        /// <summary>
        /// Public so TypeDescriptor can find the Name and Size properties used for sorting.
        /// </summary>
        public class Row
        {
            public string Name { get; set; }
            public int Size { get; set; }
        }

        [Fact]
        public void SortableBindingListSortsThroughIBindingList()
        {
            var list = new SortableBindingList<Row>(new List<Row> { new Row { Name = "b", Size = 2 }, new Row { Name = "c", Size = 1 }, new Row { Name = "a", Size = 3 } });
            IBindingList bound = list;
            var resets = 0;
            // Only Reset notifications are counted; the test expects one per ApplySort.
            bound.ListChanged += (s, e) => resets += e.ListChangedType == ListChangedType.Reset ? 1 : 0;
            var size = TypeDescriptor.GetProperties(typeof(Row))["Size"];

            Assert.True(bound.SupportsSorting);
            // Ascending by Size (c=1, b=2, a=3) gives "cba".
            bound.ApplySort(size, ListSortDirection.Ascending);
            Assert.Equal("cba", string.Concat(list.Select(r => r.Name)));
            Assert.True(bound.IsSorted);
            Assert.Same(size, bound.SortProperty);
            // Descending by Name also gives "cba", so only SortDirection shows the change.
            bound.ApplySort(TypeDescriptor.GetProperties(typeof(Row))["Name"], ListSortDirection.Descending);
            Assert.Equal("cba", string.Concat(list.Select(r => r.Name)));
            Assert.Equal(ListSortDirection.Descending, bound.SortDirection);
            bound.ApplySort(size, ListSortDirection.Descending);
            // Descending by Size gives a=3, b=2, c=1.
            Assert.Equal("abc", string.Concat(list.Select(r => r.Name)));
            Assert.Equal(3, resets);
        }
    }
}
