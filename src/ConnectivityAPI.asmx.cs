/*
 * Exposes a SOAP web service whose methods each forward the caller's account ID and arguments to
 * one of several per-area API objects, covering users, documents, tasks, decisions, templates,
 * searches and reports. Lookups for a single item wrap the ID in a one-element array, or call a
 * method that returns an array, and hand back the first element or null. Action methods turn the
 * returned document data set into a bool through IsNullOrEmpty, where true means at least one
 * document row came back. Every method enables session state.
 */
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.DataSets;
using SelraNia.Common.Types;
using System.Web.Services;
using SelraNia.Server.AdminConsole.AdminModal;

namespace SelraNia.Server.WebApp
{
    /// <summary>
    /// Summary description for ConnectivityAPI
    /// </summary>
    [WebService(Namespace = "http://services.example/webservices/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class ConnectivityAPI : System.Web.Services.WebService
    {
        /// <summary>
        /// Each service instance builds its own set of API objects, and the web methods share them.
        /// </summary>
        private UserAPI userAPI = new UserAPI();
        private DocAPI docAPI = new DocAPI();
        private TaskAPI taskAPI = new TaskAPI();
        private DecisionAPI decisionAPI = new DecisionAPI();
        private TemplateAPI templateAPI = new TemplateAPI();
        private SearchAPI searchAPI = new SearchAPI();
        private ReportAPI reportAPI = new ReportAPI();

        #region Account related methods

        [WebMethod(EnableSession = true)]
        public PrincipalDataSet GetUser(long accountID, long userID)
        {
            return userAPI.GetUser(accountID, userID);
        }

        #endregion Account related methods

        #region Document related methods

        [WebMethod(EnableSession = true)]
        public CDocDataSet GetDoc(long accountID, long docID)
        {
            // Only the first element is returned. An empty array gives the client null.
            CDocDataSet[] docs = docAPI.GetClientDoc(accountID, docID);

            return (docs.Length > 0) ? docs[0] : null;
        }

        [WebMethod(EnableSession = true)]
        public bool MoveToRecycle(long accountID, long[] docIDs)
        {
            // The method returns true whenever the call returns; a failure reaches the client only
            // as an exception, which becomes a SOAP fault.
            docAPI.MoveToRecycle(accountID, docIDs);

            return true;
        }

        [WebMethod(EnableSession = true)]
        public bool RestoreFromRecycle(long accountID, long[] docIDs)
        {
            docAPI.RestoreFromRecycle(accountID, docIDs);

            return true;
        }

        #endregion Document related methods

        #region Task related methods

        [WebMethod(EnableSession = true)]
        public bool CreateTask(long accountID, TaskDetails details)
        {
            // The result is true only when the returned data set holds at least one ABDocs row.
            DocDataSet doc = taskAPI.CreateTask(accountID, details);

            return !IsNullOrEmpty(doc);
        }

        [WebMethod(EnableSession = true)]
        public bool RejectTask(long accountID, long taskID, string comment, string richComment)
        {
            // Mail is always suppressed for calls through this service.
            DocDataSet doc = taskAPI.RejectTask(accountID, taskID, comment, richComment, SendMailEnum.DoNotSendMail);

            return !IsNullOrEmpty(doc);
        }

        [WebMethod(EnableSession = true)]
        public bool ForwardTask(long accountID, long taskID, string comment, string richComment, long[] recipients, bool addOwnerToCC)
        {
            // Recipients and the CC flag are passed through unchanged, and mail is again
            // suppressed.
            DocDataSet doc = taskAPI.ForwardTask(accountID, taskID, comment, richComment, recipients, SendMailEnum.DoNotSendMail, addOwnerToCC);

            return !IsNullOrEmpty(doc);
        }

        [WebMethod(EnableSession = true)]
        public bool CompleteTask(long accountID, long[] taskIDs, TaskComplete[] details)
        {
            // The task IDs and completion details are forwarded exactly as received.
            DocDataSet doc = taskAPI.CompleteTask(accountID, taskIDs, details);

            return !IsNullOrEmpty(doc);
        }

        [WebMethod(EnableSession = true)]
        public bool ReopenTask(long accountID, long taskID, string comment, string richComment, long[] userIDs)
        {
            // The user IDs go straight to ReopenTask, with mail suppressed.
            DocDataSet doc = taskAPI.ReopenTask(accountID, taskID, comment, richComment, SendMailEnum.DoNotSendMail, userIDs);

            return !IsNullOrEmpty(doc);
        }

        #endregion Task related methods

        #region Decision related methods

        [WebMethod(EnableSession = true)]
        public bool CreateDecision(long accountID, DecisionDetails details)
        {
            DocDataSet doc = decisionAPI.CreateDecision(accountID, details);

            return !IsNullOrEmpty(doc);
        }

        [WebMethod(EnableSession = true)]
        public bool FreezeDecision(long accountID, long decisionID, DecisionFreeze details)
        {
            // The single decision and its details are each wrapped in a one-element array, so the
            // details at index 0 pair with the decision at index 0.
            DocDataSet doc = decisionAPI.FreezeDecisions(accountID, new long[] { decisionID }, new DecisionFreeze[] { details });

            return !IsNullOrEmpty(doc);
        }

        [WebMethod(EnableSession = true)]
        public bool UnfreezeDecision(long accountID, long decisionID, DecisionReopen details)
        {
            // The same one-element wrapping is used for unfreezing.
            DocDataSet doc = decisionAPI.UnfreezeDecisions(accountID, new long[] { decisionID }, new DecisionReopen[] { details });

            return !IsNullOrEmpty(doc);
        }

        [WebMethod(EnableSession = true)]
        public bool DeleteDecision(long accountID, long decisionID, DecisionDelete details)
        {
            // The same one-element wrapping is used for deletion.
            DocDataSet doc = decisionAPI.DeleteDecision(accountID, new long[] { decisionID }, new DecisionDelete[] { details });

            return !IsNullOrEmpty(doc);
        }

        #endregion Decision related methods

        #region Template related methods

        [WebMethod(EnableSession = true)]
        public CTemplateDataset GetTemplate(long accountID, long templateID)
        {
            CTemplateDataset[] templates = templateAPI.GetClientTemplate(accountID, templateID);

            // Both a null result and an empty result become null, and otherwise only the first
            // template is returned.
            return (templates == null || templates.Length == 0) ? null : templates[0];
        }

        [WebMethod(EnableSession = true)]
        public EntityNameDataSet GetFavoriteTemplates(long accountID)
        {
            return templateAPI.GetFavoriteTemplates(accountID);
        }

        [WebMethod(EnableSession = true)]
        public CEntityList GetAllAvailableTemplates(long accountID, TemplateAccessRightsEnum[] rights)
        {
            // Only templates in the Active state are requested, filtered by the rights the caller
            // supplies.
            return templateAPI.GetAllAvailableTemplates(accountID, rights, TemplateState.Active);
        }
        #endregion Template related methods

        #region Search related methods
        [WebMethod(EnableSession = true)]
        public CEntityList GetAllAvailableSearches(long accountID)
        {
            // This is a direct pass-through, and the result goes back unchanged.
            return searchAPI.GetAllAvailableSearches(accountID);
        }

        [WebMethod(EnableSession = true)]
        public EntityNameDataSet GetFavoriteSearches(long accountID)
        {
            return searchAPI.GetFavoriteSearches(accountID);
        }

        [WebMethod(EnableSession = true)]
        public CSearchDataSet GetSearch(long accountID, long searchID)
        {
            // The single search ID is wrapped in an array, and a null or empty result becomes
            // null.
            var searches = searchAPI.GetSearchesByIDs(accountID, new long[] { searchID });
            return (searches == null || searches.Length == 0) ? null : searches[0];
        }

        [WebMethod(EnableSession = true)]
        public EntityIDDataSet PerformExistingSearch(long accountID, long searchID, out CDocDataSet results)
        {
            // The out parameter is serialized into the SOAP response alongside the returned ID
            // data set.
            return searchAPI.PerformExistingSearch(accountID, searchID, out results);
        }
        #endregion Search related methods

        #region Report related methods
        [WebMethod(EnableSession = true)]
        public CEntityList GetAllAvailableReports(long accountID)
        {
            return reportAPI.GetAllAvailableReports(accountID);
        }

        [WebMethod(EnableSession = true)]
        public EntityNameDataSet GetFavoriteReports(long accountID)
        {
            return reportAPI.GetFavoriteReports(accountID);
        }

        [WebMethod(EnableSession = true)]
        public ReportDataSet GetReport(long accountID, long reportID)
        {
            // The single report ID is wrapped in an array, and a null or empty result becomes
            // null.
            var reports = reportAPI.GetReportsByIDs(accountID, new long[] { reportID });
            return (reports == null || reports.Length == 0) ? null : reports[0];
        }

        [WebMethod(EnableSession = true)]
        public string PerformExistingReport(long accountID, long reportID)
        {
            // Whatever string the report call produces is returned as-is.
            return reportAPI.PerformExistingReport(accountID, reportID);
        }

        #endregion Report related methods

        /// <summary>
        /// A data set counts as empty when it is null or its ABDocs table has no rows. A set with
        /// one row gives false here, so the calling action method reports true.
        /// </summary>
        private bool IsNullOrEmpty(DocDataSet doc)
        {
            return (doc == null || doc.ABDocs.Count == 0);
        }
    }
}
