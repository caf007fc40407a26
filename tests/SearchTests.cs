using System;
using System.Collections.Generic;
using System.Web.Services.Protocols;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.Config;
using SelraNia.Common.DataSets;
using SelraNia.Common.Types;
using SelraNia.Server.WebApp;
using Xunit;

namespace SelraNia.Server.Tests
{
    public class SearchTests : TestServer
    {
        private readonly SearchAPI api = new SearchAPI();
        private readonly DocAPI docs = new DocAPI();
        private readonly long bob;

        public SearchTests()
        {
            bob = AddUser("bob");
        }

        private long Create(string subject)
        {
            CDocDataSet ds = new CDocDataSet();
            ds.Docs.AddDocsRow(-1, 0, subject, null, DateTime.Now, DateTime.Now, 0, 0, null, 0, (int)StatusEnum.New, false, false);
            return docs.CreateDoc(0, ds)[0].PrimaryDoc.DocID;
        }

        /// <summary>
        /// A search of the folder (with its subfolders), its criteria each a (field type, field, operator, value).
        /// </summary>
        private static CSearchDataSet Search(long folderID, bool subFolders, params object[] criteria)
        {
            CSearchCriteriasDataSet criterias = new CSearchCriteriasDataSet();
            CSearchCriteriasDataSet.SearchesRow searches = criterias.Searches.AddSearchesRow(0);
            for (int i = 0; i < criteria.Length; i += 4)
            {
                criterias.Values.AddValuesRow(criterias.Criterias.AddCriteriasRow(searches, "", (string)criteria[i], criteria[i] == null, false, false, false,
                    (long)criteria[i + 1], (string)criteria[i + 2], false), (string)criteria[i + 3], false, "", false);
            }
            CSearchDataSet ds = new CSearchDataSet();
            ds.FolderFilter.AddFolderFilterRow(folderID);
            CSearchDataSet.PrincipalsRow me = ds.Principals.AddPrincipalsRow(0, 0, "", 1, "", "", "");
            ds.Search.AddSearchRow(-1, "Mine", criterias.GetXml(), 1, me, me, DateTime.Now, me, 0, 0, false, subFolders, false);
            return ds;
        }

        private static List<long> IDs(EntityIDDataSet ds)
        {
            return new List<long>(Array.ConvertAll(ds.IDS.Select(), row => (long)row["EntityID"]));
        }

        [Fact]
        public void RunSearchesOverViewableDocuments()
        {
            Request("admin");
            long plan = Create("Plan"), memo = Create("Memo");
            CSearchDataSet root = Search(100, true);
            Assert.Equal(new List<long> { plan, memo }, IDs(api.PerformSearch(0, root)));
            Assert.Equal(2, api.PerformSearch(0, root, out CDocDataSet aggregated).IDS.Count);
            Assert.Equal(2, aggregated.Docs.Count);
            Assert.Equal(2, api.PerformSearchThick(0, root).Docs.Count);
            Assert.Equal("Memo", api.PerformSearchHeavy(0, root)[1].PrimaryDoc.Subject);
            Assert.Equal(2, api.PerformSearchHeavyFast(0, root, out CDocDataSet[] heavy).IDS.Count);
            Assert.Equal(2, heavy.Length);

            EntityIDDataSet items = api.PerformExistingSearch(0, 1);
            Assert.Equal(2, items.IDS.Count);
            Assert.Equal(2, api.PerformExistingSearch(0, 1, out aggregated).IDS.Count);
            Assert.Equal(2, api.PerformExistingSearchThick(0, 1).Docs.Count);
            Assert.Equal(2, api.PerformExistingSearchHeavy(0, 1).Length);
            Assert.Equal(2, api.PerformExistingSearchHeavyFast(0, 1, out heavy).IDS.Count);
            Assert.Equal(2, api.AggregateSearchResults(0, items).Docs.Count);
            Assert.Equal(2, api.SearchResultsToArray(0, 1, items).Length);

            Request("bob");
            Assert.Empty(api.PerformExistingSearch(0, 1).IDS);
            Assert.Empty(api.AggregateSearchResults(0, items).Docs);
        }

        [Fact]
        public void CriteriaSelectByDeletedStateFieldValueAndFolder()
        {
            Request("admin");
            long plan = Create("Plan"), memo = Create("Memo"), note = Create("Note");
            docs.SetDocDeletedState(0, new[] { memo }, true);
            docs.SetCustomFieldValues(0, plan, new[] { new CustomFieldStruct { FieldID = 7, IntValue = 5 } });
            long sub = GlobalSettings.Logic.FolderLogic.CreateFolder(0, 0, 100, "Sub");
            GlobalSettings.Logic.FolderLogic.MoveToFolder(0, new List<long> { note }, sub, 100);

            string deleted = typeof(SearchDeletedDocsStateFieldEnum).ToString();
            Assert.Equal(new List<long> { memo }, IDs(api.PerformSearch(0, Search(100, true, deleted, -1L, "=", "0"))));
            Assert.Equal(new List<long> { plan, note }, IDs(api.PerformSearch(0, Search(100, true, deleted, -1L, "=", "1"))));
            Assert.Equal(new List<long> { plan }, IDs(api.PerformSearch(0, Search(100, true, null, 7L, ">", "3"))));
            Assert.Empty(api.PerformSearch(0, Search(100, true, null, 7L, "<", "3")).IDS);
            Assert.Equal(new List<long> { note }, IDs(api.PerformSearch(0, Search(sub, false))));
            Assert.Equal(new List<long> { plan, memo }, IDs(api.PerformSearch(0, Search(100, false))));
        }

        [Fact]
        public void ManageSavedSearchesAndFavorites()
        {
            Request("admin");
            CSearchDataSet created = api.CreateSearch(0, Search(100, true), true);
            long id = created.Search[0].SearchID;
            Assert.True(created.Search[0].IsFavorite);
            Assert.Equal((int)DocRightsEnum.Administrator, created.Rights[0].Right);
            Assert.Equal("admin", created.Principals[0].PrincipalName);
            Assert.Equal("Mine", api.GetFavoriteSearches(0).List[0].Name);

            created.Search[0].Name = "Ours";
            Assert.Equal(2, api.UpdateSearches(0, new[] { created })[0].Search[0].TStamp);
            CSearchDataSet details = api.SetSearchDetails(0, new SearchDetailsStruct { SearchID = id, Name = "All", IncludeSubFolders = true });
            Assert.Equal("All", details.Search[0].Name);
            Assert.Equal("cols", api.SetUserDirectives(0, id, "cols").Directives[0].UserDirectives);
            api.RemoveFromFavorites(0, new[] { id });
            Assert.Empty(api.GetFavoriteSearches(0).List);
            api.AddToFavorites(0, new[] { id });
            Assert.True(api.GetSearchesByIDs(0, new[] { id })[0].Search[0].IsFavorite);
            EntityIDDataSet ids = new EntityIDDataSet();
            ids.IDS.AddIDSRow(id, 0);
            Assert.Equal("All", api.GetSearchesByDataSet(0, ids)[0].Search[0].Name);
            Assert.Equal(2, api.GetAllAvailableSearches(0).Entities.List.Count);
            api.DeleteSearches(0, new[] { id });
            Assert.Empty(api.GetSearchesByIDs(0, new[] { id }));
            Assert.Empty(api.GetFavoriteSearches(0).List);
        }

        [Fact]
        public void SavedSearchesKeepTheirRightsAndAFailingCallRollsBack()
        {
            Request("admin");
            CSearchDataSet first = api.CreateSearch(0, Search(100, true), false), second = api.CreateSearch(0, Search(100, true), false);
            long id = first.Search[0].SearchID;
            Request("bob");
            Assert.Empty(api.GetSearchesByIDs(0, new[] { id }));
            Assert.Throws<SoapException>(() => api.PerformExistingSearch(0, id));
            Assert.Single(api.GetAllAvailableSearches(0).Entities.List);

            Request("admin");
            api.SetSearchRights(0, id, new[] { bob }, new[] { ADMIN_ID });
            Request("bob");
            Assert.Empty(api.PerformExistingSearch(0, id).IDS);
            Assert.Throws<SoapException>(() => api.UpdateSearches(0, new[] { first }));
            Assert.Throws<SoapException>(() => api.DeleteSearches(0, new[] { id }));

            Request("admin");
            api.SetSearchRights(0, id, null, new[] { ADMIN_ID, bob });
            Request("bob");
            first.Search[0].Name = "Changed";
            Assert.Throws<SoapException>(() => api.UpdateSearches(0, new[] { first, second }));
            Assert.Equal("Mine", api.GetSearchesByIDs(0, new[] { id })[0].Search[0].Name);
            api.UpdateSearches(0, new[] { first });
            Assert.Equal("Changed", api.GetSearchesByIDs(0, new[] { id })[0].Search[0].Name);
        }
    }
}
