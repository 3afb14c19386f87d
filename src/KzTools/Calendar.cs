/*
 * Models working calendars as sets of recurring non-working time windows and answers scheduling
 * questions over them. From builds Calendar objects from the A_WPNDEF and A_WPN tables, turning
 * each A_WPN row into a CalendarItem grouped by calendar number. Each CalendarItem reports its
 * window nearest a given instant in either direction. The Generate methods poll every item
 * repeatedly, merge overlapping or touching windows, and lazily yield non-working blocks in time
 * order. Work periods are derived from those blocks with InvertForward and InvertBackward, and the
 * Calculate methods walk the work periods to add or subtract an amount of working time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;

using ZalriTra.KzdLib.Foundation;

namespace ZalriTra.KzdLib.KzTools {

    public class Calendar {

        /// <summary>
        /// From assigns a new list here after construction; the Items wrapper is built on first
        /// read and keeps whichever list was current then.
        /// </summary>
        private List<CalendarItem> items;
        private ReadOnlyCollection<CalendarItem> readOnlyItems;

        public int             Number                                                      { get; private set; }
        public string          Name                                                        { get; private set; }
        public ReadOnlyCollection<CalendarItem>  Items {
            get {
                if (readOnlyItems == null) {
                    readOnlyItems = new ReadOnlyCollection<CalendarItem>(items);
                }
                return readOnlyItems;
            }
        }

        public Calendar(int number, string name, IEnumerable<CalendarItem> items = null) {
            this.Number = number;
            this.Name = name;
            this.items = (items ?? new List<CalendarItem>()).ToList();
        }


        /// <summary>
        /// Builds one Calendar for each number found in header or item rows, keyed by Number. A
        /// header with no item rows gets an empty list, and item rows with no header get a calendar
        /// named "#" plus the number. A WNUM that is not an int, such as DBNull, becomes 0, and two
        /// headers with the same number make ToDictionary throw.
        /// </summary>
        public static Dictionary<int, Calendar> From(DataSet dataSet) {

            var tableA_WPNDEF = dataSet.Tables["A_WPNDEF"];
            var tableA_WPN = dataSet.Tables["A_WPN"];

            var headerCalendars = tableA_WPNDEF.Rows.OfType<DataRow>().Select(row => new Calendar(
                (int)  (row["WNUM"]?.GetType() == typeof(int) ? row["WNUM"] : 0),
                row["WDES"] as string));

            // keyed by wpn.
            // headerCalendars can not be null now.
            var calendarsByNumber = headerCalendars.ToDictionary(c => c.Number);

            
            // keyed by wpn.
            var rawItems = tableA_WPN.Rows.OfType<DataRow>().Select(row => CalendarItem.From(row));
            var items = rawItems.ToLookup(ci => ci.CalendarNumber);
            var itemsByNumber = items.ToDictionary(kv => kv.Key, kv => kv.OrderBy(ci => ci.DateFrom).ThenBy(ci => ci.DateUntil).ToList());


            // Item1 is the number, Item2 the header calendar and Item3 the sorted item list; the
            // lambda treats a null on either side as a number missing from that source.
            var calendars = calendarsByNumber.FullOuterJoin(itemsByNumber)
                .Select(tpl => {
                    int key = tpl.Item1;
                    Calendar calendar = tpl.Item2;
                    if (calendar == null) calendar = new Calendar(tpl.Item3.First().CalendarNumber, "#" + tpl.Item3.First().CalendarNumber);
                    List<CalendarItem> value = tpl.Item3 ?? new List<CalendarItem>();
                    return Tuple.Create(key, calendar, value);
                })
                .Select(tpl => {
                    tpl.Item2.items = tpl.Item3;
                    return tpl.Item2;
                });


            return calendars.ToDictionary(c => c.Number);
        }

        /// <summary>
        /// Shared sentinel with number -1, no name and no items, so its Generate unwork methods
        /// yield nothing.
        /// </summary>
        public static readonly Calendar Empty = new Calendar(-1, "");

        /// <summary>
        /// Lazily yields merged non-working blocks in time order, starting with the block that
        /// contains or follows range.Start and stopping before the first block that starts at or
        /// after range.End. Blocks are not clipped, so the first may start before range.Start.
        /// </summary>
        public IEnumerable<DateTimeRange> GenerateUnworkTimesToFuture(DateTimeRange range) {
            var start = range.Start;
            // Working copy: items that report no further window are dropped here so later rounds
            // skip them, while the calendar's own list is untouched.
            var items = this.items.ToList();
            while (true) {

                DateTimeRange? accum = null;
                DateTimeRange? before;
                // The pass is repeated until accum stops changing, so a range that touches accum
                // only after a later item has joined it is merged too.
                do {
                before = accum;
                // Each pass keeps accum as the earliest cluster: a window that overlaps or touches
                // it is merged, one ending before it replaces it, and one entirely after it waits
                // for a later round. With start 08:00 and windows 12:00–13:00, 13:00–14:00 and
                // 10:00–11:00 in that order, the first two merge to 12:00–14:00, then 10:00–11:00
                // replaces it; the next pass changes nothing, so 10:00–11:00 is yielded.
                for (int i = 0 ; i < items.Count ;) {
                    var nextRange = items[i].GetNextRangeToFuture(start);
                    if (nextRange != null) {
                        var itemRange = nextRange.Value;
                        if (accum != null) {
                            if (itemRange.IntersectsWith(accum.Value) || itemRange.End == accum.Value.Start || itemRange.Start == accum.Value.End) {
                                accum = accum.Value.Union(itemRange);
                            }
                            else if (itemRange.End < accum.Value.Start) {
                                accum = itemRange;
                            }
                        }
                        else {
                            accum = itemRange;
                        }
                        ++i;
                    }
                    else {
                        items.RemoveAt(i);
                    }
                }
                } while (accum != before);

                if (accum == null) break;
                // accum is the earliest block not yet yielded, so once it starts at or past
                // range.End nothing later can fall inside range.
                if (!(accum.Value.Start < range.End)) break;

                yield return accum.Value;
                start = accum.Value.End;
            }
        }

        /// <summary>
        /// Backward mirror of GenerateUnworkTimesToFuture: yields blocks latest first and stops
        /// once a block ends before range.Start.
        /// </summary>
        public IEnumerable<DateTimeRange> GenerateUnworkTimesToPast(DateTimeRange range) {
            // Starting one tick before range.End excludes windows that begin exactly there: with
            // range ending at 13:00, a daily 13:00–14:00 window would otherwise be returned,
            // because 13:00 is not before its TimeFrom.
            var start = range.End.AddWithSaturation (new TimeSpan (-1));
            var items = this.items.ToList();
            while (true) {

                DateTimeRange? accum = null;
                DateTimeRange? before;
                // The pass is repeated until accum stops changing, so a range that touches accum
                // only after a later item has joined it is merged too.
                do {
                before = accum;
                for (int i = 0 ; i < items.Count ;) {
                    var nextRange = items[i].GetNextRangeToPast(start);
                    if (nextRange != null) {
                        var itemRange = nextRange.Value;
                        if (accum != null) {
                            if (itemRange.IntersectsWith(accum.Value) || itemRange.End == accum.Value.Start || itemRange.Start == accum.Value.End) {
                                accum = accum.Value.Union(itemRange);
                            }
                            else if (itemRange.Start >= accum.Value.End) {
                                // Here accum is the latest cluster, so a window starting at or
                                // after its end replaces it.
                                accum = itemRange;
                            }
                        }
                        else {
                            accum = itemRange;
                        }
                        ++i;
                    }
                    else {
                        items.RemoveAt(i);
                    }
                }
                } while (accum != before);

                if (accum == null) break;
                if (!(accum.Value.End >= range.Start)) break;

                yield return accum.Value;
                // A block reaching DateTime.MinValue leaves nothing earlier to search.
                if (accum.Value.Start == DateTime.MinValue) yield break;
                start = accum.Value.Start.AddWithSaturation(new TimeSpan(-1));
            }
        }

        public IEnumerable<DateTimeRange> GenerateWorkTimesToFuture(DateTimeRange range) {
            return GenerateUnworkTimesToFuture(range).InvertForward(range);
        }

        public IEnumerable<DateTimeRange> GenerateWorkTimesToPast(DateTimeRange range) {
            return GenerateUnworkTimesToPast(range).InvertBackward(range);
        }

        /// <summary>
        /// Moves forward from at by span of working time; a negative span goes to the past instead.
        /// Each work period's length is subtracted until the rest fits: from 08:00 with periods
        /// 09:00–12:00 and 13:00–17:00, 4h uses 3h of the first and ends at 14:00. A zero span
        /// returns the first period's start, not at. Running out of periods throws.
        /// </summary>
        public DateTime CalculateWorkSpanToFuture(DateTime at, TimeSpan span) {
            if (span < TimeSpan.Zero) {
                return CalculateWorkSpanToPast(at, span.Negate());
            }

            var range = new DateTimeRange(at, DateTime.MaxValue);
            foreach (var r in GenerateWorkTimesToFuture(range)) {
                if (span <= r.TimeSpan) return r.Start.Add(span);
                span = span.Subtract(r.TimeSpan);
            }
            throw new ArgumentOutOfRangeException("span is too large");
        }

        /// <summary>
        /// Same walk, but returns the range from the first work period's start to the computed end,
        /// 09:00–14:00 in the example above.
        /// </summary>
        public DateTimeRange CalculateWorkRangeToFuture(DateTime at, TimeSpan span) {
            if (span < TimeSpan.Zero) {
                return CalculateWorkRangeToPast(at, span.Negate());
            }

            var range = new DateTimeRange(at, DateTime.MaxValue);
            DateTime start = at;
            bool first = true;
            foreach (var r in GenerateWorkTimesToFuture(range)) {
                if (first) {
                    start = r.Start;
                    first = false;
                }
                if (span <= r.TimeSpan) return new DateTimeRange (start, r.Start.Add(span));
                span = span.Subtract(r.TimeSpan);
            }
            throw new ArgumentOutOfRangeException("span is too large");
        }

        /// <summary>
        /// Walks backward toward DateTime.MinValue and subtracts the rest from a period's end: from
        /// 17:00 with periods 13:00–17:00 and 09:00–12:00, 5h uses 4h of the first and ends at
        /// 11:00.
        /// </summary>
        public DateTime CalculateWorkSpanToPast(DateTime at, TimeSpan span) {
            if (span < TimeSpan.Zero) {
                return CalculateWorkSpanToFuture(at, span.Negate());
            }

            var range = new DateTimeRange(DateTime.MinValue, at);
            foreach (var r in GenerateWorkTimesToPast(range)) {
                if (span <= r.TimeSpan) return r.End.Subtract(span);
                span = span.Subtract(r.TimeSpan);
            }
            throw new ArgumentOutOfRangeException("span is too large");
        }

        /// <summary>
        /// Returns the range from the computed start to the end of the latest work period,
        /// 11:00–17:00 in the example above.
        /// </summary>
        public DateTimeRange CalculateWorkRangeToPast(DateTime at, TimeSpan span) {
            if (span < TimeSpan.Zero) {
                return CalculateWorkRangeToFuture(at, span.Negate());
            }

            var range = new DateTimeRange(DateTime.MinValue, at);
            var end = at;

            bool first = true;
            
            foreach (var r in GenerateWorkTimesToPast(range)) {
                if (first) {
                    end = r.End;
                    first = false;
                }

                if (span <= r.TimeSpan) return new DateTimeRange(r.End.Subtract(span), end);
                span = span.Subtract(r.TimeSpan);
            }
            throw new ArgumentOutOfRangeException("span is too large");
        }

        public TimeSpan CalculateSpan(DateTimeRange range) {
            return GenerateWorkTimesToFuture(range).Aggregate(TimeSpan.Zero, (sum, r) => sum.Add(r.TimeSpan));
        }
    }


    /// <summary>
    /// One recurring non-working window: TimeFrom to TimeTo on each day from DateFrom to DateUntil,
    /// optionally on one weekday only.
    /// </summary>
    public class CalendarItem {
        public int CalendarNumber { get; private set; }
        /// <summary>
        /// included
        /// </summary>
        public DateTime DateFrom { get; private set; }
        /// <summary>
        /// included
        /// </summary>
        public DateTime DateUntil { get; private set; }
        /// <summary>
        /// Exclusive end date one day after the inclusive DateUntil; the range methods bound
        /// windows by it.
        /// </summary>
        public DateTime DateTo { get { return DateUntil.AddDaysWithSaturation(1d); } }

        /// <summary>
        /// included
        /// </summary>
        public TimeSpan TimeFrom { get; private set; }
        /// <summary>
        /// not included
        /// </summary>
        public TimeSpan TimeTo { get; private set; }

        /// <summary>
        /// Null applies the window to every day; a value limits it to that weekday, and windows
        /// then recur every seven days.
        /// </summary>
        public DayOfWeek? DayOfWeek { get; private set; }

        public CalendarItemType CalendarItemType { get; private set; }

        public CalendarItem (DateTime dateFrom, DateTime dateUntil, TimeSpan timeFrom, TimeSpan timeTo, DayOfWeek? dayOfWeek)
          : this (-1, dateFrom, dateUntil, timeFrom, timeTo, dayOfWeek) {}

        public CalendarItem(int calendarNumber, DateTime dateFrom, DateTime dateUntil, TimeSpan timeFrom, TimeSpan timeTo, DayOfWeek? dayOfWeek) {
            this.CalendarNumber = calendarNumber;
            this.DateFrom = dateFrom;
            this.DateUntil = dateUntil;
            this.TimeFrom = timeFrom;
            this.TimeTo = timeTo;
            this.DayOfWeek = dayOfWeek;
            // A window covering the whole day, 00:00 to 24:00, is a Holiday; any other span is
            // Rest.
            this.CalendarItemType = (this.TimeFrom == TimeSpan.Zero && this.TimeTo == TimeSpan.FromDays(1d)) ? CalendarItemType.Holiday : CalendarItemType.Rest;
        }

        /// <summary>
        /// Values that are missing or of the wrong type fall back to calendar 0, DateTime.MinValue
        /// through DateTime.MaxValue, 00:00 to 24:00 and every weekday.
        /// </summary>
        public static CalendarItem From(DataRow row) {

            

            return new CalendarItem (
                calendarNumber : (int)(row["WNUM"]?.GetType() == typeof(int) ? row["WNUM"] : 0),
                dateFrom : (DateTime) (row["dateFrom"]?.GetType() == typeof(DateTime) ? row["dateFrom"] : DateTime.MinValue),
                dateUntil : (DateTime)(row["dateUntil"]?.GetType() == typeof(DateTime) ? row["dateUntil"] : DateTime.MaxValue),
                timeFrom : ToTimeSpan(row["timeFrom"] as string, TimeSpan.Zero),
                timeTo : ToTimeSpan(row["timeUntil"] as string, TimeSpan.FromHours(24d)),
                dayOfWeek : ToDayOfWeek(row["szDayOfWeek"] as string));
        }

        /// <summary>
        /// Parses hours:minutes text, so "07:30" gives 7h30m and "24:00" one full day; parts after
        /// the second are ignored. Null or empty returns defValue; text without a colon or with
        /// non-numeric parts throws.
        /// </summary>
        public static TimeSpan ToTimeSpan(string s, TimeSpan defValue) {
            if (string.IsNullOrEmpty(s)) return defValue;
            var parts = s.Split(':');
            int hh = int.Parse(parts[0]);
            int mm = int.Parse(parts[1]);
            return new TimeSpan(hh, mm, 0);
        }

        /// <summary>
        /// Accepts three-letter English day names in any case; anything other than null, empty or
        /// those names throws.
        /// </summary>
        public static DayOfWeek? ToDayOfWeek(string s) {
            if (string.IsNullOrEmpty(s)) return null;
            switch (s.ToUpper()) {
                case "SUN" : return System.DayOfWeek.Sunday;
                case "MON" : return System.DayOfWeek.Monday;
                case "TUE" : return System.DayOfWeek.Tuesday;
                case "WED" : return System.DayOfWeek.Wednesday;
                case "THU" : return System.DayOfWeek.Thursday;
                case "FRI" : return System.DayOfWeek.Friday;
                case "SAT" : return System.DayOfWeek.Saturday;
            }
            throw new Exception ("unparsable day of week : " + s);
        }

        public static CalendarItemType ToCalendarItemType(string s) {
            switch ((s ?? "").ToUpper()) {
                case "HOL" : return CalendarItemType.Holiday;
                case "REST" : return CalendarItemType.Rest;
            }
            throw new Exception ("unparsable calendar type : " + s);
        }


        /// <summary>
        /// True when the day is in the date range and weekday and time lies in the half-open window
        /// [TimeFrom, TimeTo).
        /// </summary>
        public bool Contains(DateTime date, TimeSpan time, DayOfWeek dayOfWeek) {
            return ContainsDay (date, dayOfWeek) && TimeFrom <= time && time < TimeTo;
        }

        private bool ContainsDay (DateTime date, DayOfWeek dayOfWeek) {
            // A null DayOfWeek collapses to the day being tested, so the weekday check passes.
            return DateFrom <= date && date <= DateUntil && (DayOfWeek ?? dayOfWeek) == dayOfWeek;
        }

        public bool Contains(DateTime dt) {
            var date = dt.Date;
            var time = dt.TimeOfDay;
            var dayOfWeek = dt.DayOfWeek;
            return Contains(date, time, dayOfWeek);
        }


        /// <summary>
        /// Returns the window containing dt or the next one after it, or null; the result may start
        /// before dt.
        /// </summary>
        public DateTimeRange? GetNextRangeToFuture(DateTime dt) {

            if (DateTo <= dt) return null;

            // Whole-day windows: with no weekday the entire date span is one block, otherwise each
            // matching day is a one-day block.
            if (TimeFrom == TimeSpan.Zero && TimeTo == TimeSpan.FromHours(24d)) {
                if (DayOfWeek != null) {
                    DateTime startDate = dt.Date;
                    if (startDate < DateFrom) startDate = DateFrom;

                    if (DayOfWeek.Value == startDate.DayOfWeek) {
                        return new DateTimeRange(startDate, startDate.AddDaysWithSaturation(1d));
                    }
                    else {
                        try {
                            // An overflow when adding the seven days means no later matching day
                            // exists.
                            startDate = startDate.FloorWeek(DayOfWeek.Value).AddDays(7d);
                        } catch (ArgumentOutOfRangeException) {
                            return null;
                        }
                        if (startDate < DateTo) {
                            return new DateTimeRange (startDate, startDate.AddDaysWithSaturation(1d));
                        }
                    }
                }

                else {
                    return new DateTimeRange (DateFrom, DateTo);
                }
            } else {
                var date = dt.Date;
                var time = dt.TimeOfDay;
                int diff = 1;

                // Before the first valid day, the search starts at DateFrom's midnight so that
                // day's window counts.
                if (date < DateFrom) {
                    date = DateFrom;
                    time = TimeSpan.Zero;
                }
                if (DayOfWeek != null) {
                    // A different day is searched, so time resets to midnight and that day's
                    // window is not treated as passed.
                    if (date.DayOfWeek != DayOfWeek) {
                        try {
                            date = date.FloorWeek(DayOfWeek.Value).AddDays(7d);
                        } catch (ArgumentOutOfRangeException) {
                            return null;
                        }
                        time = TimeSpan.Zero;
                    }
                    diff = 7;
                }
                dt = date.Add(TimeFrom);
                var end = date.Add (TimeTo);
                // At or after the window's end, that day's window is over, so step one period
                // ahead. For a daily 12:00–13:00 window, dt 12:30 returns that day's window and dt
                // 13:00 the next day's.
                if (time >= TimeTo) {
                    try {
                        dt = dt.AddDays(diff);
                        end = end.AddDays (diff);
                    }
                    catch (ArgumentOutOfRangeException) {
                        return null;
                    }
                }
                if (dt < DateTo) {
                    return new DateTimeRange (dt, end);
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the window containing dt or the latest one before it, or null; the result may
        /// end after dt.
        /// </summary>
        public DateTimeRange? GetNextRangeToPast(DateTime dt) {
            if (dt < DateFrom) return null;

            if (TimeFrom == TimeSpan.Zero && TimeTo == TimeSpan.FromHours (24d)) {
                if (DayOfWeek != null) {
                    DateTime startDate = dt.Date;
                    if (startDate >= DateTo) startDate = DateUntil;

                    if (DayOfWeek.Value == startDate.DayOfWeek) {
                        return new DateTimeRange (startDate, startDate.AddDaysWithSaturation(1d));
                    }
                    else {
                        startDate = startDate.FloorWeek(DayOfWeek.Value);
                        if (startDate >= DateFrom) {
                            return new DateTimeRange(startDate, startDate.AddDaysWithSaturation(1d));
                        }
                    }
                }
                else {
                    return new DateTimeRange(DateFrom, DateTo);
                }
            }
            else {
                var date = dt.Date;
                var time = dt.TimeOfDay;
                int diff = -1;

                // After the last valid day, the search starts on that day with time 24h, so its
                // window counts as already started.
                if (date >= DateTo) {
                    try {
                        date = DateTo.AddDays(-1d);
                    }
                    catch (ArgumentOutOfRangeException) {
                        return null;
                    }
                    time = TimeSpan.FromHours(24d);
                }
                if (DayOfWeek != null) {
                    if (date.DayOfWeek != DayOfWeek) {
                        date = date.FloorWeek(DayOfWeek.Value);
                        time = TimeSpan.FromHours(24d);
                    }
                    diff = -7;
                }
                dt = date.Add(TimeFrom);
                var end = date.Add(TimeTo);
                // Before the window's start, that day's window is still ahead, so step one period
                // back. For a daily 12:00–13:00 window, dt 12:30 returns that day's window and dt
                // 11:00 the previous day's.
                if (time < TimeFrom) {
                    try {
                        dt = dt.AddDays(diff);
                        end = end.AddDays(diff);
                    } catch (ArgumentOutOfRangeException) {
                        return null;
                    }
                }
                if (dt >= DateFrom) {
                    return new DateTimeRange (dt, end);
                }
            }
            return null;
        }


    }

}
