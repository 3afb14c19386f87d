/*
 * Inclusive range test: both lo and hi count as inside, and lo greater than hi always gives false.
 */
using System;

namespace ZalriTra.KzdLib.Foundation
{
    public static class GenericExtensions
    {
        public static bool Between<T>(this T val, T lo, T hi) where T:IComparable<T>
        {
            return val.CompareTo(lo) >= 0 && val.CompareTo(hi) <= 0;
        }
    }
}
