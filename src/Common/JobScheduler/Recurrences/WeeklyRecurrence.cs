using System;
using SelraNia.Common.ClientDataSets;

namespace SelraNia.Common.JobScheduler.Recurrences
{
    /// <summary>
    /// Due on the given days of every Interval-th week (weeks begin on Sunday, counted from the
    /// start's week), at the start's time of day.
    /// </summary>
    public class WeeklyRecurrence : Recurrence
    {
        protected override DateTime? Next(DateTime time)
        {
            CWeeklyRecurrence weekly = (CWeeklyRecurrence)Client;
            DateTime firstWeek = weekly.Start.Date.AddDays(-(int)weekly.Start.DayOfWeek);
            // Within this many days every chosen day of a due week has come once.
            for (int day = 0; day <= 7 * weekly.Interval + 7; day++)
            {
                DateTime due = time.Date.AddDays(day) + weekly.Start.TimeOfDay;
                if (due > time && (due - firstWeek).Days / 7 % weekly.Interval == 0 && Array.IndexOf(weekly.Days, due.DayOfWeek) >= 0)
                {
                    return due;
                }
            }
            return null;
        }
    }
}
