using System;
using SelraNia.Common.ClientDataSets;

namespace SelraNia.Common.JobScheduler.Recurrences
{
    /// <summary>
    /// Due on the day of every Interval-th month from the start's month (its last day when the
    /// month is shorter), at the start's time of day.
    /// </summary>
    public class MonthlyRecurrence : Recurrence
    {
        protected override DateTime? Next(DateTime time)
        {
            CMonthlyRecurrence monthly = (CMonthlyRecurrence)Client;
            DateTime firstMonth = new DateTime(monthly.Start.Year, monthly.Start.Month, 1);
            int months = (time.Year - firstMonth.Year) * 12 + time.Month - firstMonth.Month;
            for (int period = months / monthly.Interval; ; period++)
            {
                DateTime month = firstMonth.AddMonths(period * monthly.Interval);
                DateTime due = month.AddDays(Math.Min(monthly.DayOfMonth, DateTime.DaysInMonth(month.Year, month.Month)) - 1) + monthly.Start.TimeOfDay;
                if (due > time)
                {
                    return due;
                }
            }
        }
    }
}
