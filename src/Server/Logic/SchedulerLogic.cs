using System;
using System.Collections.Generic;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.JobScheduler;
using SelraNia.Common.JobScheduler.Recurrences;

namespace SelraNia.Server.Logic
{
    /// <summary>
    /// The scheduler of recurring item jobs (one per application).
    /// </summary>
    public class SchedulerLogic
    {
        private SchedulerLogic()
        {
        }

        public static SchedulerLogic Instance { get; } = new SchedulerLogic();

        public void Initialize() => throw new NotImplementedException();

        public void Start() => throw new NotImplementedException();

        public void Stop() => throw new NotImplementedException();

        /// <summary>
        /// Adds the job that creates the item from the data set when the recurrence is due.
        /// </summary>
        public void Add(CDocDataSet data, Recurrence recurrence) => throw new NotImplementedException();

        public void Update(CDocDataSet data, Recurrence recurrence) => throw new NotImplementedException();

        public void Remove(long userId, string jobName) => throw new NotImplementedException();

        public List<ScheduledItem> LoadRecurrentItemJobs(long userId, SessionInfo info) => throw new NotImplementedException();

        public void RemoveRecurrentItemJobs(long userId) => throw new NotImplementedException();

        public void Enable(long userId, string jobName) => throw new NotImplementedException();

        public void Disable(long userId, string jobName) => throw new NotImplementedException();
    }
}
