/*
 * Set-like operations over sequences of DateTimeRange: merging, inverting against a window,
 * intersecting and unioning. MergeRanges and InvertRanges defer to DateTimeRange's own static
 * methods, while the Forward/Backward variants are lazy iterators that walk one enumerator and
 * fold neighbours. InvertForward keeps ranges that intersect the window, merges them with
 * MergeBackward and yields gaps in ascending order. InvertBackward does the same with MergeForward
 * and yields gaps from the top down. Each relies on its input already being sorted in the
 * direction it merges.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalriTra.KzdLib.Foundation
{
    public static class DateTimeRangeExtensions
    {
        public static IEnumerable<DateTimeRange> MergeRanges(this IEnumerable<DateTimeRange> ranges)
        {
            return DateTimeRange.Merge(ranges);
        }

        public static IEnumerable<DateTimeRange> InvertRanges(this IEnumerable<DateTimeRange> ranges, DateTimeRange targetRange)
        {
            return DateTimeRange.Invert(ranges, targetRange);
        }

        public static IEnumerable<DateTimeRange> IntersectRanges(this IEnumerable<DateTimeRange> ranges, DateTimeRange targetRange)
        {
            // Lazily keeps input order and drops every range whose intersection with targetRange
            // has no value.
            return ranges.Select(tr => tr.Intersect(targetRange)).Where(tr => tr.HasValue).Select(tr => tr.Value);
        }

        public static DateTimeRange UnionRanges(this IEnumerable<DateTimeRange> ranges)
        {
            // Folds every range into the first by Union. The source is enumerated twice, and an
            // empty sequence makes First throw InvalidOperationException.
            return ranges.Skip(1).Aggregate(ranges.First(), (r, a) => r.Union(a));
        }

        /// <summary>
        /// Expects ranges ordered by descending start. A range that overlaps or ends exactly at the
        /// current start is folded in, keeping the earlier start and the later end.
        /// </summary>
        public static IEnumerable<DateTimeRange> MergeForward(this IEnumerable<DateTimeRange> ranges)
        {
            using (var it = ranges.GetEnumerator())
            {
                if (!it.MoveNext()) yield break;

                var pre = it.Current;
                while (it.MoveNext())
                {
                    var next = it.Current;
                    // The Start == End test also joins ranges that only touch. Min and Max are
                    // taken on both ends because, in descending input, next normally supplies the
                    // earlier start.
                    if (pre.IntersectsWith(next) || pre.Start == next.End)
                    {
                        pre = new DateTimeRange(DateTimeExtensions.Min(next.Start, pre.Start), DateTimeExtensions.Max(next.End, pre.End));
                    }
                    else
                    {
                        // A gap ends the current run, so the finished run is emitted before next
                        // starts the new one.
                        yield return pre;
                        pre = next;
                    }
                }
                // Flushes the last run; a single-element input comes straight through here.
                yield return pre;
            }
        }

        public static IEnumerable<DateTimeRange> MergeBackward(this IEnumerable<DateTimeRange> ranges)
        {
            using (var it = ranges.GetEnumerator())
            {
                if (!it.MoveNext()) yield break;
                var pre = it.Current;
                while (it.MoveNext())
                {
                    var next = it.Current;
                    // The End == Start test also joins ranges that only touch, such as [1,3] then
                    // [3,5] giving [1,5]. Only End is widened because, with ascending input,
                    // pre.Start is already the earliest start of the run.
                    if (pre.IntersectsWith(next) || pre.End == next.Start)
                        pre = new DateTimeRange(pre.Start, DateTimeExtensions.Max(next.End, pre.End));
                    else
                    {
                        yield return pre;
                        pre = next;
                    }
                }
                yield return pre;
            }
        }

        /// <summary>
        /// Yields the gaps inside window not covered by ranges. The merge runs in ascending order,
        /// so the input must be ordered that way.
        /// </summary>
        public static IEnumerable<DateTimeRange> InvertForward(this IEnumerable<DateTimeRange> ranges, DateTimeRange window)
        {
            // MergeBackward's folding suits ascending input, so the gaps below come out in
            // ascending order.
            ranges = ranges.Where(range => range.IntersectsWith(window)).MergeBackward();
            using (var it = ranges.GetEnumerator())
            {
                if (it.MoveNext())
                {
                    DateTime begin;
                    bool more;
                    var range = it.Current;
                    // If the first merged range covers window.Start, there is no leading gap, so
                    // scanning resumes at that range's end with the next range.
                    if (range.Contains(window.Start))
                    {
                        begin = range.End;
                        more = it.MoveNext();
                    }
                    else
                    {
                        begin = window.Start;
                        // Otherwise the first range is still unconsumed, so more is set without
                        // advancing. Example: window [0,10] with [2,4],[6,8] yields [0,2], [4,6]
                        // and, after the loop, [8,10].
                        more = true;
                    }
                    while (more)
                    {
                        range = it.Current;
                        if (begin >= window.End) break;
                        var end = range.Start;
                        if (end > window.End) break;
                        yield return new DateTimeRange(begin, end);
                        begin = range.End;
                        more = it.MoveNext();
                    }
                    // Emits the trailing gap between the last covered end and window.End.
                    if (begin < window.End)
                        yield return new DateTimeRange(begin, window.End);
                }
                else
                {
                    // No range intersects the window, so all of it is a gap.
                    yield return window;
                }
            }
        }

        /// <summary>
        /// Mirror of InvertForward, using descending-merged ranges and working down from window.End.
        /// </summary>
        public static IEnumerable<DateTimeRange> InvertBackward(this IEnumerable<DateTimeRange> ranges, DateTimeRange window)
        {
            ranges = ranges.Where(range => range.IntersectsWith(window)).MergeForward();
            using (var it = ranges.GetEnumerator())
            {
                if (it.MoveNext())
                {
                    DateTime end;
                    bool more;
                    var range = it.Current;
                    // The top edge is covered when window.End lies in (Start, End] of the first
                    // descending range. Example: window [0,10] with [6,8],[2,4] yields [8,10],
                    // [4,6], then [0,2].
                    if (range.Start < window.End && window.End <= range.End)
                    {
                        end = range.Start;
                        more = it.MoveNext();
                    }
                    else
                    {
                        end = window.End;
                        more = true;
                    }
                    while (more)
                    {
                        range = it.Current;
                        if (end < window.Start) break;
                        // Each gap runs from a lower range's End up to the previous range's Start.
                        var start = range.End;
                        if (start <= window.Start) break;
                        yield return new DateTimeRange(start, end);
                        end = range.Start;
                        more = it.MoveNext();
                    }
                    // Emits the remaining bottom gap down to window.Start.
                    if (end > window.Start)
                        yield return new DateTimeRange(window.Start, end);
                }
                else
                {
                    yield return window;
                }
            }
        }
    }
}
