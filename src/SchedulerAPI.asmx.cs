/*
 * Exposes scheduler control and recurring job management as ASMX web methods on the single
 * SchedulerLogic instance. Initialize, Start and Stop require an administrator session, while the
 * job methods validate the session for the given userId. Validation runs before each try block, so
 * its exceptions leave the method directly; only errors from the scheduler call go through
 * HandleAPIException with actor "SchedulerAPI".
 */
using System;
using System.Collections.Generic;
using System.Web.Services;
using System.Xml.Serialization;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.JobScheduler;
using SelraNia.Common.JobScheduler.Recurrences;
using SelraNia.Server.Logic;

namespace SelraNia.Server.WebApp
{
    [WebService(Namespace = "http://selrania.com/webservices/")]
    [System.ComponentModel.ToolboxItem(false)]
    public class SchedulerAPI : BaseAPI
    {
        #region Web Methods

        /// <summary>
        /// The admin check uses webAccess false, so client compatibility is validated as well.
        /// </summary>
        [WebMethod]
        public void Initialize()
        {
            ValidateAdminSession();

            try
            {
                SchedulerLogic.Instance.Initialize();
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "SchedulerAPI", null);
            }
        }

        [WebMethod]
        public void Start()
        {
            ValidateAdminSession();

            try
            {
                SchedulerLogic.Instance.Start();
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "SchedulerAPI", null);
            }
        }

        [WebMethod]
        public void Stop()
        {
            ValidateAdminSession();

            try
            {
                SchedulerLogic.Instance.Stop();
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "SchedulerAPI", null);
            }
        }

        /// <summary>
        /// XmlInclude lets the serializer accept monthly and weekly subclasses in the CRecurrence
        /// parameter. The client recurrence is converted with Recurrence.CreateFrom before it is
        /// added.
        /// </summary>
        [WebMethod]
        [XmlInclude(typeof(CMonthlyRecurrence))]
        [XmlInclude(typeof(CWeeklyRecurrence))]
        public void Add(long userId, CDocDataSet data, CRecurrence recurrence)
        {
            ValidateSession(userId);

            try
            {
                SchedulerLogic.Instance.Add(data, Recurrence.CreateFrom(recurrence));
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "SchedulerAPI", null);
            }
        }

        [WebMethod]
        [XmlInclude(typeof(CMonthlyRecurrence))]
        [XmlInclude(typeof(CWeeklyRecurrence))]
        public void Update(long userId, CDocDataSet data, CRecurrence recurrence)
        {
            // Update mirrors Add, converting the recurrence the same way before calling
            // SchedulerLogic.Update.
            ValidateSession(userId);

            try
            {
                SchedulerLogic.Instance.Update(data, Recurrence.CreateFrom(recurrence));
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "SchedulerAPI", null);
            }
        }

        /// <summary>
        /// Remove, Enable and Disable identify the job by userId and jobName together.
        /// </summary>
        [WebMethod]
        public void Remove(long userId, string jobName)
        {
            ValidateSession(userId);

            try
            {
                SchedulerLogic.Instance.Remove(userId, jobName);
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "SchedulerAPI", null);
            }
        }

        [WebMethod]
        [XmlInclude(typeof(CMonthlyRecurrence))]
        [XmlInclude(typeof(CWeeklyRecurrence))]
        public ScheduledItem[] LoadRecurrentItemJobs(long userId)
        {
            // The validated session is passed on to the scheduler along with userId.
            SessionInfo info = ValidateSession(userId);

            try
            {
                return SchedulerLogic.Instance.LoadRecurrentItemJobs(userId, info).ToArray();
            }
            catch (Exception ex)
            {
                // Null is returned only if HandleAPIException returns without throwing.
                HandleAPIException(ex, "SchedulerAPI", null);
                return null;
            }
        }

        /// <summary>
        /// Removes the recurring item jobs of userId.
        /// </summary>
        [WebMethod]
        public void RemoveRecurrentItemJobs(long userId)
        {
            ValidateSession(userId);

            try
            {
                SchedulerLogic.Instance.RemoveRecurrentItemJobs(userId);
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "SchedulerAPI", null);
            }
        }

        [WebMethod]
        public void Enable(long userId, string jobName)
        {
            ValidateSession(userId);

            try
            {
                SchedulerLogic.Instance.Enable(userId, jobName);
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "SchedulerAPI", null);
            }
        }

        [WebMethod]
        public void Disable(long userId, string jobName)
        {
            ValidateSession(userId);

            try
            {
                SchedulerLogic.Instance.Disable(userId, jobName);
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "SchedulerAPI", null);
            }
        }

        #endregion Web Methods

    }
}
