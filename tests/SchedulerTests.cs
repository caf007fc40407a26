/*
 * Exercises the scheduler against the test server: who may start it, how each user's recurring
 * jobs are stored by job name, how recurrences compute their next due time, and how the run loop
 * turns due jobs into documents. Request switches the acting user, so the order of Request calls
 * decides whose jobs an API call reads or changes. A job is added with a template document whose
 * Reference holds the job name, and LoadRecurrentItemJobs reads the current user's jobs back with
 * their template, recurrence, enabled flag and next run.
 */
using System;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.DataSets;
using SelraNia.Common.JobScheduler;
using SelraNia.Common.JobScheduler.Recurrences;
using SelraNia.Common.Logging;
using SelraNia.Common.Types;
using SelraNia.Server.Data;
using SelraNia.Server.Logic;
using SelraNia.Server.WebApp;
using Xunit;

namespace SelraNia.Server.Tests
{
    public class SchedulerTests : TestServer
    {
        private readonly SchedulerAPI api = new SchedulerAPI();

        /// <summary>
        /// Builds a job template from a new document whose Reference carries the job name; a null
        /// name is accepted, as the "Other" job shows.
        /// </summary>
        private static CDocDataSet Item(string jobName, string subject)
        {
            CDocDataSet ds = NewDoc(subject, StatusEnum.New, 0);
            ds.PrimaryDoc.Reference = jobName;
            return ds;
        }

        /// <summary>
        /// Reads stored documents by subject straight from the entity store rather than through an
        /// API, so the tests see exactly what the scheduler created.
        /// </summary>
        private static DocDataSet.ABDocsDataTable Items(string subject)
        {
            DocDataSet ds = new DocDataSet();
            EntityStore.Fill(ds.ABDocs, EntityStore.Select(ds.ABDocs, "Subject = @p0"), subject);
            return ds.ABDocs;
        }

        [Fact]
        public void AdministratorRunsTheSchedulerAndUsersKeepTheirJobs()
        {
            long bob = AddUser("bob");
            Request("bob");
            // The plain user is refused with InvalidSessionException; under the admin, Initialize
            // runs before Start and Stop.
            Assert.Throws<InvalidSessionException>(() => api.Start());
            Request("admin");
            api.Initialize();
            api.Start();
            api.Stop();

            Request("bob");
            CRecurrence daily = new CRecurrence { Start = DateTime.Now.AddDays(1) };
            api.Add(0, Item("report", "Report"), daily);
            api.Add(0, Item(null, "Other"), daily);
            // A user cannot hold two jobs with the same name, so the second "report" throws.
            Assert.ThrowsAny<Exception>(() => api.Add(0, Item("report", "Again"), daily));
            // Update replaces both the template and the recurrence of the named job.
            api.Update(0, Item("report", "Monthly report"), new CMonthlyRecurrence { Start = daily.Start, DayOfMonth = 31 });
            // Disable is given the user's own ID and Enable below is given 0; both reach the same
            // job.
            api.Disable(bob, "report");
            ScheduledItem report = Array.Find(api.LoadRecurrentItemJobs(0), job => job.JobName == "report");
            Assert.False(report.Enabled);
            Assert.Equal("Monthly report", report.Data.PrimaryDoc.Subject);
            // NextRun must equal the stored recurrence's next occurrence after now, so it is
            // recomputed when the recurrence changes.
            Assert.Equal(Recurrence.CreateFrom(report.Recurrence).NextAfter(DateTime.Now), report.NextRun);
            api.Enable(0, "report");
            Assert.True(api.LoadRecurrentItemJobs(0)[0].Enabled);

            Request("admin");
            // Jobs belong to their user: the admin sees none of bob's.
            Assert.Empty(api.LoadRecurrentItemJobs(0));
            Request("bob");
            api.Remove(0, "report");
            // Removing "report" leaves only the unnamed job, and RemoveRecurrentItemJobs then
            // clears all of the user's jobs.
            Assert.Single(api.LoadRecurrentItemJobs(0));
            api.RemoveRecurrentItemJobs(0);
            Assert.Empty(api.LoadRecurrentItemJobs(0));
        }

        [Fact]
        public void EachKindGivesItsNextDueTime()
        {
            // Wednesday 2026-01-07 09:00.
            DateTime start = new DateTime(2026, 1, 7, 9, 0, 0);
            // Every 2 days from start, ending at start + 4: occurrences at +0, +2 and +4. After +3
            // the next is +4; after +4 there is none, so the end is inclusive and NextAfter is
            // strictly after.
            Recurrence daily = Recurrence.CreateFrom(new CRecurrence { Start = start, Interval = 2, End = start.AddDays(4) });
            Assert.Equal(start, daily.NextAfter(start.AddYears(-1)));
            Assert.Equal(start.AddDays(4), daily.NextAfter(start.AddDays(3)));
            Assert.Null(daily.NextAfter(start.AddDays(4)));

            Recurrence weekly = Recurrence.CreateFrom(new CWeeklyRecurrence { Start = start, Interval = 2, Days = new[] { DayOfWeek.Monday, DayOfWeek.Friday } });
            // Start is a Wednesday, so the first Monday or Friday on or after it is the Friday two
            // days later.
            Assert.Equal(start.AddDays(2), weekly.NextAfter(start.AddMonths(-1)));
            // The next week is skipped: Monday of the week after it.
            Assert.Equal(start.AddDays(12), weekly.NextAfter(start.AddDays(2)));

            Recurrence monthly = Recurrence.CreateFrom(new CMonthlyRecurrence { Start = start, DayOfMonth = 31 });
            // Day 31 is clamped to the last day of a shorter month, the 28th here, and keeps the
            // start's time of day.
            Assert.Equal(new DateTime(2026, 2, 28, 9, 0, 0), monthly.NextAfter(new DateTime(2026, 1, 31, 10, 0, 0)));
        }

        [Fact]
        public void DueEnabledJobsCreateTheirItemsForTheirUser()
        {
            long bob = AddUser("bob");
            Request("bob");
            DateTime start = DateTime.Now.AddHours(1);
            api.Add(0, Item("daily", "Daily"), new CRecurrence { Start = start });
            api.Add(0, Item("off", "Off"), new CRecurrence { Start = start });
            api.Disable(0, "off");

            // RunDueJobs takes the reference time as an argument, so the test drives the clock; a
            // run before start creates nothing.
            SchedulerLogic.Instance.RunDueJobs(DateTime.Now);
            Assert.Empty(Items("Daily"));
            SchedulerLogic.Instance.RunDueJobs(start);
            // A second run a minute after start must not create the item again, as Assert.Single
            // below checks.
            SchedulerLogic.Instance.RunDueJobs(start.AddMinutes(1));
            Assert.Empty(Items("Off"));
            DocDataSet.ABDocsRow item = (DocDataSet.ABDocsRow)Assert.Single(Items("Daily"));
            // The created item does not keep the job name as its Reference, and its owner gets
            // Administrator rights on it.
            Assert.NotEqual("daily", item.Reference);
            Assert.NotNull(EntityStore.Load<DocDataSet>(item.DocID).ABRights.FindByDocIDPrincipalIDRight(item.DocID, bob, (int)DocRightsEnum.Administrator));
            // A default recurrence moves NextRun on by one day after it runs.
            Assert.Equal(start.AddDays(1), Array.Find(api.LoadRecurrentItemJobs(0), job => job.JobName == "daily").NextRun);
        }
    }
}
