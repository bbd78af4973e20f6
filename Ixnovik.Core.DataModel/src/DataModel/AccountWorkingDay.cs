/*
 * Working hours for each weekday, stored as time-of-day tick counts, plus checks of a time against
 * today's row.
 */
using System;
using System.Linq;
using SQLite;

namespace Ixnovik.Core.DataModel
{
	public class AccountWorkingDay : BaseModel
	{
		public int Day{ get; set; }

		public long StartHour{ get; set; }

		public long EndHour{ get; set; }

		public bool IsInWorkingHour(DateTime dt)
		{
			// Both bounds are exclusive: a time exactly at StartHour or EndHour counts as outside
			// working hours.
			return dt.TimeOfDay > TimeSpan.FromTicks(StartHour) && dt.TimeOfDay < TimeSpan.FromTicks(EndHour);
		}

		public bool IsBeforeWorkingHour(DateTime dt)
		{
			return dt.TimeOfDay.Ticks < StartHour;
		}

		public DateTime GetTodayStartDateTime()
		{
			DateTime dt = DateTime.Now;
			TimeSpan time = TimeSpan.FromTicks(StartHour);
			// Only hours and minutes of StartHour are kept, so seconds are dropped.
			return new DateTime(dt.Year, dt.Month, dt.Day, time.Hours, time.Minutes, 0);
		}

		public static AccountWorkingDay GetForToday()
		{
			// Day is matched against DayOfWeek as a number, so Sunday is 0 and Saturday is 6.
			int dow = (int)DateTime.Now.DayOfWeek;
			using (var db = IxnovikDatabase.GetConnection())
			{
				return db.Table<AccountWorkingDay>().Where(a => a.Day == dow && a.WasDeleted == false).EvaluateOne();
			}
		}

		public static bool IsInWorkingHour()
		{
			AccountWorkingDay day = GetForToday();
			return day != null && day.IsInWorkingHour(DateTime.Now);
		}
	}
}
