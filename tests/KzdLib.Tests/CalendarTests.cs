/*
 * Checks Calendar against tables A_WPNDEF (number and name) and A_WPN (dated, timed or weekday
 * items): how From builds calendars, how working and non-working ranges are listed in both
 * directions, and how work spans and ranges are counted. Hours are measured from
 * DateTimeRangeTests.Day, a Monday, using its R and S helpers. CalendarItem parsing and boundary
 * behaviour are tested on their own.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;
using ZalriTra.KzdLib.Foundation;
using ZalriTra.KzdLib.KzTools;
using static ZalriTra.KzdLib.Tests.DateTimeRangeTests;

namespace ZalriTra.KzdLib.Tests
{
    public class CalendarTests
    {
        /// <summary>
        /// Turns an hour offset from Day into a time; 24 + 15 is Tuesday 15:00.
        /// </summary>
        private static DateTime H(double hours)
        {
            return Day.AddHours(hours);
        }

        /// <summary>
        /// Builds three calendars and checks how From maps the rows before returning the office
        /// calendar 1.
        /// </summary>
        private static Calendar Office()
        {
            var set = new DataSet();
            var headers = set.Tables.Add("A_WPNDEF");
            headers.Columns.Add("WNUM", typeof(int));
            headers.Columns.Add("WDES", typeof(string));
            headers.Rows.Add(1, "Office");
            headers.Rows.Add(2, "Empty");
            var items = set.Tables.Add("A_WPN");
            items.Columns.Add("WNUM", typeof(int));
            items.Columns.Add("dateFrom", typeof(DateTime));
            items.Columns.Add("dateUntil", typeof(DateTime));
            foreach (var name in new[] { "timeFrom", "timeUntil", "szDayOfWeek" }) items.Columns.Add(name, typeof(string));
            // Calendar 1 works 08:00-12:00 and 13:00-17:00, has Sundays off and loses Wednesday
            // 2024-01-03 as a whole dated day.
            items.Rows.Add(1, null, null, "12:00", "13:00", null);
            items.Rows.Add(1, null, null, "00:00", "08:00", null);
            items.Rows.Add(1, null, null, "17:00", "24:00", null);
            items.Rows.Add(1, null, null, null, null, "sun");
            items.Rows.Add(1, new DateTime(2024, 1, 3), new DateTime(2024, 1, 3), null, null, null);
            // WNUM 3 has items but no header row, yet still becomes a calendar.
            items.Rows.Add(3, null, null, "00:00", "08:00", null);

            var calendars = Calendar.From(set);
            Assert.Equal(new[] { 1, 2, 3 }, calendars.Keys.OrderBy(k => k));
            Assert.Equal("Empty", calendars[2].Name);
            Assert.Empty(calendars[2].Items);
            // A calendar with no header row is named "#" plus its number.
            Assert.Equal("#3", calendars[3].Name);
            Assert.Single(calendars[3].Items);
            Assert.Equal(5, calendars[1].Items.Count);
            // The lowercase "sun" row with no times parses as a Holiday item.
            Assert.Equal(CalendarItemType.Holiday, calendars[1].Items.Single(i => i.DayOfWeek == DayOfWeek.Sunday).CalendarItemType);
            return calendars[1];
        }

        [Fact]
        public void CalendarFromDataSetCountsWorkingTime()
        {
            var office = Office();
            // 2024-01-01 is a Monday; 2024-01-03 is a holiday and 2024-01-07 a Sunday.
            Assert.Equal("8-12 13-17 32-36 37-41 80-84 85-89", S(office.GenerateWorkTimesToFuture(R(0, 96))));
            Assert.Equal("85-89 80-84 37-41 32-36 13-17 8-12", S(office.GenerateWorkTimesToPast(R(0, 96))));
            // Monday's evening rest joins Tuesday's early rest, so the last range runs past the
            // window to 32.
            Assert.Equal("0-8 12-13 17-32", S(office.GenerateUnworkTimesToFuture(R(0, 24))));
            Assert.Equal("137-168 168-176", S(office.GenerateUnworkTimesToFuture(R(137, 170))));
            // Listed newest first; Sunday 2023-12-31 (-24 to 0) joins Monday's 0-8 rest into one
            // range.
            Assert.Equal("17-24 12-13 -24-8", S(office.GenerateUnworkTimesToPast(R(0, 24))));

            // From 10:00: 2 hours to 12:00, then 3 hours after lunch end at 16:00.
            Assert.Equal(H(16), office.CalculateWorkSpanToFuture(H(10), TimeSpan.FromHours(5)));
            // Tuesday 15:00 plus 8 hours: 2 on Tuesday, none on holiday Wednesday, 4 + 2 on
            // Thursday, ending Thursday 15:00.
            Assert.Equal(H(72 + 15), office.CalculateWorkSpanToFuture(H(24 + 15), TimeSpan.FromHours(8)));
            // A negative span sends ToFuture backwards, undoing the case above.
            Assert.Equal(H(24 + 15), office.CalculateWorkSpanToFuture(H(72 + 15), TimeSpan.FromHours(-8)));
            // Thursday 09:00 back 2 hours: 1 hour on Thursday, Wednesday skipped, 1 hour back from
            // Tuesday 17:00.
            Assert.Equal(H(24 + 16), office.CalculateWorkSpanToPast(H(72 + 9), TimeSpan.FromHours(2)));
            Assert.Equal(H(72 + 9), office.CalculateWorkSpanToPast(H(24 + 16), TimeSpan.FromHours(-2)));
            // The range starts at the first working moment (08:00) and its 6 clock hours hold 5
            // working hours, lunch included.
            Assert.Equal(R(8, 14), office.CalculateWorkRangeToFuture(H(7), TimeSpan.FromHours(5)));
            Assert.Equal(R(11, 17), office.CalculateWorkRangeToPast(H(18), TimeSpan.FromHours(5)));
            Assert.Equal(R(11, 17), office.CalculateWorkRangeToFuture(H(18), TimeSpan.FromHours(-5)));
            Assert.Equal(R(8, 14), office.CalculateWorkRangeToPast(H(7), TimeSpan.FromHours(-5)));
            // Monday and Tuesday give 8 hours each; holiday Wednesday gives none.
            Assert.Equal(TimeSpan.FromHours(16), office.CalculateSpan(R(0, 72)));
            Assert.Equal(TimeSpan.FromHours(24), Calendar.Empty.CalculateSpan(R(0, 24)));
            // Stepping past DateTime.MinValue or MaxValue is expected to throw rather than clamp.
            Assert.Throws<ArgumentOutOfRangeException>(() => Calendar.Empty.CalculateWorkSpanToPast(DateTime.MinValue.AddHours(1), TimeSpan.FromHours(2)));
            Assert.Throws<ArgumentOutOfRangeException>(() => Calendar.Empty.CalculateWorkRangeToFuture(DateTime.MaxValue.AddHours(-1), TimeSpan.FromHours(2)));
        }

        [Fact]
        public void TouchingRestItemsLeaveNoEmptyWorkingRange()
        {
            // The rests are unordered and touch each other at 08:00, 12:00 and 13:00; only
            // 14:00-17:00 must be left, with no zero-length range where rests meet.
            var rests = new[] { "13:00-14:00", "08:00-12:00", "12:00-13:00", "00:00-08:00", "17:00-24:00" }.Select(t => new CalendarItem(
                DateTime.MinValue, DateTime.MaxValue, CalendarItem.ToTimeSpan(t.Substring(0, 5), TimeSpan.Zero), CalendarItem.ToTimeSpan(t.Substring(6), TimeSpan.Zero), null));
            var calendar = new Calendar(1, "rests", rests);
            Assert.Equal("14-17", S(calendar.GenerateWorkTimesToFuture(R(0, 24))));
            Assert.Equal("14-17", S(calendar.GenerateWorkTimesToPast(R(0, 24))));
        }

        [Fact]
        public void WholeDayWeekdayItemEndsOnItsLastDay()
        {
            // 2023-01-01 is a Sunday and 2023-01-28 a Saturday, so the item covers the Sundays of
            // 1, 8, 15 and 22 January.
            var sundays = new CalendarItem(new DateTime(2023, 1, 1), new DateTime(2023, 1, 28), TimeSpan.Zero, TimeSpan.FromDays(1), DayOfWeek.Sunday);
            var lastSunday = new DateTimeRange(new DateTime(2023, 1, 22), new DateTime(2023, 1, 23));
            Assert.Equal(lastSunday, sundays.GetNextRangeToPast(new DateTime(2023, 2, 10)));
            Assert.Equal(lastSunday, sundays.GetNextRangeToPast(new DateTime(2023, 1, 27)));
            // No Sunday of the item lies before its first day, and none lies on or after 23
            // January within its last day.
            Assert.Null(sundays.GetNextRangeToPast(new DateTime(2022, 12, 31)));
            Assert.Null(sundays.GetNextRangeToFuture(new DateTime(2023, 1, 23)));
            // 29 January falls after the item's last day, so it counts as working and 24 hours
            // back from the 30th ends at midnight on the 29th.
            Assert.Equal(new DateTime(2023, 1, 29), new Calendar(1, "", new[] { sundays }).CalculateWorkSpanToPast(new DateTime(2023, 1, 30), TimeSpan.FromHours(24)));
        }

        [Fact]
        public void CalendarItemParsers()
        {
            // Seconds are dropped; an empty string returns the default given.
            Assert.Equal(new TimeSpan(8, 30, 0), CalendarItem.ToTimeSpan("08:30:59", TimeSpan.Zero));
            Assert.Equal(TimeSpan.FromHours(24), CalendarItem.ToTimeSpan("", TimeSpan.FromHours(24)));
            Assert.Throws<IndexOutOfRangeException>(() => CalendarItem.ToTimeSpan("8", TimeSpan.Zero));
            Assert.Throws<FormatException>(() => CalendarItem.ToTimeSpan("ab:cd", TimeSpan.Zero));
            Assert.Equal(DayOfWeek.Monday, CalendarItem.ToDayOfWeek("Mon"));
            Assert.Null(CalendarItem.ToDayOfWeek(null));
            // Day names must be three letters; the case may vary, as "sun" above shows.
            // Assert.Throws requires the exact type Exception.
            Assert.Throws<Exception>(() => CalendarItem.ToDayOfWeek("MONDAY"));
            Assert.Equal(CalendarItemType.Holiday, CalendarItem.ToCalendarItemType("hol"));
            Assert.Equal(CalendarItemType.Rest, CalendarItem.ToCalendarItemType("REST"));
            Assert.Throws<Exception>(() => CalendarItem.ToCalendarItemType(null));
        }
    }
}
