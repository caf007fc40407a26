using System;
using SelraNia.Common.ClientDataSets;

namespace SelraNia.Common.JobScheduler
{
    /// <summary>
    /// A user's recurring item job, as SchedulerAPI gives it back.
    /// </summary>
    public class ScheduledItem
    {
        /// <summary>
        /// The job's name: the reference of the item in its data set.
        /// </summary>
        public string JobName { get; set; }

        public bool Enabled { get; set; }

        /// <summary>
        /// When the item is created next; null when the recurrence has ended.
        /// </summary>
        public DateTime? NextRun { get; set; }

        public CDocDataSet Data { get; set; }

        public CRecurrence Recurrence { get; set; }
    }
}
