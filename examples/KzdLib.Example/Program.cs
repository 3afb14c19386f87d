/*
 * Builds a two-task schedule in memory, copies its group into a second schedule with KzProjector,
 * computes an end time on a working calendar built from DataSet tables, and prints an image colour
 * read from an option folder. The group's node, both task nodes and their bars are made first, so
 * the projection has dates, resources and a finish-to-start link to carry over. The calendar part
 * needs only the two tables with the column names shown. The folder comes from the first argument,
 * or from KouteizuFolders when no argument is given.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading;
using Kouteizu.DataType;
using Kouteizu.NetworkCommand;
using ZalriTra.KzdLib.KzTools;

namespace ZalriTra.KzdLib.Example
{
    /// <summary>
    /// Usage: KzdLib.Example.exe [option folder]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // A schedule with one group of two tasks linked finish to start.
            var source = new KZCommand();
            // Index -1 appends; true makes a group node directly under the WBS root.
            var group = source.InsertNode(source.GetRootNode(TreeId.WbsTree), -1, true);
            group.S_NAME = "Build";
            // ToList runs the deferred Select once, so each node and bar is created exactly once
            // and the bars can be indexed below.
            var bars = new[] { "Frame", "Roof" }.Select(name =>
            {
                var node = source.InsertNode(group, -1, false);
                node.S_NAME = name;
                // The task bar starts on no node; MoveBar is what attaches it to the new row.
                var bar = source.CreateActivityBar(false);
                source.MoveBar(bar, node);
                source.InsertResourceBar(bar, -1, "CREW");
                return bar;
            }).ToList();
            bars[0].S_ES[0] = new DateTime(2024, 1, 1);
            // The chained assignment makes Roof start on the date Frame finishes, 2024-01-05.
            bars[0].S_EF[0] = bars[1].S_ES[0] = new DateTime(2024, 1, 5);
            bars[1].S_EF[0] = new DateTime(2024, 1, 9);
            // The link gets the default kind "FS" and is listed on both bars; both ends sit inside
            // the projected group, so it is copied too.
            source.CreateConstraint(bars[0], bars[1]);

            // Projects the group into a second schedule.
            var destination = new KZCommand();
            var projector = new KzProjector { SourceKzCommand = source, DestinationKzCommand = destination };
            var result = projector.Project(destination.GetRootNode(TreeId.WbsTree), new[] { group }, CancellationToken.None);
            Console.WriteLine("projection: " + result + ", term " + result.GetDestinationTerm());
            foreach (var copy in result.NodeMap.Values)
            {
                // includesLeaf adds the copied node's own name; the root is left out, so a task
                // prints as "Build/Frame".
                Console.WriteLine("  copied " + copy.GetPathText("/", n => n.S_NAME, includesLeaf: true));
            }

            // Calendar 1 works 08:00-17:00 on weekdays.
            var set = new DataSet();
            var headers = set.Tables.Add("A_WPNDEF");
            headers.Columns.Add("WNUM", typeof(int));
            headers.Columns.Add("WDES", typeof(string));
            headers.Rows.Add(1, "Weekdays");
            var items = set.Tables.Add("A_WPN");
            items.Columns.Add("WNUM", typeof(int));
            items.Columns.Add("dateFrom", typeof(DateTime));
            items.Columns.Add("dateUntil", typeof(DateTime));
            items.Columns.Add("timeFrom", typeof(string));
            items.Columns.Add("timeUntil", typeof(string));
            items.Columns.Add("szDayOfWeek", typeof(string));
            // Rest rows with times and no day: 00:00-08:00 and 17:00-24:00 leave 08:00-17:00 as
            // working time each day.
            items.Rows.Add(1, null, null, "00:00", "08:00", null);
            items.Rows.Add(1, null, null, "17:00", "24:00", null);
            // Day-of-week rows with no times cover the whole day; the tests expect such a row to
            // become a holiday item.
            items.Rows.Add(1, null, null, null, null, "SAT");
            items.Rows.Add(1, null, null, null, null, "SUN");
            // From returns calendars keyed by WNUM.
            var calendar = Calendar.From(set)[1];
            // 2024-01-05 is a Friday: 2 hours to 17:00, the weekend skipped, 9 hours on Monday,
            // then 1 more hour ends at 2024-01-09T09:00.
            var start = new DateTime(2024, 1, 5, 15, 0, 0);
            Console.WriteLine("calendar " + calendar.Name + ": 12 working hours from " + start.ToString("s") + " end at "
                + calendar.CalculateWorkSpanToFuture(start, TimeSpan.FromHours(12)).ToString("s"));

            var folder = args.Length > 0 ? args[0] : KouteizuFolders.GetOptionFolder();
            var color = ImageColorReader.GetImageColor(ImageColorKeys.CALENDAR_HOLIDAY, folder);
            Console.WriteLine("colour " + color.Name + " in " + folder + ": screen " + color.ScreenColor + ", print " + color.PrintColor);
        }
    }
}
