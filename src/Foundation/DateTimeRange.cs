/*
 * Models a span of DateTime values as half-open [Start, End), where a zero-length range stands for
 * the single instant Start, and provides set operations and sweep-style grouping over collections
 * of spans. Intersect underlies IntersectsWith, which Merge and Invert use to combine or subtract
 * ranges. Adjacent ranges do not intersect, so Merge checks touching ends separately. GroupByRange
 * and GroupByWindow turn each entity's range into add and remove events sorted by time, replay
 * them against an active list, and yield array snapshots of it. The Generate methods yield endless
 * sequences of ranges stepped by a caller-supplied delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalriTra.KzdLib.Foundation {

	/// <summary>
	/// 日時の値域を表すクラスです。
	/// </summary>
	public struct DateTimeRange:IEquatable<DateTimeRange> {

		/// <summary>
		/// 空間全域を表す領域です。
		/// </summary>
		public static readonly DateTimeRange EntireRange = new DateTimeRange(DateTime.MinValue,DateTime.MaxValue);

		/// <summary>
		/// 開始時刻と終了時刻を指定して、値域のインスタンスを初期化します。
		/// </summary>
		/// <param name="start">値域の開始時刻</param>
		/// <param name="end">値域の終了時刻</param>
		public DateTimeRange(DateTime start,DateTime end) {
			// Equal start and end are allowed and give a point range; default(DateTimeRange) skips
			// this check and is the point at DateTime.MinValue.
			if(start > end) {
				throw new ArgumentException("start must be less than or equal end");
			}
			this.start = start;
			this.end = end;
		}

		/// <summary>
		/// 開始時刻と開始から終了までの時間を指定して、値域のインスタンスを初期化します。
		/// </summary>
		/// <param name="start">値域の開始時刻</param>
		/// <param name="span">値域の開始から終了までの時間</param>
		public DateTimeRange(DateTime start,TimeSpan span) {
			if(span < TimeSpan.Zero) {
				throw new ArgumentException("span must be greater than or equal 0");
			}
			this.start = start;
			// DateTime.Add throws ArgumentOutOfRangeException when start plus span passes
			// DateTime.MaxValue.
			this.end = start.Add(span);
		}

		/// <summary>
		/// Set only by the constructors, which keep start &lt;= end, so TimeSpan is never negative.
		/// </summary>
		private DateTime start;

		/// <summary>
		/// この値域の開始時刻を取得します。
		/// </summary>
		public DateTime Start {
			get { return this.start; }
		}

		private DateTime end;

		/// <summary>
		/// この値域の終了時刻を取得します。
		/// </summary>
		public DateTime End {
			get { return this.end; }
		}

		/// <summary>
		/// この値域の開始時刻から終了時刻までの時間を取得します。
		/// </summary>
		public TimeSpan TimeSpan {
			get { return End.Subtract(Start); }
		}

		/// <summary>
		/// この値域が0秒間であることを判断します。
		/// </summary>
		public bool IsPoint {
			get { return this.start == this.end; }
		}

		/// <summary>
		/// この値域が指定された日時を内包するかどうかを判断します。
		/// </summary>
		/// <param name="dt">日時</param>
		/// <returns>true:指定された日時を内包する、false:指定された日時を内包しない</returns>
		public bool Contains(DateTime dt) {
			// Without this branch a point would contain nothing, since Start <= dt < Start is
			// never true. Other ranges exclude their end, so
			// EntireRange.Contains(DateTime.MaxValue) is false.
			if(IsPoint) {
				return Start == dt;
			} else {
				return Start <= dt && dt < End;
			}
		}

		/// <summary>
		/// この値域が指定された値域を内包するかどうかを判断します。
		/// </summary>
		/// <param name="other">指定された値域</param>
		/// <returns>true:指定された値域を内包する、false:指定された値域を内包しない</returns>
		public bool Contains(DateTimeRange other) {
			// Ends compare inclusively here, unlike Contains(DateTime): [1:00,3:00) contains the
			// point [3:00,3:00) but not the instant 3:00.
			return Start <= other.Start && other.End <= End;
		}

		/// <summary>
		/// この値域が指定された値域と一部でも重複することを判断します。
		/// </summary>
		/// <param name="other">指定された値域</param>
		/// <returns>true:指定された値域と一部でも重複する、false:指定された値域と一部でも重複しない</returns>
		public bool IntersectsWith(DateTimeRange other) {
			// Ranges that only touch, such as [1,3) and [3,5), do not intersect, because neither
			// contains the other's start.
			return Intersect(other).HasValue;
		}

		/// <summary>
		/// この値域と指定された値域の交差する部分を取得します。
		/// </summary>
		/// <param name="other">指定された値域</param>
		/// <returns>交差する部分、交差しない場合はnull</returns>
		public DateTimeRange? Intersect(DateTimeRange other) {
			// The intersection begins at whichever start lies inside the other range; if neither
			// does, the ranges are disjoint. Example: [1,5) and [3,8) give a = 3.
			DateTime a;
			if(Contains(other.Start)) {
				a = other.Start;
			} else if(other.Contains(Start)) {
				a = Start;
			} else {
				return null;
			}
			DateTime b;
			// Continuing the example, 8 is outside [1,5) but 5 lies in [3,8), so b = 5 and the
			// result is [3,5).
			if(Contains(other.End)) {
				b = other.End;
			} else if(other.Contains(End)) {
				b = End;
			} else if(End == other.End) {
				b = End;
			} else {
				return null;
			}
			return new DateTimeRange(a,b);
		}

		/// <summary>
		/// この値域と指定された値域の和を取得します。
		/// この値域と指定された値域のいずれかを内包する最小値域です。
		/// </summary>
		/// <param name="other">指定された値域</param>
		/// <returns>この値域と指定された値域の和</returns>
		public DateTimeRange Union(DateTimeRange other) {
			return new DateTimeRange(DateTimeExtensions.Min(Start,other.Start),DateTimeExtensions.Max(End,other.End));
		}

		/// <summary>
		/// 重複のある値域の集合を重複のない値域の集合に整理して並び替えます。
		/// この値域の集合が示す値域の集合と、整理した値域の集合が示す値域の集合は同じになります。
		/// </summary>
		/// <param name="ranges">重複がある場合もある値域の集合</param>
		/// <returns>重複のない値域の集合</returns>
		public static IEnumerable<DateTimeRange> Merge(IEnumerable<DateTimeRange> ranges) {
			// Sorting by Start lets one pass fold each range into the run being built; the work
			// starts on the first MoveNext, and empty input yields nothing.
			var sortedRanges = ranges.OrderBy(range => range.Start).ToList();
			if(sortedRanges.Count<=0) {
				yield break;
			} else {
				var result = sortedRanges.First();
				foreach(var range in sortedRanges.Skip(1)){
					// Touching ranges such as [1,3) and [3,5) are joined as well, since
					// IntersectsWith is false for them.
					if(result.IntersectsWith(range) || result.End==range.Start) {
						result = new DateTimeRange(result.Start,DateTimeExtensions.Max(range.End,result.End));
					} else {
						yield return result;
						result = range;
					}
				}
				// The last run is emitted after the loop, so a single-range input yields that
				// range unchanged.
				yield return result;
			}
		}

		/// <summary>
		/// ranges に含まれない target の領域を取得します。
		/// （targetの領域からrangesの領域を差し引きする。）
		/// </summary>
		/// <param name="ranges">差し引く領域</param>
		/// <param name="targetRange">対象とする領域</param>
		/// <returns>targetの領域から rangesの領域を 差し引いた領域</returns>
		public static IEnumerable<DateTimeRange> Invert(IEnumerable<DateTimeRange> ranges,DateTimeRange targetRange) {
			// Ranges that only touch the target cover none of it and are dropped. The walk below
			// needs merged to be sorted by start and free of overlaps.
			var merged = ranges.Where((range) => range.IntersectsWith(targetRange)).MergeRanges().ToList();
			if(merged.Count == 0) {
				yield return targetRange;
			} else {
				int i = 0;
				DateTime start;
				// If the first covered range already covers the target's start, there is no
				// leading gap and the walk resumes at that range's end.
				if(merged[0].Contains(targetRange.Start)) {
					start = merged[0].End;
					i++;
				} else {
					start = targetRange.Start;
				}
				// Each pass yields the gap from one covered range's end to the next one's start.
				// Example: target [0,10) with [2,4) and [6,12) yields [0,2) and [4,6), then start
				// becomes 12 and the loop ends.
				while(i < merged.Count && start < targetRange.End) {
					var end = merged[i].Start;
					if(end > targetRange.End) {
						break;
					}
					yield return new DateTimeRange(start,end);
					start = merged[i].End;
					i++;
				}
				// Emits any uncovered tail; in the example 12 is past 10, so none is added.
				if(start < targetRange.End) {
					yield return new DateTimeRange(start,targetRange.End);
				}
			}
		}

		/// <summary>
		/// Pairs a range key with items; both grouping methods hand it an array copy of their
		/// active list, so groups already yielded do not change later.
		/// </summary>
		private class GroupingByRange<T>:IGrouping<DateTimeRange,T> {
			private DateTimeRange key;
			public DateTimeRange Key {
				get { return this.key; }
			}
			private IList<T> list;
			internal GroupingByRange(DateTimeRange key,IList<T> list) {
				this.key = key;
				this.list = list;
			}
			public IEnumerator<T> GetEnumerator() {
				return this.list.GetEnumerator();
			}
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
				return this.list.GetEnumerator();
			}
		}

		/// <summary>
		/// 値域区分ごとにエンティティをグループ化する。
		/// </summary>
		/// <typeparam name="T">エンティティの型</typeparam>
		/// <param name="rangeOwners">グループ化するエンティティ</param>
		/// <param name="toRange">エンティティを指定すると、そのエンティティの値域を返すデリゲート</param>
		/// <param name="sortOrdinary">開始時刻が同じ場合に、広い値域を先に列挙する場合 false、狭い値域を先に列挙する場合　true</param>
		/// <returns>値域区分ごとにグループ化されたエンティティの集合</returns>
		public static IEnumerable<IGrouping<DateTimeRange,T>> GroupByRange<T>(IEnumerable<T> rangeOwners,Func<T,DateTimeRange> toRange,bool sortOrdinary = false) {
			// Each enumeration gets its own active list. List.Remove drops only the first equal
			// item.
			var list = new List<T>();
			Action<T> adder = (t)=>{list.Add(t);};
			Action<T> remover = (t)=>{list.Remove(t);};
			{
				// Each range becomes an add event at Start and a remove event at End. Events sort
				// by time, then by Order, then by Time2, so at one instant adds (0) come before
				// removes of spans (2), and removes of points (3) come last.
				var sortedRangeOwners = rangeOwners.SelectMany((o) => {
					var range = toRange(o);
					// Time2 orders adds that share a start: with sortOrdinary the earlier-ending
					// span comes first, otherwise all are MinValue and the stable LINQ sort keeps
					// input order.
					if(range.Start < range.End) {
						return new[]{
							new{Time = range.Start,Time2 = (sortOrdinary? range.End: DateTime.MinValue),Entity = o,Order = 0,Action = adder},
							new{Time = range.End,Time2 = DateTime.MinValue,Entity = o,Order = 2,Action = remover},
						};
					} else {
						return new[]{
							new{Time = range.Start,Time2 = DateTime.MinValue,Entity = o,Order = 0,Action = adder},
							new{Time = range.End,Time2 = DateTime.MinValue,Entity = o,Order = 3,Action = remover},
						};
					}
				}).OrderBy((p) => p.Time).ThenBy((p) => p.Order).ThenBy((p) => p.Time2);
				using(var enumerator = sortedRangeOwners.GetEnumerator()) {
					// Empty input yields no groups. prev marks where the open segment began and
					// last is the latest event, whose Order decides when a point group is cut.
					if(enumerator.MoveNext()) {
						var prev = enumerator.Current;
						var last = prev;
						{
							prev.Action(prev.Entity);
						}
						while(enumerator.MoveNext()) {
							var curr = enumerator.Current;
							// A segment is cut before curr is applied. The second test cuts one
							// [t,t) group per instant, at its first point removal. Example: A
							// [1,3) and point P [2,2) yield [1,2){A}, [2,2){A,P}, [2,3){A}. Gaps
							// yield empty groups, and none follows the last event.
							if((prev.Time != curr.Time) || (last.Order != 3 && curr.Order == 3)) {
								yield return new GroupingByRange<T>(new DateTimeRange(prev.Time,curr.Time),list.ToArray());
								prev = curr;
							}
							curr.Action(curr.Entity);
							last = curr;
						}
					}
				}
			}
		}

		/// <summary>
		/// 窓ごとにエンティティをグループ化する。
		/// </summary>
		/// <typeparam name="T">エンティティの型</typeparam>
		/// <param name="rangeOwners">グループ化するエンティティ</param>
		/// <param name="toRange">エンティティを指定すると、そのエンティティの値域を返すデリゲート</param>
		/// <param name="windows">開始時刻順かつ重複がない窓</param>
		/// <param name="sortOrdinary">開始時刻が同じ場合に、広い値域を先に列挙する場合 false、狭い値域を先に列挙する場合　true</param>
		/// <returns>窓ごとにグループ化されたエンティティの集合</returns>
		public static IEnumerable<IGrouping<DateTimeRange,T>> GroupByWindow<T>(IEnumerable<T> rangeOwners,Func<T,DateTimeRange> toRange,IEnumerable<DateTimeRange> windows,bool sortOrdinary = false) {
			// Removals during a window go to removees and take effect only after its group is
			// yielded, so an entity ending mid-window still appears in it.
			var list = new List<T>();
			var removees = new List<T>();
			Action<T> adder = (t)=>{list.Add(t);};
			Action<T> remover = (t)=>{removees.Add(t);};
			Action<T> remover2 = (t)=>{list.Remove(t);};
			{
				// Events sort by Time, then Time2, then Order; with equal Time2 at one instant,
				// span ends (0) precede point starts (1), span starts (2) and point ends (3).
				var sortedRangeOwners = rangeOwners.SelectMany((o) => {
					var range = toRange(o);
					if(range.Start < range.End) {
						return new[]{
							new{Time = range.Start,Time2 = (sortOrdinary?range.End:DateTime.MinValue),Entity = o,Order = 2,Action = adder,Action2 = adder},
							new{Time = range.End,Time2 = DateTime.MinValue,Entity = o,Order = 0,Action = remover,Action2 = remover2},
						};
					} else {
						return new[]{
							new{Time = range.Start,Time2 = DateTime.MinValue,Entity = o,Order = 1,Action = adder,Action2 = adder},
							new{Time = range.End,Time2 = DateTime.MinValue,Entity = o,Order = 3,Action = remover,Action2 = remover2},
						};
					}
				}).OrderBy((p) => p.Time).ThenBy((p) => p.Time2).ThenBy((p) => p.Order);
				using(var enumerator = sortedRangeOwners.GetEnumerator()) {
					DateTime? prevWindowEnd = null;
					// nextSortableTime is null once events run out; comparisons with null are
					// false, so the loops stop, and the first overlap check never throws.
					DateTime? nextSortableTime = enumerator.MoveNext()? enumerator.Current.Time: default(DateTime?);
					using(var windowEnumerator = windows.GetEnumerator()) {
						while(windowEnumerator.MoveNext()) {
							var window = windowEnumerator.Current;
							// Windows may touch but not overlap; the check runs only as each
							// window is reached, after earlier groups were yielded.
							if(window.Start < prevWindowEnd) {
								throw new ArgumentException("windows must not overlap each other and be sorted.");
							}
							// Catch-up: events before the window, and span ends exactly at its
							// start, are applied with immediate removal. Example: for window
							// [5,6), B [4,5) is added and removed here.
							while(nextSortableTime < window.Start || (nextSortableTime == window.Start && enumerator.Current.Order == 0)) {
								enumerator.Current.Action2(enumerator.Current.Entity);
								nextSortableTime = enumerator.MoveNext()? enumerator.Current.Time: default(DateTime?);
							}
							// Events before window.End are applied with deferred removal; in the
							// example C [5,7) joins, while D [6,8) waits for a later window.
							while(nextSortableTime < window.End) {
								enumerator.Current.Action(enumerator.Current.Entity);
								nextSortableTime = enumerator.MoveNext()? enumerator.Current.Time: default(DateTime?);
							}
							// The example yields [5,6) with {C}. Events after the last window are
							// never read.
							yield return new GroupingByRange<T>(window,list.ToArray());
							foreach(var t in removees) {
								list.Remove(t);
							}
							removees.Clear();
							prevWindowEnd = window.End;
						}
					}
				}
			}
		}

		/// <summary>
		/// この値域の終了時刻を基点に未来に向かって、指定された値域を生成する列挙子を返します。
		/// 次の値域の開始時刻は前の値域の終了時刻です。
		/// </summary>
		/// <param name="increment">前の値域の終了時刻を基点として、次の値域の終了時刻を算出するデリゲート</param>
		/// <returns>指定された値域を生成する列挙子</returns>
		public IEnumerable<DateTimeRange> GenerateToFuture(Func<DateTime,DateTime> increment) {
			// Endless, so callers must bound it. start takes the old end before end advances: from
			// [0:00,1:00) adding an hour gives [1:00,2:00), [2:00,3:00). An earlier returned time
			// makes the constructor throw.
			for(DateTime start = Start,end = End; true; start = end,end = increment(end)) {
				yield return new DateTimeRange(start,end);
			}
		}

		/// <summary>
		/// この値域の開始時刻を基点に過去に向かって、指定された値域を生成する列挙子を返します。
		/// 次の値域の終了時刻は前の値域の開始時刻です。
		/// </summary>
		/// <param name="increment">前の値域の開始時刻を基点として、次の値域の開始時刻を算出するデリゲート</param>
		/// <returns>指定された値域を生成する列挙子</returns>
		public IEnumerable<DateTimeRange> GenerateToPast(Func<DateTime,DateTime> increment) {
			// end takes the old start, then start moves; increment must return an earlier or equal
			// time, such as an hour back, or the constructor throws.
			for(DateTime start = Start,end = End; true; end = start,start = increment(start)) {
				yield return new DateTimeRange(start,end);
			}
		}

		/// <summary>
		/// この値域の開始時刻と終了時刻を基点に未来に向かって、指定された値域を生成する列挙子を返します。
		/// 開始時刻の更新方法と終了時刻の更新方法は共通。
		/// </summary>
		/// <param name="increment">前の値域の開始時刻と終了時刻を基点として、次の値域の開始時刻と終了時刻を算出するデリゲート</param>
		/// <returns>指定された値域を生成する列挙子</returns>
		public IEnumerable<DateTimeRange> Generate(Func<DateTime,DateTime> increment) {
			// Both ends pass through the delegate independently, so adding an hour turns
			// [0:00,1:00) into [1:00,2:00).
			for(DateTime a = Start,b = End; true; b = increment(b),a = increment(a)) {
				yield return new DateTimeRange(a,b);
			}
		}

		/// <summary>
		/// この値域を基点に未来に向かって、指定された値域を生成する列挙子を返します。
		/// </summary>
		/// <param name="increment">前の値域を基点として、次の値域を算出するデリゲート</param>
		/// <returns>指定された値域を生成する列挙子</returns>
		public IEnumerable<DateTimeRange> Generate(Func<DateTimeRange,DateTimeRange> increment) {
			// Yields this range first, then each result of increment; it never ends on its own.
			for(DateTimeRange a = this; true; a = increment(a)) {
				yield return a;
			}
		}

		/// <summary>
		/// このオブジェクトが指定されたオブジェクトと等しいかどうかを判断するメソッド
		/// </summary>
		/// <param name="obj">オブジェクト</param>
		/// <returns>true:等しい場合、false:等しくない場合</returns>
		public override bool Equals(object obj) {
			// A boxed DateTimeRange is unboxed and compared by Start and End; other types and null
			// give false.
			if(obj is DateTimeRange) {
				DateTimeRange other = (DateTimeRange)obj;
				return this == other;
			} else {
				return false;
			}
		}

		/// <summary>
		/// このオブジェクトのハッシュ値を取得するメソッド
		/// </summary>
		/// <returns>ハッシュ値</returns>
		public override int GetHashCode() {
			// Equal ranges hash alike, matching ==; shifting End's hash keeps a point from hashing
			// to x ^ x = 0.
			return this.Start.GetHashCode() ^ (this.End.GetHashCode() << 8);
		}

		/// <summary>
		/// このオブジェクトを文字列表現に変換することを処理する。
		/// 形式は [(Start),(End)) です。
		/// </summary>
		/// <returns>オブジェクトを表す文字列</returns>
		public override string ToString() {
			// The s format drops fractions of a second, so distinct ranges can print alike; the
			// closing parenthesis marks the excluded end.
			return String.Format("[{0:s},{1:s})",Start,End);
		}

		public static bool operator ==(DateTimeRange lhs,DateTimeRange rhs) {
			// DateTime equality compares ticks only, so ranges differing only in DateTimeKind are
			// equal here and in Equals.
			return (lhs.Start == rhs.Start) && (lhs.End == rhs.End);
		}

		public static bool operator !=(DateTimeRange lhs,DateTimeRange rhs) {
			return (lhs.Start != rhs.Start) || (lhs.End != rhs.End);
		}

		public bool Equals(DateTimeRange other) {
			return Start == other.Start && End == other.End;
		}


	}
}
