/*
 * Orders DateTimeRange values by Start, breaking ties by End. Instance is a shared stateless
 * comparer.
 */
using System;
using System.Collections.Generic;

namespace ZalriTra.KzdLib.Foundation
{
    public class OrdinalDateTimeRangeComparer : IComparer<DateTimeRange>
    {
        public static readonly OrdinalDateTimeRangeComparer Instance = new OrdinalDateTimeRangeComparer();

        public int Compare(DateTimeRange x, DateTimeRange y)
        {
            int c = x.Start.CompareTo(y.Start);
            if (c == 0)
                c = x.End.CompareTo(y.End);

            return c;
        }
    }
}
