/*
 * Exposes report operations as ASMX web methods on top of the session handling inherited through
 * StandAloneAPI. Every method first calls ValidateSession with the caller's account ID, then
 * forwards to the static ReportLogic class, and hands any exception to HandleAPIException along
 * with a label for the operation. Computation and read methods call the logic directly. The
 * create, update, rights, delete and favorite methods wrap the call in a transaction on
 * ConnectionContext.Current that is committed only after the logic returns. When
 * HandleAPIException returns instead of throwing, each value-returning method gives the client
 * null.
 */
using System;
using System.Web.Services;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.DataSets;
using SelraNia.Server.Logic;
using SelraNia.Common.Types;
using SelraNia.Server.Data;
using SelraNia.Common.ReportService;
using SelraNia.Shared.Web.Common.Entities.Enums;

namespace SelraNia.Server.WebApp
{
    /// <summary>
    /// Summary description for ReportAPI
    /// </summary>
    [WebService(Namespace = "http://selrania.com/webservices/")]
    [System.ComponentModel.ToolboxItem(false)]
    public class ReportAPI : StandAloneAPI
    {
        #region Computation Methods

        /// <summary>
        /// EnableSession makes the ASP.NET session state available during the call; every web
        /// method in this file sets it.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string PerformReport(long accountID, ReportDataSet reportCDS)
        {
            // Runs outside the try, so a failed session check reaches the caller directly instead
            // of going through HandleAPIException.
            ValidateSession(accountID);

            try
            {
                // Runs the report described by the client-supplied data set rather than a stored
                // one; PerformExistingReport is the variant that takes a saved report ID.
                return ReportLogic.ExecuteReport(reportCDS);
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "ReportAPI.asmx/PerformReport", null);
                // Reached only if HandleAPIException returns, in which case the client receives
                // null rather than a report string.
                return null;
            }
        }

        [WebMethod(EnableSession = true)]
        public string PerformExistingReport(long accountID, long reportID)
        {
            ValidateSession(accountID);

            try
            {
                // Uses the same ExecuteReport name as PerformReport, but the long argument selects
                // the overload for a stored report; the account ID is used only for the session
                // check here.
                return ReportLogic.ExecuteReport(reportID);
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "ReportAPI.asmx/PerformReport", null);
                return null;
            }
        }

        [WebMethod(EnableSession = true, Description = "Returns entity IDs by performing a search accoring to the report's search criteria.")]
        public EntityIDDataSet GetEntityIDs(long accountID, long reportID)
        {
            ValidateSession(accountID);

            try
            {
                // Unlike ExecuteReport, this logic call also receives the account ID, not just the
                // report ID.
                return ReportLogic.GetEntityIDs(accountID, reportID);
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "SearchAPI.asmx/PerformSearchFull", null);
                return null;
            }
        }

        [WebMethod(EnableSession = true, Description = "Returns a matrix of report cells for the specified report and list of entity IDs")]
        public ReportCell[][] GetReportData(long accountID, long reportID, long[] entityIDs, bool includeHeaderCells)
        {
            ValidateSession(accountID);

            try
            {
                // The result is a jagged array, so its rows are separate arrays that need not
                // share a length; includeHeaderCells is forwarded unchanged to ReportLogic.
                return ReportLogic.GetReportData(accountID, reportID, entityIDs, includeHeaderCells);
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "ReportAPI.asmx/GetReportData", null);
                return null;
            }
        }

        [WebMethod(EnableSession = true, Description = "Returns a matrix of report cells for the specified report and list of entity IDs")]
        public string GetExcelReport(long accountID, long reportID, long[] entityIDs, string oldFileBase64)
        {
            ValidateSession(accountID);

            try
            {
                // The export format is fixed to ExportFormat.Excel here; oldFileBase64 is
                // forwarded as a Base64 string, and the logic's result is returned as a string as
                // well.
                return ReportLogic.GetExcelReport(accountID, reportID, entityIDs, oldFileBase64, ExportFormat.Excel);
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "ReportAPI.asmx/GetExcelReport", null);
                return null;
            }
        }
        #endregion

        #region Management Methods

        [WebMethod(EnableSession = true)]
        public ReportDataSet CreateReport(long accountID, ReportDataSet reportCDS, bool addToFavorites)
        {
            ValidateSession(accountID);

            // Stays null unless both the logic call and the commit succeed.
            ReportDataSet results = null;

            // The using block disposes the context when the method leaves, after the finally below
            // has already closed it.
            using (ConnectionContext conn = ConnectionContext.Current)
            {
                try
                {
                    conn.Open();
                    // The transaction begins only after Open succeeds, and the ReportLogic call
                    // runs inside it; if the logic throws, Commit is skipped and control goes to
                    // the catch.
                    conn.BeginTransaction();

                    results = ReportLogic.CreateReport(reportCDS, addToFavorites);

                    conn.Commit();
                }
                catch (Exception ex)
                {
                    // Unlike the read-only methods, which pass null, this passes the open
                    // connection so the handler receives the context whose transaction was left
                    // uncommitted.
                    HandleAPIException(ex, "ReportAPI.asmx/CreateReport", conn);
                }
                finally
                {
                    // Runs on success and on failure alike, so the connection is closed even when
                    // Commit was never reached.
                    conn.Close();
                }
            }
            return results;
        }

        [WebMethod(EnableSession = true)]
        public ReportDataSet[] UpdateReports(long accountID, ReportDataSet[] reportDataSets)
        {
            ValidateSession(accountID);

            ReportDataSet[] results = null;

            using (ConnectionContext conn = ConnectionContext.Current)
            {
                try
                {
                    conn.Open();
                    conn.BeginTransaction();

                    // All data sets are updated inside one transaction, so an exception for any of
                    // them skips the commit for the whole batch.
                    results = ReportLogic.UpdateReports(accountID, reportDataSets);

                    conn.Commit();
                }
                catch (Exception ex)
                {
                    HandleAPIException(ex, "ReportAPI.asmx/UpdateReports", conn);
                }
                finally
                {
                    conn.Close();
                }
            }
            return results;
        }

        [WebMethod(EnableSession = true)]
        public ReportDataSet SetReportDetails(long accountID, ReportDetailsStruct report)
        {
            ValidateSession(accountID);

            ReportDataSet results = null;

            using (ConnectionContext conn = ConnectionContext.Current)
            {
                try
                {
                    conn.Open();
                    conn.BeginTransaction();

                    // Only the struct is passed on, so the account ID here serves the session
                    // check alone.
                    results = ReportLogic.SetReportDetails(report);

                    conn.Commit();
                }
                catch (Exception ex)
                {
                    HandleAPIException(ex, "ReportAPI.asmx/SetReportDetails", conn);
                }
                finally
                {
                    conn.Close();
                }
            }
            return results;
        }

        [WebMethod(EnableSession = true)]
        public ReportDataSet SetReportRights(long accountID, long reportID, long[] regularUsers, long[] adminUsers)
        {
            ValidateSession(accountID);

            ReportDataSet results = null;

            using (ConnectionContext conn = ConnectionContext.Current)
            {
                try
                {
                    conn.Open();
                    conn.BeginTransaction();

                    // Both user lists are forwarded together inside one transaction, so regular
                    // and admin rights are committed together or not at all.
                    results = ReportLogic.SetReportRights(accountID, reportID, regularUsers, adminUsers);

                    conn.Commit();
                }
                catch (Exception ex)
                {
                    HandleAPIException(ex, "ReportAPI.asmx/SetReportRights", conn);
                }
                finally
                {
                    conn.Close();
                }
            }
            return results;
        }

        [WebMethod(EnableSession = true)]
        public void DeleteReports(long accountID, long[] reportIDs)
        {
            ValidateSession(accountID);

            using (ConnectionContext conn = ConnectionContext.Current)
            {
                try
                {
                    conn.Open();
                    conn.BeginTransaction();

                    // Every listed report is deleted under a single transaction; an exception for
                    // any ID skips the commit for the whole list.
                    ReportLogic.DeleteReports(reportIDs);

                    conn.Commit();
                }
                catch (Exception ex)
                {
                    HandleAPIException(ex, "ReportAPI.asmx/DeleteReports", conn);
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        #endregion Management Methods

        #region Favorites Methods

        [WebMethod(EnableSession = true)]
        public void AddToFavorites(long accountID, long[] reportIDs)
        {
            ValidateSession(accountID);

            using (ConnectionContext conn = ConnectionContext.Current)
            {
                try
                {
                    conn.Open();
                    conn.BeginTransaction();

                    // Favorite changes use a transaction like the management methods do, so the
                    // whole ID list is committed as one unit.
                    ReportLogic.AddToFavorites(reportIDs);

                    conn.Commit();
                }
                catch (Exception ex)
                {
                    HandleAPIException(ex, "ReportAPI.asmx/AddToFavorites", conn);
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        [WebMethod(EnableSession = true)]
        public void RemoveFromFavorites(long accountID, long[] reportIDs)
        {
            ValidateSession(accountID);

            using (ConnectionContext conn = ConnectionContext.Current)
            {
                try
                {
                    conn.Open();
                    conn.BeginTransaction();

                    // Mirrors AddToFavorites: an exception for any ID skips the commit for all of
                    // them.
                    ReportLogic.RemoveFromFavorites(reportIDs);

                    conn.Commit();
                }
                catch (Exception ex)
                {
                    HandleAPIException(ex, "ReportAPI.asmx/RemoveFromFavorites", conn);
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        [WebMethod(EnableSession = true)]
        public ReportDataSet[] GetReportsByDataSet(long accountID, EntityIDDataSet reports)
        {
            ValidateSession(accountID);

            ReportDataSet[] results = null;

            // Read-only lookups open no ConnectionContext and no transaction; the logic call runs
            // directly.
            try
            {
                results = ReportLogic.GetReportsByDataSet(reports);
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "ReportAPI.asmx/GetFavoriteReports", null);
            }
            return results;
        }

        [WebMethod(EnableSession = true)]
        public ReportDataSet[] GetReportsByIDs(long accountID, long[] reportIDs)
        {
            ValidateSession(accountID);

            ReportDataSet[] results = null;

            try
            {
                // Unlike GetReportsByDataSet, this takes the IDs as a plain long array.
                results = ReportLogic.GetReportsByIDs(reportIDs);
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "ReportAPI.asmx/GetFavoriteReports", null);
            }
            return results;
        }

        [WebMethod(EnableSession = true)]
        public EntityNameDataSet GetFavoriteReports(long accountID)
        {
            ValidateSession(accountID);

            EntityNameDataSet results = null;

            try
            {
                // No account or user argument is passed, so which favorites come back is decided
                // inside ReportLogic.
                results = ReportLogic.GetFavoriteReports();
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "ReportAPI.asmx/GetFavoriteReports", null);
            }
            return results;
        }

        [WebMethod(EnableSession = true)]
        public CEntityList GetAllAvailableReports(long accountID)
        {
            ValidateSession(accountID);

            CEntityList results = null;

            try
            {
                // Returns a CEntityList rather than a data set, unlike the other lookups in this
                // class.
                results = ReportLogic.GetAllAvailableReports();
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "ReportAPI.asmx/GetAllAvailableReports", null);
            }
            return results;
        }

        #endregion Favorites Methods

    }
}
