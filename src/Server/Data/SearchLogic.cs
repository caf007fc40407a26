using System;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.DataSets;
using SelraNia.Common.Types;

namespace SelraNia.Server.Data
{
    /// <summary>
    /// Runs searches and manages the saved ones (GlobalSettings.Logic.SearchLogic).
    /// </summary>
    public class SearchLogic
    {
        /// <summary>
        /// The product a search belongs to.
        /// </summary>
        public enum ProductTypeEnum
        {
            AB = 1
        }

        public EntityIDDataSet PerformSearch(long accountID, CSearchDataSet searchCDS) => throw new NotImplementedException();

        public EntityIDDataSet PerformSearch(long accountID, CSearchDataSet searchCDS, out CDocDataSet docCDS) => throw new NotImplementedException();

        public EntityIDDataSet PerformSearch(long accountID, long searchID) => throw new NotImplementedException();

        public EntityIDDataSet PerformSearch(long accountID, long searchID, out CDocDataSet docCDS) => throw new NotImplementedException();

        public CDocDataSet PerformSearchThick(long accountID, CSearchDataSet searchCDS) => throw new NotImplementedException();

        public CDocDataSet PerformSearchThick(long accountID, long searchID) => throw new NotImplementedException();

        public CDocDataSet[] PerformSearchHeavy(long accountID, CSearchDataSet searchCDS) => throw new NotImplementedException();

        public CDocDataSet[] PerformSearchHeavy(long accountID, long searchID) => throw new NotImplementedException();

        public EntityIDDataSet PerformSearchHeavyFast(long accountID, CSearchDataSet searchCDS, out CDocDataSet[] docCDS) => throw new NotImplementedException();

        public EntityIDDataSet PerformSearchHeavyFast(long accountID, long searchID, out CDocDataSet[] docCDS) => throw new NotImplementedException();

        public CSearchDataSet CreateSearch(long accountID, CSearchDataSet searchCDS, bool addToFavorites) => throw new NotImplementedException();

        public CSearchDataSet[] UpdateSearches(long accountID, CSearchDataSet[] searchDataSets) => throw new NotImplementedException();

        public CSearchDataSet SetSearchDetails(long accountID, SearchDetailsStruct search) => throw new NotImplementedException();

        public CSearchDataSet SetSearchRights(long accountID, long searchID, long[] regularUsers, long[] adminUsers) => throw new NotImplementedException();

        public CSearchDataSet SetUserDirectives(long accountID, long searchID, string userDirectives) => throw new NotImplementedException();

        public void DeleteSearches(long accountID, long[] searchIDs) => throw new NotImplementedException();

        public void AddToFavorites(long accountID, long[] searchIDs) => throw new NotImplementedException();

        public void RemoveFromFavorites(long accountID, long[] searchIDs) => throw new NotImplementedException();

        public CSearchDataSet[] GetSearchesByDataSet(long accountID, EntityIDDataSet searches) => throw new NotImplementedException();

        public CSearchDataSet[] GetSearchesByIDs(long accountID, long[] searchIDs) => throw new NotImplementedException();

        public EntityNameDataSet GetFavoriteSearches(long accountID) => throw new NotImplementedException();

        public CEntityList GetAllAvailableSearches(long accountID) => throw new NotImplementedException();

        /// <summary>
        /// The found documents aggregated into one (slave) document for the client.
        /// </summary>
        public CDocDataSet AggregateSearchResults(EntityIDDataSet results) => throw new NotImplementedException();

        /// <summary>
        /// The found documents as client data sets, by the aggregation of the search given.
        /// </summary>
        public CDocDataSet[] SearchResultsToArray(long accountID, long searchID, EntityIDDataSet results) => throw new NotImplementedException();
    }
}
