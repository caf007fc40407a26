using System;
using SelraNia.Common.ClientDataSets;

namespace SelraNia.Common.JobScheduler.Recurrences
{
    /// <summary>
    /// The scheduler's side of a recurrence.
    /// </summary>
    public class Recurrence
    {
        /// <summary>
        /// The recurrence that the client's (plain, monthly or weekly) recurrence describes.
        /// </summary>
        public static Recurrence CreateFrom(CRecurrence recurrence) => throw new NotImplementedException();
    }
}
