using System;
using SelraNia.Common.ClientDataSets;

namespace SelraNia.Common.JobScheduler.Recurrences
{
    /// <summary>
    /// The scheduler's side of a recurrence: the plain kind is due every Interval days at the
    /// start's time of day.
    /// </summary>
    public class Recurrence
    {
        /// <summary>
        /// The client's recurrence that this one was made from.
        /// </summary>
        public CRecurrence Client { get; private set; }

        /// <summary>
        /// The recurrence that the client's (plain, monthly or weekly) recurrence describes.
        /// </summary>
        public static Recurrence CreateFrom(CRecurrence recurrence)
        {
            Recurrence kind = recurrence is CWeeklyRecurrence ? new WeeklyRecurrence()
                : recurrence is CMonthlyRecurrence ? new MonthlyRecurrence() : new Recurrence();
            kind.Client = recurrence;
            return kind;
        }

        /// <summary>
        /// The first due time after the time, or null when the recurrence ends before it.
        /// </summary>
        public DateTime? NextAfter(DateTime time)
        {
            DateTime? next = Next(time < Client.Start ? Client.Start.AddTicks(-1) : time);
            return next > Client.End ? null : next;
        }

        /// <summary>
        /// The first due time after the time, which is not before the start's last tick.
        /// </summary>
        protected virtual DateTime? Next(DateTime time)
        {
            long periods = (long)Math.Floor((time - Client.Start).TotalDays / Client.Interval) + 1;
            return Client.Start.AddDays(periods * Client.Interval);
        }
    }
}
