using System;

namespace SelraNia.Common.ClientDataSets
{
    /// <summary>
    /// The recurrence of a scheduled item as the client sends it.
    /// </summary>
    public class CRecurrence
    {
        /// <summary>
        /// The first due time; the later ones fall at its time of day.
        /// </summary>
        public DateTime Start { get; set; }

        /// <summary>
        /// No due time falls after it, when it is given.
        /// </summary>
        public DateTime? End { get; set; }

        /// <summary>
        /// Every how many days (weeks for the weekly kind, months for the monthly kind).
        /// </summary>
        public int Interval { get; set; } = 1;
    }

    public class CMonthlyRecurrence : CRecurrence
    {
        /// <summary>
        /// The day of the month; the month's last day in a shorter month.
        /// </summary>
        public int DayOfMonth { get; set; }
    }

    public class CWeeklyRecurrence : CRecurrence
    {
        public DayOfWeek[] Days { get; set; }
    }
}
