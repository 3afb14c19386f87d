/*
 * Tests DateTimeRange (containment, intersection, union, merge, inversion, grouping by boundaries
 * and by windows, generated sequences) and the saturating and rounding extensions on DateTime.
 * Day, R and S are also imported by CalendarTests, whose expectations depend on Day being a
 * Monday.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZalriTra.KzdLib.Foundation;

namespace ZalriTra.KzdLib.Tests
{
    public class DateTimeRangeTests
    {
        /// <summary>
        /// 2024-01-01 is a Monday; moving it would shift every weekday-based expectation in
        /// CalendarTests.
        /// </summary>
        internal static readonly DateTime Day = new DateTime(2024, 1, 1);
        private static readonly DateTimeRange Window = R(0, 24);

        /// <summary>
        /// Builds a range from hour offsets to Day; R(0, 24) is the whole of Monday.
        /// </summary>
        internal static DateTimeRange R(double startHour, double endHour)
        {
            return new DateTimeRange(Day.AddHours(startHour), Day.AddHours(endHour));
        }

        /// <summary>
        /// Hours from Day, e.g. "0-8 14-24".
        /// </summary>
        internal static string S(IEnumerable<DateTimeRange> ranges)
        {
            // Prints each range as start and end hours from Day; times before Day give negative
            // numbers, as in "-24-8".
            return string.Join(" ", ranges.Select(r => (r.Start - Day).TotalHours + "-" + (r.End - Day).TotalHours));
        }

        [Fact]
        public void RangeAlgebra()
        {
            Assert.True(R(1, 2).Contains(Day.AddHours(1)));
            // Ranges are half-open, yet an empty range still contains its own point.
            Assert.False(R(1, 2).Contains(Day.AddHours(2)));
            Assert.True(R(2, 2).Contains(Day.AddHours(2)));
            Assert.True(R(0, 4).Contains(R(1, 4)));
            Assert.Equal(R(2, 3), R(1, 3).Intersect(R(2, 5)));
            Assert.Equal(R(2, 3), R(2, 3).Intersect(R(1, 3)));
            // Ranges that only touch have no intersection and give null.
            Assert.Null(R(1, 2).Intersect(R(2, 3)));
            Assert.False(R(1, 2).IntersectsWith(R(3, 4)));
            // Union spans the gap between disjoint ranges, giving the hull 1-5.
            Assert.Equal(R(1, 5), R(4, 5).Union(R(1, 2)));
            Assert.Throws<ArgumentException>(() => new DateTimeRange(Day.AddHours(1), Day));
            Assert.Throws<ArgumentException>(() => new DateTimeRange(Day, TimeSpan.FromHours(-1)));

            // Unsorted input with touching (1-2, 2-3) and nested (6-7 in 5-8) ranges.
            var ranges = new[] { R(12, 14), R(1, 2), R(2, 3), R(5, 8), R(6, 7) };
            Assert.Equal("1-3 5-8 12-14", S(DateTimeRange.Merge(ranges)));
            Assert.Equal("1-3 5-8 12-14", S(ranges.MergeRanges()));
            Assert.Empty(DateTimeRange.Merge(new DateTimeRange[0]));
            // Inversion returns the gaps inside the window, after merging the input.
            Assert.Equal("0-1 3-5 8-12 14-24", S(DateTimeRange.Invert(ranges, Window)));
            Assert.Equal("3-5", S(ranges.InvertRanges(R(1, 8))));
            // With no ranges, inverting returns the whole window.
            Assert.Equal("4-9", S(new DateTimeRange[0].InvertRanges(R(4, 9))));
            // One result per input range that overlaps, without merging: 5-8 and 6-7 both give
            // 6-7.
            Assert.Equal("6-7 6-7", S(ranges.IntersectRanges(R(6, 7))));
            Assert.Equal(R(1, 14), ranges.UnionRanges());
            // The ordinal comparer sorts by start, then by end.
            Assert.Equal("1-2 2-3 5-8 6-7 12-14", S(ranges.OrderBy(r => r, OrdinalDateTimeRangeComparer.Instance)));
            Assert.True(OrdinalDateTimeRangeComparer.Instance.Compare(R(1, 2), R(1, 3)) < 0);
        }

        [Fact]
        public void InvertForwardAndBackwardMergeOverlappingAndTouchingRanges()
        {
            // Overlapping and touching inputs merge before inversion; only a real gap, such as
            // 12-13, yields a range.
            Assert.Equal("0-8 14-24", S(new[] { R(8, 12), R(10, 14) }.InvertForward(Window)));
            Assert.Equal("0-8 14-24", S(new[] { R(8, 12), R(12, 14) }.InvertForward(Window)));
            Assert.Equal("0-8 12-13 14-24", S(new[] { R(8, 12), R(13, 14) }.InvertForward(Window)));
            // Backward inversion lists newest first; 12-15 and 14-16 merge into 12-16 even though
            // the input is unsorted.
            Assert.Equal("16-24 0-12", S(new[] { R(14, 16), R(12, 15) }.InvertBackward(Window)));
            Assert.Equal("16-24 0-12", S(new[] { R(14, 16), R(12, 14) }.InvertBackward(Window)));
            Assert.Equal("17-24 0-12", S(new[] { R(14, 16), R(12, 17) }.InvertBackward(Window)));
            Assert.Equal("0-24", S(new DateTimeRange[0].InvertBackward(Window)));
        }

        [Fact]
        public void GroupByRangeAndWindow()
        {
            // Owner boundaries at 0, 2, 4 and 6 cut the line into 0-2, the point 2, 2-4 and 4-6.
            var owners = new[] { R(0, 4), R(2, 6), R(2, 2) };
            var groups = DateTimeRange.GroupByRange(owners, r => r).ToList();
            Assert.Equal("0-2 2-2 2-4 4-6", S(groups.Select(g => g.Key)));
            // Point 2 belongs to 0-4, 2-6 and the empty 2-2, so it counts 3; 2-4 lies in 0-4 and
            // 2-6 only.
            Assert.Equal(new[] { 1, 3, 2, 1 }, groups.Select(g => g.Count()));
            Assert.Equal(R(2, 6), groups[3].Single());
            // Narrow first: the point at 2 still sees the span that starts with it.
            Assert.Equal(new[] { 1, 3, 2, 1 }, DateTimeRange.GroupByRange(owners, r => r, true).Select(g => g.Count()));

            // 0-4 reaches into both windows; 6-8 only touches the end of 3-6 and is left out.
            var windowed = DateTimeRange.GroupByWindow(new[] { R(0, 4), R(4, 6), R(6, 8) }, r => r, new[] { R(0, 3), R(3, 6) }).ToList();
            Assert.Equal("0-4", S(windowed[0]));
            Assert.Equal("0-4 4-6", S(windowed[1]));
            // Overlapping windows are rejected; ToList is needed because the check runs only when
            // the sequence is enumerated.
            Assert.Throws<ArgumentException>(() => DateTimeRange.GroupByWindow(owners, r => r, new[] { R(0, 3), R(2, 5) }).ToList());
        }

        [Fact]
        public void RangeSequences()
        {
            // The first range is returned unchanged; each next one runs from the previous end to
            // the step applied to that end.
            Assert.Equal("0-1 1-3 3-5", S(R(0, 1).GenerateToFuture(t => t.AddHours(2)).Take(3)));
            // Going back, each next range ends at the previous start and begins at the step
            // applied to it.
            Assert.Equal("4-5 2-4 0-2", S(R(4, 5).GenerateToPast(t => t.AddHours(-2)).Take(3)));
            Assert.Equal("0-1 1-2 2-3", S(R(0, 1).Generate(t => t.AddHours(1)).Take(3)));
            // The range overload gets the whole previous range, so the span doubles: 1, 2, 4
            // hours.
            Assert.Equal("0-1 1-3 3-7", S(R(0, 1).Generate(r => new DateTimeRange(r.End, r.TimeSpan + r.TimeSpan)).Take(3)));
            Assert.Equal(new[] { Day, Day.AddDays(7), Day.AddDays(14) }, Day.Generate(d => d.AddDays(7)).Take(3));
        }

        [Fact]
        public void DateArithmetic()
        {
            var max = DateTime.MaxValue;
            var min = DateTime.MinValue;
            // The saturating adds clamp at DateTime.MaxValue and MinValue instead of throwing.
            Assert.Equal(Day.AddDays(1), Day.AddDaysWithSaturation(1));
            Assert.Equal(max, max.AddDaysWithSaturation(1));
            Assert.Equal(min, min.AddDaysWithSaturation(-1));
            Assert.Equal(max, max.AddMonthsWithSaturation(1));
            Assert.Equal(min, min.AddMonthsWithSaturation(-1));
            Assert.Equal(max, max.AddYearsWithSaturation(1));
            Assert.Equal(min, min.AddYearsWithSaturation(-1));
            Assert.Equal(max, max.AddWithSaturation(TimeSpan.FromTicks(1)));
            Assert.Equal(min, min.AddWithSaturation(TimeSpan.FromTicks(-1)));
            Assert.Equal(max, max.SubtractWithSaturation(TimeSpan.FromTicks(-1)));
            Assert.Equal(min, min.SubtractWithSaturation(TimeSpan.FromTicks(1)));
            Assert.Equal(max, max.AddWeeksWithSaturation(1));
            Assert.Equal(min, min.AddWeeksWithSaturation(-1));

            var wednesday = new DateTime(2024, 1, 3, 10, 30, 45);
            Assert.Equal(new DateTime(2024, 1, 1), wednesday.FloorWeek(DayOfWeek.Monday));
            // Floors to the latest Thursday on or before, 2023-12-28, dropping the time of day.
            Assert.Equal(new DateTime(2023, 12, 28), wednesday.FloorWeek(DayOfWeek.Thursday));
            Assert.Equal(new DateTime(2024, 1, 8), wednesday.CeilingWeek(DayOfWeek.Monday));
            // A time already on the week boundary stays as it is; CeilingMinute does the same for
            // a whole minute.
            Assert.Equal(Day, Day.CeilingWeek(DayOfWeek.Monday));
            Assert.Equal(Day, wednesday.FloorMonth());
            Assert.Equal(new DateTime(2024, 1, 3, 10, 30, 0), wednesday.FloorMinute());
            Assert.Equal(new DateTime(2024, 1, 3, 10, 31, 0), wednesday.CeilingMinute());
            Assert.Equal(Day, Day.CeilingMinute());
            // The receiver takes part: Day, wednesday and MinValue give wednesday as greatest and
            // MinValue as least.
            Assert.Equal(wednesday, Day.GreatestOf(wednesday, min));
            Assert.Equal(min, Day.LeastOf(wednesday, min));
        }
    }
}
