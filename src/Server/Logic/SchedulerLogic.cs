/*
 * Keeps recurring item jobs in ABScheduledJobs and runs them from a timer. Each job row holds the
 * item's data set as XML, its recurrence as XML, an Enabled flag and the next run time. Add,
 * Update, Remove, Enable and Disable edit these rows through Find and Job. Start creates the timer
 * when needed and fires it at once and then every period. Each Tick runs RunDueJobs, which creates
 * the item of every due job as the job's account and moves the job's next run forward; Stop only
 * pauses the timer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.Config;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Helpers;
using SelraNia.Common.JobScheduler;
using SelraNia.Common.JobScheduler.Recurrences;
using SelraNia.Common.Logging;
using SelraNia.Common.Types;
using SelraNia.Server.Data;

namespace SelraNia.Server.Logic
{
    /// <summary>
    /// The scheduler of recurring item jobs (one per application). The jobs are kept in the
    /// database (ABScheduledJobs), each under its account and its name, the reference of the item
    /// in its data set; a started scheduler looks for the due ones every CHECK_PERIOD milliseconds.
    /// </summary>
    public class SchedulerLogic
    {
        /// <summary>
        /// Ten seconds between checks, given in milliseconds as Timer takes them.
        /// </summary>
        private const int CHECK_PERIOD = 10000;

        /// <summary>
        /// The derived recurrence types are listed so that one serializer can write and read them
        /// as CRecurrence.
        /// </summary>
        private static readonly XmlSerializer recurrenceSerializer = new XmlSerializer(typeof(CRecurrence), new Type[] { typeof(CMonthlyRecurrence), typeof(CWeeklyRecurrence) });

        /// <summary>
        /// Created once under the instance lock, and locked by Tick so that ticks never overlap.
        /// </summary>
        private Timer timer;

        private SchedulerLogic()
        {
        }

        public static SchedulerLogic Instance { get; } = new SchedulerLogic();

        /// <summary>
        /// Readies the scheduler, stopped.
        /// </summary>
        public void Initialize()
        {
            // The lock stops two threads from each creating a timer.
            lock (this)
            {
                if (timer == null)
                {
                    // Created without a due time, so it does not fire until Start changes it.
                    timer = new Timer(Tick);
                }
            }
        }

        public void Start()
        {
            Initialize();
            // Due time 0 runs a first check at once, then one every CHECK_PERIOD.
            timer.Change(0, CHECK_PERIOD);
        }

        public void Stop()
        {
            // Before Initialize there is no timer and this does nothing; a tick already running
            // still finishes.
            timer?.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Adds the job that creates the item from the data set when the recurrence is due.
        /// </summary>
        public void Add(CDocDataSet data, Recurrence recurrence)
        {
            CDocDataSet.DocsRow doc = data.PrimaryDoc;
            // A data set without a reference gets a new one, and that reference becomes the job
            // name.
            if (doc.IsReferenceNull())
            {
                doc.Reference = GuidHelper.CreateReference();
            }
            SchedulerDataSet jobs = Find("AccountID = @p0 AND JobName = @p1", Doc.Account(0), doc.Reference);
            // A job name may exist only once per account.
            if (jobs.ABScheduledJobs.Count > 0)
            {
                throw new LogicException(string.Format("The job '{0}' exists already.", doc.Reference), ServerErrorCodes.GeneralError);
            }
            // New jobs start enabled; Save below fills in the data, the recurrence and the next
            // run.
            jobs.ABScheduledJobs.AddABScheduledJobsRow(EntityStore.NewID(jobs.ABScheduledJobs), Doc.Account(0), doc.Reference, true, null, null, DateTime.MinValue);
            Save(jobs, data, recurrence);
        }

        public void Update(CDocDataSet data, Recurrence recurrence)
        {
            // Finds the job by the data set's reference for Doc.Account(0), and throws when there
            // is none.
            Save(Job(0, data.PrimaryDoc.Reference), data, recurrence);
        }

        public void Remove(long userId, string jobName)
        {
            Delete(Job(userId, jobName));
        }

        public List<ScheduledItem> LoadRecurrentItemJobs(long userId, SessionInfo info)
        {
            List<ScheduledItem> items = new List<ScheduledItem>();
            // Lists the jobs of info's account, each with its data set and recurrence read back
            // from XML.
            foreach (SchedulerDataSet.ABScheduledJobsRow row in Find("AccountID = @p0", info.AccountID).ABScheduledJobs)
            {
                items.Add(new ScheduledItem
                {
                    JobName = row.JobName,
                    Enabled = row.Enabled,
                    NextRun = row.IsNextRunNull() ? (DateTime?)null : row.NextRun,
                    Data = ReadData(row),
                    Recurrence = ReadRecurrence(row)
                });
            }
            return items;
        }

        public void RemoveRecurrentItemJobs(long userId)
        {
            // Deletes all of the account's jobs in one save.
            Delete(Find("AccountID = @p0", Doc.Account(userId)));
        }

        public void Enable(long userId, string jobName)
        {
            SetEnabled(userId, jobName, true);
        }

        public void Disable(long userId, string jobName)
        {
            SetEnabled(userId, jobName, false);
        }

        /// <summary>
        /// Creates the item of each enabled job due at the time, for the job's account, through the
        /// document model, and schedules the job's next run. A job that fails is logged and tried
        /// again the next time.
        /// </summary>
        public void RunDueJobs(DateTime now)
        {
            // Loads the enabled jobs of every account, then picks the due ones in memory.
            SchedulerDataSet jobs = Find("Enabled = 1");
            foreach (SchedulerDataSet.ABScheduledJobsRow row in jobs.ABScheduledJobs)
            {
                // A job with no next run is never run again, and one whose time is still ahead
                // waits.
                if (row.IsNextRunNull() || row.NextRun > now)
                {
                    continue;
                }
                try
                {
                    // The thread takes the job account's session for the run, and finally clears
                    // it even when the job fails.
                    CommonSessionInfo.SetThreadSession(new CommonSessionInfo(row.AccountID));
                    CDocDataSet data = ReadData(row);
                    // The job keeps its reference as its name; each item gets its own.
                    data.PrimaryDoc.SetReferenceNull();
                    DocLogic.Transaction(() =>
                    {
                        GlobalSettings.Logic.DocLogic.NewDoc(row.AccountID, data);
                        // The next run is computed after now, not after the missed time. A job
                        // that is several periods late therefore runs once and skips ahead: a
                        // daily job due at 09:00 and checked at 09:00:05 next runs the following
                        // day.
                        SetNextRun(row, Recurrence.CreateFrom(ReadRecurrence(row)), now);
                        // The whole set is saved inside the same Transaction call as the item
                        // creation.
                        EntityStore.Save(jobs);
                    });
                }
                catch (Exception ex)
                {
                    Log.GetLog().Error(string.Format("The scheduled job '{0}' of {1} failed.", row.JobName, row.AccountID), ex);
                }
                finally
                {
                    CommonSessionInfo.SetThreadSession(null);
                }
            }
        }

        private void Tick(object state)
        {
            // A tick waits for the one before it.
            lock (timer)
            {
                try
                {
                    // Local time is used, as Save uses when it sets the first run.
                    RunDueJobs(DateTime.Now);
                }
                catch (Exception ex)
                {
                    Log.GetLog().Error("The scheduler could not read its jobs.", ex);
                }
            }
        }

        private static void Save(SchedulerDataSet jobs, CDocDataSet data, Recurrence recurrence)
        {
            SchedulerDataSet.ABScheduledJobsRow row = jobs.ABScheduledJobs[0];
            // Stores the full data set as XML, which ReadData reads back.
            row.Data = data.GetXml();
            StringWriter writer = new StringWriter();
            recurrenceSerializer.Serialize(writer, recurrence.Client);
            row.Recurrence = writer.ToString();
            // The first run is the recurrence's next time after the moment of saving.
            SetNextRun(row, recurrence, DateTime.Now);
            EntityStore.Save(jobs);
        }

        private static void SetNextRun(SchedulerDataSet.ABScheduledJobsRow row, Recurrence recurrence, DateTime after)
        {
            // The result is cast to object so that a null next run becomes DBNull and clears the
            // column.
            row["NextRun"] = (object)recurrence.NextAfter(after) ?? DBNull.Value;
        }

        private static CDocDataSet ReadData(SchedulerDataSet.ABScheduledJobsRow row)
        {
            CDocDataSet data = new CDocDataSet();
            data.ReadXml(new StringReader(row.Data));
            return data;
        }

        private static CRecurrence ReadRecurrence(SchedulerDataSet.ABScheduledJobsRow row)
        {
            // Returns the client CRecurrence form; RunDueJobs turns it back into a Recurrence
            // through Recurrence.CreateFrom.
            return (CRecurrence)recurrenceSerializer.Deserialize(new StringReader(row.Recurrence));
        }

        private void SetEnabled(long userId, string jobName, bool enabled)
        {
            SchedulerDataSet jobs = Job(userId, jobName);
            // Job has already thrown when there is no such job, so row 0 exists.
            jobs.ABScheduledJobs[0].Enabled = enabled;
            EntityStore.Save(jobs);
        }

        /// <summary>
        /// The job of the account (0 meaning the session's) by its name; an error when there is none.
        /// </summary>
        private static SchedulerDataSet Job(long accountID, string jobName)
        {
            // Doc.Account resolves the account, and Find fills @p0 and @p1 with it and the name.
            SchedulerDataSet jobs = Find("AccountID = @p0 AND JobName = @p1", Doc.Account(accountID), jobName);
            if (jobs.ABScheduledJobs.Count == 0)
            {
                throw new LogicException(string.Format("There is no job '{0}'.", jobName), ServerErrorCodes.GeneralError);
            }
            return jobs;
        }

        private static SchedulerDataSet Find(string where, params object[] values)
        {
            SchedulerDataSet jobs = new SchedulerDataSet();
            // The where text goes into the table's select built by EntityStore.Select, and the
            // values fill @p0, @p1 and so on in order.
            EntityStore.Fill(jobs.ABScheduledJobs, EntityStore.Select(jobs.ABScheduledJobs, where), values);
            return jobs;
        }

        private static void Delete(SchedulerDataSet jobs)
        {
            // Select() returns an array of the rows, so rows are deleted from that array rather
            // than from the collection being read.
            foreach (DataRow row in jobs.ABScheduledJobs.Select())
            {
                row.Delete();
            }
            EntityStore.Save(jobs);
        }
    }
}
