/*
 * Exposes saved and ad hoc searches as ASMX web methods. Each method checks the session with
 * ValidateSession and then delegates to GlobalSettings.Logic.SearchLogic, which, unlike the report
 * calls, usually receives the account ID as well. The search methods come in pairs, one taking a
 * client-built CSearchDataSet and one taking a stored search ID, and they return results ranging
 * from bare entity IDs to arrays of CDocDataSet documents. The create, update, rights, directives,
 * delete and favorite methods run inside a transaction on ConnectionContext.Current that is
 * committed only after the logic returns. The two methods that fetch search definitions pass them
 * through EnsureClientCompatibility, so older clients receive the CrossData column in a boolean
 * form.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using SelraNia.Common;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.Config;
using SelraNia.Common.DataSets;
using SelraNia.Common.Types;
using SelraNia.Server.Data;
using SelraNia.Server.Logic;
using SelraNia.Shared.Resources;
using System.Web.Services;
using System.ComponentModel;

namespace SelraNia.Server.WebApp
{
    /// <summary>
    /// Summary description for SearchAPI
    /// </summary>
    [System.Web.Services.WebService(Namespace = "http://selrania.com/webservices/")]
    [System.ComponentModel.ToolboxItem(false)]
    public class SearchAPI : StandAloneAPI
    {
        #region Search Methods

        /// <summary>
        /// ASMX cannot expose two web methods under the same name, so MessageName gives each
        /// PerformSearch overload its own operation name; the Full form returns only the entity
        /// IDs, while the Fast form also fills docCDS.
        /// </summary>
        [WebMethod(EnableSession = true, MessageName = "PerformSearchFull")]
        public EntityIDDataSet PerformSearch(long accountID, CSearchDataSet searchCDS)
        {
            // Runs before the try, so a failed session check is not routed through
            // HandleAPIException.
            ValidateSession(accountID);

            try
            {
                // Search logic is reached through GlobalSettings.Logic rather than a static class,
                // and accountID is passed on in addition to being checked.
                return GlobalSettings.Logic.SearchLogic.PerformSearch(accountID, searchCDS);
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "SearchAPI.asmx/PerformSearchFull", null);
                // Reached only if HandleAPIException returns; the client then gets null.
                return null;
            }
        }

        [WebMethod(EnableSession = true, MessageName = "PerformSearchFast")]
        public EntityIDDataSet PerformSearch(long accountID, CSearchDataSet searchCDS, out CDocDataSet docCDS)
        {
            // An out parameter must be assigned on every return path, and the catch branch cannot
            // rely on the inner call having assigned it before it threw; setting it first means a
            // failed call returns null for both the result and docCDS.
            docCDS = null;

            ValidateSession(accountID);

            try
            {
                // SearchLogic fills docCDS alongside the returned IDs in a single call.
                return GlobalSettings.Logic.SearchLogic.PerformSearch(accountID, searchCDS, out docCDS);
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "SearchAPI.asmx/PerformSearchFast", null);
                return null;
            }
        }

        /// <summary>
        /// Uses the same Full/Fast pairing as PerformSearch, but the search is loaded from its
        /// stored ID; the long argument selects the matching logic overload.
        /// </summary>
        [WebMethod(EnableSession = true, MessageName = "PerformExistingSearchFull")]
        public EntityIDDataSet PerformExistingSearch(long accountID, long searchID)
        {
            ValidateSession(accountID);

            try
            {
                return GlobalSettings.Logic.SearchLogic.PerformSearch(accountID, searchID);
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "SearchAPI.asmx/PerformExistingSearchFull", null);
                return null;
            }
        }

        [WebMethod(EnableSession = true, MessageName = "PerformExistingSearchFast")]
        public EntityIDDataSet PerformExistingSearch(long accountID, long searchID, out CDocDataSet docCDS)
        {
            docCDS = null;

            ValidateSession(accountID);

            try
            {
                return GlobalSettings.Logic.SearchLogic.PerformSearch(accountID, searchID, out docCDS);
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "SearchAPI.asmx/PerformExistingSearchFast", null);
                return null;
            }
        }

        /// <summary>
        /// The Thick form returns a single CDocDataSet instead of entity IDs, while the Heavy forms
        /// below return an array of them.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public CDocDataSet PerformSearchThick(long accountID, CSearchDataSet searchCDS)
        {
            ValidateSession(accountID);

            try
            {
                return GlobalSettings.Logic.SearchLogic.PerformSearchThick(accountID, searchCDS);
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "SearchAPI.asmx/PerformSearchThick", null);
                return null;
            }
        }

        [WebMethod(EnableSession = true)]
        public CDocDataSet PerformExistingSearchThick(long accountID, long searchID)
        {
            ValidateSession(accountID);

            try
            {
                return GlobalSettings.Logic.SearchLogic.PerformSearchThick(accountID, searchID);
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "SearchAPI.asmx/PerformSearchThick", null);
                return null;
            }
        }

        [WebMethod(EnableSession = true)]
        public CDocDataSet[] PerformSearchHeavy(long accountID, CSearchDataSet cSearchDS)
        {
            ValidateSession(accountID);

            try
            {
                // The Heavy form returns only the document array; PerformSearchHeavyFast returns
                // the IDs and hands the same kind of array back through cDocDS.
                return GlobalSettings.Logic.SearchLogic.PerformSearchHeavy(accountID, cSearchDS);
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "SearchAPI.asmx/PerformHeavySearchFull", null);
                return null;
            }
        }

        [WebMethod(EnableSession = true)]
        public EntityIDDataSet PerformSearchHeavyFast(long accountID, CSearchDataSet cSearchDS, out CDocDataSet[] cDocDS)
        {
            // Assigned before validation for the same definite-assignment reason as in the Fast
            // overload of PerformSearch.
            cDocDS = null;
            ValidateSession(accountID);

            try
            {
                return GlobalSettings.Logic.SearchLogic.PerformSearchHeavyFast(accountID, cSearchDS, out cDocDS);
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "SearchAPI.asmx/PerformHeavySearchFast", null);
                return null;
            }
        }

        [WebMethod(EnableSession = true)]
        public CDocDataSet[] PerformExistingSearchHeavy(long accountID, long searchID)
        {
            ValidateSession(accountID);

            try
            {
                // This is the stored-search counterpart of PerformSearchHeavy, selected by the
                // long searchID.
                return GlobalSettings.Logic.SearchLogic.PerformSearchHeavy(accountID, searchID);
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "SearchAPI.asmx/PerformExistingHeavySearchFull", null);
                return null;
            }
        }

        [WebMethod(EnableSession = true)]
        public EntityIDDataSet PerformExistingSearchHeavyFast(long accountID, long searchID, out CDocDataSet[] cDocDS)
        {
            cDocDS = null;
            ValidateSession(accountID);

            try
            {
                // This is the stored-search counterpart of PerformSearchHeavyFast; cDocDS was
                // already nulled in case this call throws.
                return GlobalSettings.Logic.SearchLogic.PerformSearchHeavyFast(accountID, searchID, out cDocDS);
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "SearchAPI.asmx/PerformHeavySearchFast", null);
                return null;
            }
        }

        #endregion Search Methods

        #region Management Methods

        [WebMethod(EnableSession = true)]
        public CSearchDataSet CreateSearch(long accountID, CSearchDataSet searchCDS, bool addToFavorites)
        {
            ValidateSession(accountID);

            // Stays null unless both the logic call and the commit succeed.
            CSearchDataSet results = null;

            // The context is opened and a transaction is begun before the logic call; Commit runs
            // only if CreateSearch returns, and the finally closes the connection either way.
            using (ConnectionContext conn = ConnectionContext.Current)
            {
                try
                {
                    conn.Open();
                    conn.BeginTransaction();

                    // addToFavorites is forwarded, so the new search and its favorite flag are
                    // saved within the same transaction.
                    results = GlobalSettings.Logic.SearchLogic.CreateSearch(accountID, searchCDS, addToFavorites);

                    conn.Commit();
                }
                catch (Exception ex)
                {
                    // Passing conn lets the handler receive the connection whose transaction was
                    // left uncommitted.
                    HandleAPIException(ex, "SearhcAPI.asmx/CreateSearch", conn);
                }
                finally
                {
                    conn.Close();
                }
            }
            return results;
        }

        [WebMethod(EnableSession = true)]
        public CSearchDataSet[] UpdateSearches(long accountID, CSearchDataSet[] searchDataSets)
        {
            ValidateSession(accountID);

            CSearchDataSet[] results = null;

            using (ConnectionContext conn = ConnectionContext.Current)
            {
                try
                {
                    conn.Open();
                    conn.BeginTransaction();

                    // Every data set in the array is saved under one transaction; an exception for
                    // any of them skips the commit for all.
                    results = GlobalSettings.Logic.SearchLogic.UpdateSearches(accountID, searchDataSets);

                    conn.Commit();
                }
                catch (Exception ex)
                {
                    HandleAPIException(ex, "SearhcAPI.asmx/UpdateSearches", conn);
                }
                finally
                {
                    conn.Close();
                }
            }
            return results;
        }

        [WebMethod(EnableSession = true)]
        public CSearchDataSet SetSearchDetails(long accountID, SearchDetailsStruct search)
        {
            ValidateSession(accountID);

            CSearchDataSet results = null;

            using (ConnectionContext conn = ConnectionContext.Current)
            {
                try
                {
                    conn.Open();
                    conn.BeginTransaction();

                    // Unlike ReportLogic.SetReportDetails, which takes only the struct, this call
                    // also passes the account ID.
                    results = GlobalSettings.Logic.SearchLogic.SetSearchDetails(accountID, search);

                    conn.Commit();
                }
                catch (Exception ex)
                {
                    HandleAPIException(ex, "SearhcAPI.asmx/SetSearchDetails", conn);
                }
                finally
                {
                    conn.Close();
                }
            }
            return results;
        }

        [WebMethod(EnableSession = true)]
        public CSearchDataSet SetSearchRights(long accountID, long searchID, long[] regularUsers, long[] adminUsers)
        {
            ValidateSession(accountID);

            CSearchDataSet results = null;

            using (ConnectionContext conn = ConnectionContext.Current)
            {
                try
                {
                    conn.Open();
                    conn.BeginTransaction();

                    // Both user lists are written in one transaction, so regular and admin rights
                    // are committed together.
                    results = GlobalSettings.Logic.SearchLogic.SetSearchRights(accountID, searchID, regularUsers, adminUsers);

                    conn.Commit();
                }
                catch (Exception ex)
                {
                    HandleAPIException(ex, "SearhcAPI.asmx/SetSearchRights", conn);
                }
                finally
                {
                    conn.Close();
                }
            }
            return results;
        }

        [WebMethod(EnableSession = true)]
        public CSearchDataSet SetUserDirectives(long accountID, long searchID, string userDirectives)
        {
            ValidateSession(accountID);

            CSearchDataSet results = null;

            using (ConnectionContext conn = ConnectionContext.Current)
            {
                try
                {
                    conn.Open();
                    conn.BeginTransaction();

                    // userDirectives is passed through as a plain string, and the updated search
                    // comes back as a data set.
                    results = GlobalSettings.Logic.SearchLogic.SetUserDirectives(accountID, searchID, userDirectives);

                    conn.Commit();
                }
                catch (Exception ex)
                {
                    HandleAPIException(ex, "SearhcAPI.asmx/SetSearchRights", conn);
                }
                finally
                {
                    conn.Close();
                }
            }
            return results;
        }

        [WebMethod(EnableSession = true)]
        public void DeleteSearches(long accountID, long[] searchIDs)
        {
            ValidateSession(accountID);

            using (ConnectionContext conn = ConnectionContext.Current)
            {
                try
                {
                    conn.Open();
                    conn.BeginTransaction();

                    // Every listed search is deleted for this account under a single transaction;
                    // an exception for any ID skips the commit for the whole list.
                    GlobalSettings.Logic.SearchLogic.DeleteSearches(accountID, searchIDs);

                    conn.Commit();
                }
                catch (Exception ex)
                {
                    HandleAPIException(ex, "SearhcAPI.asmx/DeleteSearches", conn);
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
        public void AddToFavorites(long accountID, long[] searchIDs)
        {
            ValidateSession(accountID);

            using (ConnectionContext conn = ConnectionContext.Current)
            {
                try
                {
                    conn.Open();
                    conn.BeginTransaction();

                    // Favorites are changed for the given account inside a transaction, so the
                    // whole ID list is committed as one unit.
                    GlobalSettings.Logic.SearchLogic.AddToFavorites(accountID, searchIDs);

                    conn.Commit();
                }
                catch (Exception ex)
                {
                    HandleAPIException(ex, "SearhcAPI.asmx/AddToFavorites", conn);
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        [WebMethod(EnableSession = true)]
        public void RemoveFromFavorites(long accountID, long[] searchIDs)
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
                    GlobalSettings.Logic.SearchLogic.RemoveFromFavorites(accountID, searchIDs);

                    conn.Commit();
                }
                catch (Exception ex)
                {
                    HandleAPIException(ex, "SearhcAPI.asmx/RemoveFromFavorites", conn);
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        [WebMethod(EnableSession = true)]
        public CSearchDataSet[] GetSearchesByDataSet(long accountID, EntityIDDataSet searches)
        {
            ValidateSession(accountID);

            // Stays null if the logic or the compatibility step throws and HandleAPIException
            // returns.
            CSearchDataSet[] results = null;

            try
            {
                results = GlobalSettings.Logic.SearchLogic.GetSearchesByDataSet(accountID, searches);
                // The client version is read from the session bound to the current thread.
                var clientVersion = CommonSessionInfo.GetThreadSession().ClientVersion;
                // Adjusts the returned data sets in place before they are sent; if results is
                // null, the loop inside throws, and that exception lands in the catch below.
                EnsureClientCompatibility(clientVersion, results);
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "SearhcAPI.asmx/GetFavoriteSearches", null);
            }
            return results;
        }

        [WebMethod(EnableSession = true)]
        public CSearchDataSet[] GetSearchesByIDs(long accountID, long[] searchIDs)
        {
            ValidateSession(accountID);

            CSearchDataSet[] results = null;

            try
            {
                // Applies the same post-processing as GetSearchesByDataSet, so both ways of
                // fetching definitions give older clients the same column shape.
                results = GlobalSettings.Logic.SearchLogic.GetSearchesByIDs(accountID, searchIDs);
                var clientVersion = CommonSessionInfo.GetThreadSession().ClientVersion;
                EnsureClientCompatibility(clientVersion, results);
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "SearhcAPI.asmx/GetFavoriteSearches", null);
            }
            return results;
        }

        [WebMethod(EnableSession = true)]
        public EntityNameDataSet GetFavoriteSearches(long accountID)
        {
            ValidateSession(accountID);

            EntityNameDataSet results = null;

            try
            {
                // This is a read-only lookup, with no ConnectionContext and no transaction.
                results = GlobalSettings.Logic.SearchLogic.GetFavoriteSearches(accountID);
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "SearhcAPI.asmx/GetFavoriteSearches", null);
            }
            return results;
        }

        [WebMethod(EnableSession = true)]
        public CEntityList GetAllAvailableSearches(long accountID)
        {
            ValidateSession(accountID);

            CEntityList results = null;

            try
            {
                // Returns a CEntityList rather than a data set, as the report equivalent does.
                results = GlobalSettings.Logic.SearchLogic.GetAllAvailableSearches(accountID);
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "SearhcAPI.asmx/GetAllAvailableSearches", null);
            }
            return results;
        }

        #endregion Favorites Methods

        #region Aggregation Methods

        /// <summary>
        /// Takes the IDCDS returned for a search and does the aggreation of it
        /// </summary>
        /// <param name="accountID"></param>
        /// <param name="results"></param>
        /// <returns>The aggregated results as a Slave document to be used by the client</returns>
        [WebMethod(EnableSession = true)]
        public CDocDataSet AggregateSearchResults(long accountID, EntityIDDataSet results)
        {
            ValidateSession(accountID);

            try
            {
                // Only the IDs are passed on; accountID serves the session check alone here,
                // unlike most SearchLogic calls in this class.
                return GlobalSettings.Logic.SearchLogic.AggregateSearchResults(results);
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "SearhcAPI.asmx/AggregateEntities", null);
                return null;
            }
        }

        /// <summary>
        /// Convert a IDCDS to an array of CDocs with a specific aggregation definition
        /// </summary>
        /// <param name="accountID"></param>
        /// <param name="results"></param>
        /// <param name="searchID">Note that the search definition has to contain rights for the acting user since the results may not be aggregated</param>
        /// <returns>Array of the CDocDataSets resulting from the given idCDS</returns>
        [WebMethod(EnableSession = true)]
        public CDocDataSet[] SearchResultsToArray(long accountID, long searchID, EntityIDDataSet results)
        {
            ValidateSession(accountID);

            try
            {
                // Here searchID selects the definition applied to the given results.
                return GlobalSettings.Logic.SearchLogic.SearchResultsToArray(accountID, searchID, results);
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "SearhcAPI.asmx/SearchResultsToArray", null);
                return null;
            }
        }

        #endregion
        /// <summary>
        /// DebuggerBrowsable set to Never hides this field from debugger variable windows; the
        /// version is parsed once, when the class is initialized, and marks the first client
        /// version that receives the CrossData column unchanged.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Version versionSupportsHierarchySearch = new Version("6.6.0.0");

        private void EnsureClientCompatibility(Version clientVersion, CSearchDataSet[] dataSets)
        {
            if (clientVersion >= versionSupportsHierarchySearch) return;

            foreach (var dataSet in dataSets)
            {
                // The name is captured before removal so that the re-added column carries the same
                // name.
                var crossDataColName = dataSet.Search.CrossDataColumn.ColumnName;
                // The value must be read before the column is removed, because Remove discards
                // that column's data for every row.
                var isCrossData = dataSet.Search[0].CrossData;
                dataSet.Search.Columns.Remove(crossDataColName);
                dataSet.Search.Columns.Add(crossDataColName, typeof(bool));
                // Only row 0 is refilled; any further rows of the Search table hold DBNull in the
                // new column.
                dataSet.Search[0][crossDataColName] = isCrossData == 1;
            }

        }
    }
}
