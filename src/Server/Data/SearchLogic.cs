using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.Config;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Logging;
using SelraNia.Common.Search;
using SelraNia.Common.Types;
using SelraNia.Server.Data.Dashboard;

namespace SelraNia.Server.Data
{
    /// <summary>
    /// Runs searches and manages the saved ones (GlobalSettings.Logic.SearchLogic).
    /// </summary>
    /// <remarks>
    /// A search finds the documents that the account may view, in the folders of its folder filter
    /// (for the account), that its criteria select. A saved search may be run by its users (a right
    /// on it, or every user when it is public) and changed by its administrators.
    /// </remarks>
    public class SearchLogic
    {
        /// <summary>
        /// The product a search belongs to.
        /// </summary>
        public enum ProductTypeEnum
        {
            AB = 1
        }

        /// <summary>
        /// The public search that gives each user's items: those in the user's folders under the root.
        /// </summary>
        public const long USER_ITEMS_SEARCH_ID = 1;

        private static readonly SavedEntities<SearchDataSet> Saved = new SavedEntities<SearchDataSet>("Search", "ABSearchRights", "ABSearchFavorites");

        public EntityIDDataSet PerformSearch(long accountID, CSearchDataSet searchCDS)
        {
            return ToIDs(Find(accountID, searchCDS));
        }

        public EntityIDDataSet PerformSearch(long accountID, CSearchDataSet searchCDS, out CDocDataSet docCDS)
        {
            List<Doc> docs = Find(accountID, searchCDS);
            docCDS = Aggregate(docs);
            return ToIDs(docs);
        }

        public EntityIDDataSet PerformSearch(long accountID, long searchID)
        {
            return PerformSearch(accountID, GetSearch(accountID, searchID));
        }

        public EntityIDDataSet PerformSearch(long accountID, long searchID, out CDocDataSet docCDS)
        {
            return PerformSearch(accountID, GetSearch(accountID, searchID), out docCDS);
        }

        public CDocDataSet PerformSearchThick(long accountID, CSearchDataSet searchCDS)
        {
            return Aggregate(Find(accountID, searchCDS));
        }

        public CDocDataSet PerformSearchThick(long accountID, long searchID)
        {
            return PerformSearchThick(accountID, GetSearch(accountID, searchID));
        }

        public CDocDataSet[] PerformSearchHeavy(long accountID, CSearchDataSet searchCDS)
        {
            return DataUtil.ConvertToClientDocDataSet(Find(accountID, searchCDS));
        }

        public CDocDataSet[] PerformSearchHeavy(long accountID, long searchID)
        {
            return PerformSearchHeavy(accountID, GetSearch(accountID, searchID));
        }

        public EntityIDDataSet PerformSearchHeavyFast(long accountID, CSearchDataSet searchCDS, out CDocDataSet[] docCDS)
        {
            List<Doc> docs = Find(accountID, searchCDS);
            docCDS = DataUtil.ConvertToClientDocDataSet(docs);
            return ToIDs(docs);
        }

        public EntityIDDataSet PerformSearchHeavyFast(long accountID, long searchID, out CDocDataSet[] docCDS)
        {
            return PerformSearchHeavyFast(accountID, GetSearch(accountID, searchID), out docCDS);
        }

        public CSearchDataSet CreateSearch(long accountID, CSearchDataSet searchCDS, bool addToFavorites)
        {
            long account = Doc.Account(accountID);
            SearchDataSet data = Saved.New();
            Apply(searchCDS, data, account);
            data.ABSearches[0].CreatedBy = account;
            data.ABSearches[0].CreatedOn = DateTime.Now;
            Saved.Own(data, searchCDS.Rights, account, addToFavorites);
            return Save(data, account);
        }

        /// <remarks>The search row and folder filter of each data set replace the stored ones; SetSearchRights changes the rights.</remarks>
        public CSearchDataSet[] UpdateSearches(long accountID, CSearchDataSet[] searchDataSets)
        {
            long account = Doc.Account(accountID);
            return Array.ConvertAll(searchDataSets, searchCDS =>
            {
                SearchDataSet data = Load(searchCDS.Search[0].SearchID, true);
                Apply(searchCDS, data, account);
                return Save(data, account);
            });
        }

        public CSearchDataSet SetSearchDetails(long accountID, SearchDetailsStruct search)
        {
            SearchDataSet data = Load(search.SearchID, true);
            SearchDataSet.ABSearchesRow row = data.ABSearches[0];
            row.Name = search.Name ?? row.Name;
            row.Criterias = search.Criterias ?? row.Criterias;
            row.IsPublic = search.IsPublic;
            row.IncludeSubFolders = search.IncludeSubFolders;
            row.ModifiedBy = Doc.Account(accountID);
            return Save(data, row.ModifiedBy);
        }

        /// <summary>
        /// The regular users may run the search, the administrators change it too; they replace its users.
        /// </summary>
        public CSearchDataSet SetSearchRights(long accountID, long searchID, long[] regularUsers, long[] adminUsers)
        {
            SearchDataSet data = Load(searchID, true);
            Saved.SetRights(data, regularUsers, adminUsers);
            return Save(data, Doc.Account(accountID));
        }

        public CSearchDataSet SetUserDirectives(long accountID, long searchID, string userDirectives)
        {
            SearchDataSet data = Load(searchID, true);
            data.ABSearches[0].UserDirectives = userDirectives;
            return Save(data, Doc.Account(accountID));
        }

        public void DeleteSearches(long accountID, long[] searchIDs)
        {
            Saved.Delete(searchIDs);
        }

        public void AddToFavorites(long accountID, long[] searchIDs)
        {
            Saved.SetFavorites(accountID, searchIDs, true);
        }

        public void RemoveFromFavorites(long accountID, long[] searchIDs)
        {
            Saved.SetFavorites(accountID, searchIDs, false);
        }

        public CSearchDataSet[] GetSearchesByDataSet(long accountID, EntityIDDataSet searches)
        {
            return GetSearchesByIDs(accountID, Array.ConvertAll(searches.IDS.Select(), row => (long)row["EntityID"]));
        }

        /// <summary>
        /// The searches of the IDs that the account may run.
        /// </summary>
        public CSearchDataSet[] GetSearchesByIDs(long accountID, long[] searchIDs)
        {
            long account = Doc.Account(accountID);
            return Saved.Usable(account, searchIDs).Select(data => ToClient(data, account)).ToArray();
        }

        public EntityNameDataSet GetFavoriteSearches(long accountID)
        {
            return Saved.Names(accountID, true);
        }

        public CEntityList GetAllAvailableSearches(long accountID)
        {
            return new CEntityList { Entities = Saved.Names(accountID, false) };
        }

        /// <summary>
        /// The found documents aggregated into one (slave) document for the client.
        /// </summary>
        public CDocDataSet AggregateSearchResults(EntityIDDataSet results)
        {
            return Aggregate(GlobalSettings.Logic.DocLogic.GetDocs(results));
        }

        /// <summary>
        /// The found documents as client data sets, by the aggregation of the search given.
        /// </summary>
        /// <remarks>The account must be a user of the search.</remarks>
        public CDocDataSet[] SearchResultsToArray(long accountID, long searchID, EntityIDDataSet results)
        {
            Load(searchID, false);
            return DataUtil.ConvertToClientDocDataSet(GlobalSettings.Logic.DocLogic.GetDocs(results));
        }

        /// <summary>
        /// Seeds the search of the users' items when the database lacks it.
        /// </summary>
        internal static void AddUserItemsSearch()
        {
            if (EntityStore.Load<SearchDataSet>(USER_ITEMS_SEARCH_ID) == null)
            {
                SearchDataSet data = new SearchDataSet();
                long system = ServerSetup.SYSTEM_PRINCIPAL_ID;
                data.ABSearchFolders.AddABSearchFoldersRow(data.ABSearches.AddABSearchesRow(USER_ITEMS_SEARCH_ID, 0, "User items", new CSearchCriteriasDataSet().GetXml(),
                    (int)ProductTypeEnum.AB, system, system, DateTime.Now, system, 0, true, true, null), ServerSetup.ROOT_FOLDER_ID);
                EntityStore.Save(data);
            }
        }

        #region Running

        /// <summary>
        /// The documents that the account may view and the search selects.
        /// </summary>
        private static List<Doc> Find(long accountID, CSearchDataSet search)
        {
            long account = Doc.Account(accountID);
            CSearchDataSet.SearchRow row = search.Search[0];
            HashSet<long> folders = new HashSet<long>();
            foreach (CSearchDataSet.FolderFilterRow folder in search.FolderFilter)
            {
                AddFolder(folders, folder.FolderID, !row.IsIncludeSubFoldersNull() && row.IncludeSubFolders);
            }
            CSearchCriteriasDataSet criterias = row.IsCriteriasNull() || row.Criterias.Length == 0 ? new CSearchCriteriasDataSet() : new SearchInformation(search).AdvancedSearchInfo.DataSource;
            return GlobalSettings.Logic.DocLogic.GetDocs(EntityReader.GetIDs(new DocDataSet().ABDocs, "DocID IN (SELECT DocID FROM ABRights WHERE PrincipalID = @p0)", account))
                .FindAll(doc => (folders.Count == 0 || folders.Contains(FolderOf(doc, account))) && Matches(doc, criterias, account));
        }

        private static void AddFolder(HashSet<long> folders, long folderID, bool subFolders)
        {
            if (folders.Add(folderID) && subFolders)
            {
                GlobalSettings.Logic.FolderLogic.GetSubFolders(folderID).ForEach(folder => AddFolder(folders, folder.EntityID, true));
            }
        }

        private static long FolderOf(Doc doc, long account)
        {
            DocDataSet.ABDocFoldersRow folder = doc.Data.ABDocFolders.FindByDocIDPrincipalID(doc.EntityID, account);
            return folder == null ? 0 : folder.FolderID;
        }

        /// <summary>
        /// Whether the criteria select the document: each, negated by IsNot, joined to those before it
        /// by and (or, with IsOr).
        /// </summary>
        private static bool Matches(Doc doc, CSearchCriteriasDataSet criterias, long account)
        {
            bool? result = null;
            foreach (CSearchCriteriasDataSet.CriteriasRow criteria in criterias.Criterias.Select("", "CriteriaID"))
            {
                bool matches = Matches(doc, criteria, account) != Flag(criteria, "IsNot");
                result = result == null ? matches : Flag(criteria, "IsOr") ? result.Value || matches : result.Value && matches;
            }
            return result != false;
        }

        private static bool Flag(DataRow row, string column)
        {
            return row[column] as bool? == true;
        }

        /// <summary>
        /// Whether the criterion's value (the document's deleted state for the account, or the value
        /// of its custom field) stands to one of the criterion's values as its operator says.
        /// </summary>
        private static bool Matches(Doc doc, CSearchCriteriasDataSet.CriteriasRow criteria, long account)
        {
            object value = DBNull.Value;
            string op = criteria.IsOperatorNull() ? "=" : criteria.Operator;
            if (!criteria.IsFieldTypeNull() && criteria.FieldType == typeof(SearchDeletedDocsStateFieldEnum).ToString())
            {
                DocDataSet.ABDocUsersRow user = doc.GetUserRow(account, false);
                value = (int)(user != null && Flag(user, "Deleted") ? SearchDeletedDocsStateFieldEnum.Hidden : SearchDeletedDocsStateFieldEnum.Visible);
            }
            else if (!criteria.IsFieldIDNull())
            {
                DocDataSet.ABCustomFieldsRow field = doc.Data.ABCustomFields.FindByDocIDFieldIDPrincipalID(doc.EntityID, criteria.FieldID, 0);
                FieldDataTypeEnum type = field == null || field.IsFieldDataTypeNull() ? 0 : (FieldDataTypeEnum)field.FieldDataType;
                bool list = type == FieldDataTypeEnum.User || type == FieldDataTypeEnum.MultiLookup;
                value = field == null ? DBNull.Value : field[type == FieldDataTypeEnum.Date ? "DateValue" : type == FieldDataTypeEnum.Float ? "FloatValue" : type == FieldDataTypeEnum.Text || list ? "StringValue" : "IntValue"];
                if (list && value != DBNull.Value)
                {
                    // User and MultiLookup values are comma lists of IDs: one of them stands to one of the wanted IDs as the operator says.
                    long[] own = Array.ConvertAll(IDs((string)value), long.Parse);
                    return criteria.GetValuesRows().Any(wanted => IDs(wanted.IsValueNull() ? string.Empty : wanted.Value).Any(id => own.Any(ownID => Compare(ownID, id, op))));
                }
            }
            return value != DBNull.Value && criteria.GetValuesRows().Any(wanted => Compare(value, wanted.IsValueNull() ? string.Empty : wanted.Value, op));
        }

        private static string[] IDs(string list)
        {
            return list.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static bool Compare(object value, string wanted, string op)
        {
            int order = value is string ? StringComparer.CurrentCultureIgnoreCase.Compare(value, wanted)
                : ((IComparable)value).CompareTo(Convert.ChangeType(wanted, value.GetType(), CultureInfo.InvariantCulture));
            switch (op)
            {
                case "<>":
                    return order != 0;
                case "<":
                    return order < 0;
                case "<=":
                    return order <= 0;
                case ">":
                    return order > 0;
                case ">=":
                    return order >= 0;
                default:
                    return order == 0;
            }
        }

        private static EntityIDDataSet ToIDs(List<Doc> docs)
        {
            EntityIDDataSet ids = new EntityIDDataSet();
            docs.ForEach(doc => ids.IDS.AddIDSRow(doc.EntityID, doc.Timestamp));
            return ids;
        }

        /// <summary>
        /// The documents' rows in one client data set.
        /// </summary>
        private static CDocDataSet Aggregate(List<Doc> docs)
        {
            CDocDataSet ds = new CDocDataSet();
            docs.ForEach(doc => ds.Merge(DataUtil.ConvertToClientDocDataSet(doc)));
            return ds;
        }

        #endregion

        #region Saved searches

        /// <summary>
        /// The saved search, for the account to run.
        /// </summary>
        private static CSearchDataSet GetSearch(long accountID, long searchID)
        {
            return ToClient(Load(searchID, false), Doc.Account(accountID));
        }

        /// <summary>
        /// The stored search, when the session's account may run it (change it, with change).
        /// </summary>
        private static SearchDataSet Load(long searchID, bool change)
        {
            return Saved.Load(searchID, change);
        }

        /// <summary>
        /// The client's search row (but its ID and timestamp) and folder filter into the stored search.
        /// </summary>
        private static void Apply(CSearchDataSet client, SearchDataSet data, long account)
        {
            SearchDataSet.ABSearchesRow row = data.ABSearches[0];
            TemplateModal.CopyRow(client.Search[0], row);
            row.ModifiedBy = account;
            Array.ForEach(data.ABSearchFolders.Select(), folder => folder.Delete());
            foreach (CSearchDataSet.FolderFilterRow folder in client.FolderFilter)
            {
                data.ABSearchFolders.AddABSearchFoldersRow(row, folder.FolderID);
            }
        }

        private static CSearchDataSet Save(SearchDataSet data, long account)
        {
            EntityStore.Save(data);
            return ToClient(data, account);
        }

        /// <summary>
        /// The search as the account's client holds it: with its principals, and whether it is one of the account's favourites.
        /// </summary>
        private static CSearchDataSet ToClient(SearchDataSet data, long account)
        {
            CSearchDataSet ds = new CSearchDataSet { EnforceConstraints = false };
            SearchDataSet.ABSearchesRow row = data.ABSearches[0];
            DataUtil.CopyRows(data.ABSearches, ds.Search);
            DataUtil.CopyRows(data.ABSearchRights, ds.Rights);
            DataUtil.CopyRows(data.ABSearchFolders, ds.FolderFilter);
            DataUtil.CopyRows(data.ABSearches, ds.Directives);
            ds.Search[0].IsFavorite = data.ABSearchFavorites.FindByPrincipalIDSearchID(account, row.SearchID) != null;
            foreach (long principalID in ds.Rights.Cast<CSearchDataSet.RightsRow>().Select(right => right.PrincipalID).Concat(new[] { row.OwnerID, row.CreatedBy, row.ModifiedBy }))
            {
                Principal principal = PrincipalCache.GetPrincipal(principalID);
                if (principal != null && ds.Principals.FindByPrincipalID(principalID) == null)
                {
                    DataUtil.CopyRows(principal.Data.Tables[0], ds.Principals);
                }
            }
            return ds;
        }

        #endregion
    }
}
