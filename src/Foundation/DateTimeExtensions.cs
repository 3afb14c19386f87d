/*
 * Provides DateTime arithmetic that clamps to DateTime.MinValue or DateTime.MaxValue when the
 * framework would throw for leaving the representable range, along with rounding to week, month,
 * minute and tick-multiple boundaries and an endless sequence generator. Each saturating adder
 * wraps one framework call, catches its range exception and picks the bound from the sign of the
 * offset. FloorWeek steps back through AddDaysWithSaturation, and CeilingWeek builds on FloorWeek.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalriTra.KzdLib.Foundation
{
  public static class DateTimeExtensions
  {
    public static DateTime Min(DateTime a, DateTime b)
    {
      return a < b ? a : b;
    }
    public static DateTime Max(DateTime a, DateTime b)
    {
      return a > b ? a : b;
    }
    public static DateTime GreatestOf(this DateTime dt, params DateTime[] others)
    {
      // Folds left starting from dt, so with no extra arguments dt itself is returned; a null
      // array makes Aggregate throw ArgumentNullException.
      return others.Aggregate(dt, Max);
    }
    public static DateTime LeastOf(this DateTime dt, params DateTime[] others)
    {
      return others.Aggregate(dt, Min);
    }
    public static DateTime AddDaysWithSaturation(this DateTime dt, double n)
    {
      try
      {
        return dt.AddDays(n);
      }
      catch (ArgumentOutOfRangeException)
      {
        // A zero offset cannot overflow, so the sign alone decides which bound was crossed.
        return n < 0 ? DateTime.MinValue : DateTime.MaxValue;

      }
    }
    public static DateTime AddMonthsWithSaturation(this DateTime dt, int n)
    {
      try
      {
        return dt.AddMonths(n);
      }
      catch (ArgumentOutOfRangeException)
      {
        return n < 0 ? DateTime.MinValue : DateTime.MaxValue;

      }
    }
    public static DateTime AddYearsWithSaturation(this DateTime dt, int n)
    {
      try
      {
        return dt.AddYears(n);
      }
      catch (ArgumentOutOfRangeException)
      {
        return n < 0 ? DateTime.MinValue : DateTime.MaxValue;

      }
    }
    public static DateTime AddWithSaturation(this DateTime dt, TimeSpan ts)
    {
      try
      {
        return dt.Add(ts);
      }
      catch (ArgumentOutOfRangeException)
      {
        return ts.Ticks < 0 ? DateTime.MinValue : DateTime.MaxValue;
      }
    }
    public static DateTime SubtractWithSaturation(this DateTime dt, TimeSpan ts)
    {
      try
      {
        return dt.Subtract(ts);
      }
      catch (ArgumentOutOfRangeException)
      {
        // Subtracting a negative span moves later in time, so its overflow saturates at MaxValue;
        // a positive span saturates at MinValue.
        return ts.Ticks < 0 ? DateTime.MaxValue : DateTime.MinValue;
      }
    }
    public static DateTime AddWeeksWithSaturation(this DateTime dt, int n)
    {
      try
      {
        // The catch is ArgumentException, which also covers ArgumentOutOfRangeException, because
        // the calendar call may report the range error either way.
        return System.Globalization.CultureInfo.InvariantCulture.Calendar.AddWeeks(dt, n);
      }
      catch (ArgumentException)
      {
        return n < 0 ? DateTime.MinValue : DateTime.MaxValue;
      }
    }
    public static DateTime FloorWeek(this DateTime dt, DayOfWeek firstDayOfWeek)
    {
      // The time of day is dropped first, so the result is always midnight at the start of the
      // week.
      dt = dt.Date;
      var dayOfWeek = dt.DayOfWeek;
      if(dayOfWeek >= firstDayOfWeek)
      {
        // Example with Monday (1) as first day: a Wednesday (3) gives 1 - 3 = -2 days, back to
        // Monday.
        return dt.AddDaysWithSaturation((int) firstDayOfWeek - (int) dayOfWeek);
      }
      else
      {
        // A day that comes before firstDayOfWeek in the enum belongs to the week that began last
        // time round. With Monday as first day, a Sunday (0) gives 1 - 0 - 7 = -6 days.
        return dt.AddDaysWithSaturation((int) firstDayOfWeek - (int) dayOfWeek - 7);
      }
    }
    public static DateTime CeilingWeek(this DateTime dt, DayOfWeek firstDayOfWeek)
    {
      var ceiling = dt.FloorWeek(firstDayOfWeek);
      // The comparison uses dt including its time, so only a week start at exactly midnight is
      // returned unchanged. A Monday at 10:00 floors to Monday 00:00, which differs from dt, and
      // so yields the following Monday.
      return ceiling == dt ? dt : ceiling.AddDaysWithSaturation(7);
    }
    public static DateTime FloorMonth(this DateTime dt)
    {
      // Keeps dt.Kind, so a UTC or local value stays the same kind.
      return new DateTime(dt.Year, dt.Month, 1, 0, 0, 0, 0, dt.Kind);
    }
    public static DateTime CeilingMinute(this DateTime dt)
    {
      return dt.Ceiling(TimeSpan.TicksPerMinute);
    }
    public static DateTime FloorMinute(this DateTime dt)
    {
      return dt.Floor(TimeSpan.TicksPerMinute);
    }
    public static DateTime Ceiling(this DateTime dt, long measureTick)
    {
      // Example with ticks 150 and measureTick 60: the remainder is 30, so Ceiling adds 30 to
      // reach 180 and Floor subtracts 30 to reach 120. A measureTick of 0 throws
      // DivideByZeroException.
      long remainder = dt.Ticks % measureTick;
      if (remainder != 0) return dt.AddTicks(measureTick - remainder);
      return dt;
    }
    public static DateTime Floor(this DateTime dt, long measureTick)
    {
      long remainder = dt.Ticks % measureTick;
      return dt.AddTicks(-remainder);
    }

    /// <summary>
    /// The sequence is lazy and never ends, so callers must bound it with Take, TakeWhile or
    /// similar. The first element is dt itself.
    /// </summary>
    public static IEnumerable<DateTime> Generate(this DateTime dt, Func<DateTime, DateTime> increment)
    {
      while (true)
      {
        yield return dt;
        dt = increment(dt);
      }
    }
  }
}
