/*
 * Checks searching over the documents the acting user may see. It covers ad hoc searches built in
 * memory and saved searches referred to by ID, each in variants that return IDs, one aggregated
 * dataset, or one dataset per document. It also covers managing saved searches: favorites, names,
 * directives, rights and deletion. The constructor creates a second user and leaves the admin
 * acting, so each test starts by creating documents as the admin. Search serializes at most one
 * criterion into the search row's criteria XML, and IDs turns a result back into a list compared
 * in result order.
 */
using System;
using System.Collections.Generic;
using System.Web.Services.Protocols;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.DataSets;
using SelraNia.Common.Types;
using SelraNia.Server.Data;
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
            Request("admin");
        }

        /// <summary>
        /// Builds an unsaved search over one folder. With op null no criterion is written, so the
        /// search matches every viewable document in scope. Otherwise a single criterion is built
        /// from fieldType, fieldID, op and value. The tests pass a null fieldType with a custom
        /// field's ID, and a system field type with field ID -1. The principal row with ID 0 is
        /// used as owner, creator and modifier.
        /// </summary>
        private static CSearchDataSet Search(long folderID, bool subFolders, string fieldType = null, long fieldID = 0, string op = null, string value = null)
        {
            CSearchCriteriasDataSet criterias = new CSearchCriteriasDataSet();
            if (op != null)
            {
                criterias.Values.AddValuesRow(criterias.Criterias.AddCriteriasRow(criterias.Searches.AddSearchesRow(0), "", fieldType, fieldType == null,
                    false, false, false, fieldID, op, false), value, false, "", false);
            }
            CSearchDataSet ds = new CSearchDataSet();
            ds.FolderFilter.AddFolderFilterRow(folderID);
            CSearchDataSet.PrincipalsRow me = ds.Principals.AddPrincipalsRow(0, 0, "", (int)PrincipalTypeEnum.User, "", "", "");
            // subFolders decides whether documents in child folders are included, as the folder
            // test shows.
            ds.Search.AddSearchRow(-1, "Mine", criterias.GetXml(), (int)SearchLogic.ProductTypeEnum.AB, me, me, DateTime.Now, me, 0, 0, false, subFolders, false);
            return ds;
        }

        private static List<long> IDs(EntityIDDataSet ds)
        {
            // Keeps the order of the result rows, so the List equality asserts also check order:
            // documents come back in creation order here.
            return new List<long>(Array.ConvertAll(ds.IDS.Select(), row => (long)row["EntityID"]));
        }

        [Fact]
        public void RunSearchesOverViewableDocuments()
        {
            long plan = CreateDoc("Plan"), memo = CreateDoc("Memo");
            CSearchDataSet root = Search(ServerSetup.ROOT_FOLDER_ID, true);
            // Every variant agrees on the same two documents. The Heavy variants give one full
            // dataset per document, in the same order, so index 1 is the second document created.
            Assert.Equal(new List<long> { plan, memo }, IDs(api.PerformSearch(0, root)));
            api.PerformSearch(0, root, out CDocDataSet aggregated);
            Assert.Equal(2, aggregated.Docs.Count);
            Assert.Equal(2, api.PerformSearchThick(0, root).Docs.Count);
            Assert.Equal("Memo", api.PerformSearchHeavy(0, root)[1].PrimaryDoc.Subject);
            api.PerformSearchHeavyFast(0, root, out CDocDataSet[] heavy);
            Assert.Equal(2, heavy.Length);

            // USER_ITEMS_SEARCH_ID is a built-in saved search. For the admin it returns the two
            // documents just created.
            EntityIDDataSet items = api.PerformExistingSearch(0, SearchLogic.USER_ITEMS_SEARCH_ID);
            Assert.Equal(2, items.IDS.Count);
            api.PerformExistingSearch(0, SearchLogic.USER_ITEMS_SEARCH_ID, out aggregated);
            Assert.Equal(2, aggregated.Docs.Count);
            Assert.Equal(2, api.PerformExistingSearchThick(0, SearchLogic.USER_ITEMS_SEARCH_ID).Docs.Count);
            Assert.Equal(2, api.PerformExistingSearchHeavy(0, SearchLogic.USER_ITEMS_SEARCH_ID).Length);
            api.PerformExistingSearchHeavyFast(0, SearchLogic.USER_ITEMS_SEARCH_ID, out heavy);
            Assert.Equal(2, heavy.Length);
            Assert.Equal(2, api.AggregateSearchResults(0, items).Docs.Count);
            Assert.Equal(2, api.SearchResultsToArray(0, SearchLogic.USER_ITEMS_SEARCH_ID, items).Length);

            Request("bob");
            // bob has no rights on the admin's documents. Both the built-in search and aggregating
            // the admin's own ID list come back empty, so aggregation checks the caller's rights
            // on the IDs it is given.
            Assert.Empty(api.PerformExistingSearch(0, SearchLogic.USER_ITEMS_SEARCH_ID).IDS);
            Assert.Empty(api.AggregateSearchResults(0, items).Docs);
        }

        [Fact]
        public void CriteriaSelectByDeletedStateFieldValueAndFolder()
        {
            long plan = CreateDoc("Plan"), memo = CreateDoc("Memo"), note = CreateDoc("Note");
            // Setup: memo is marked deleted, plan gets custom field 7 set to 5, and note is moved
            // into a new subfolder of the root.
            docs.SetDocDeletedState(0, new[] { memo }, true);
            docs.SetCustomFieldValues(0, plan, new[] { new CustomFieldStruct { FieldID = 7, IntValue = 5 } });
            long sub = new FolderAPI().CreateFolder(0, 0, ServerSetup.ROOT_FOLDER_ID, "Sub");
            new FolderAPI().MoveToFolder(0, new List<long> { note }, sub, ServerSetup.ROOT_FOLDER_ID);

            // The deleted-state criterion is named by the enum's full type name. Value "0" selects
            // only the deleted document and "1" the others.
            string deleted = typeof(SearchDeletedDocsStateFieldEnum).ToString();
            Assert.Equal(new List<long> { memo }, IDs(api.PerformSearch(0, Search(ServerSetup.ROOT_FOLDER_ID, true, deleted, -1, "=", "0"))));
            Assert.Equal(new List<long> { plan, note }, IDs(api.PerformSearch(0, Search(ServerSetup.ROOT_FOLDER_ID, true, deleted, -1, "=", "1"))));
            // plan's field holds 5, so "> 3" matches it and "< 3" matches nothing. Documents with
            // no value for the field match neither.
            Assert.Equal(new List<long> { plan }, IDs(api.PerformSearch(0, Search(ServerSetup.ROOT_FOLDER_ID, true, null, 7, ">", "3"))));
            Assert.Empty(api.PerformSearch(0, Search(ServerSetup.ROOT_FOLDER_ID, true, null, 7, "<", "3")).IDS);
            // A search of the subfolder alone finds only note. A root search without subfolders
            // skips note but still includes the deleted memo.
            Assert.Equal(new List<long> { note }, IDs(api.PerformSearch(0, Search(sub, false))));
            Assert.Equal(new List<long> { plan, memo }, IDs(api.PerformSearch(0, Search(ServerSetup.ROOT_FOLDER_ID, false))));
        }

        [Fact]
        public void UserAndMultiLookupCriteriaMatchAnIDOfTheirList()
        {
            long user = new FieldAPI().CreateField(0, new CreateFieldStruct { Name = "Owner", DataType = FieldDataTypeEnum.User }).ABFields[0].FieldID;
            long multi = new FieldAPI().CreateField(0, new CreateFieldStruct { Name = "Tags", DataType = FieldDataTypeEnum.MultiLookup }).ABFields[0].FieldID;
            long plan = CreateDoc("Plan");
            CreateDoc("Memo");
            // The user field is stored as a string ID and the multi-lookup as a comma-separated
            // list of IDs.
            docs.SetCustomFieldValues(0, plan, new[] { new CustomFieldStruct { FieldID = user, StringValue = "3" }, new CustomFieldStruct { FieldID = multi, StringValue = "17,18" } });
            // A user criterion matches the stored ID exactly; "0" matches neither plan nor memo,
            // which has no value.
            Assert.Equal(new List<long> { plan }, IDs(api.PerformSearch(0, Search(ServerSetup.ROOT_FOLDER_ID, true, null, user, "=", "3"))));
            Assert.Empty(api.PerformSearch(0, Search(ServerSetup.ROOT_FOLDER_ID, true, null, user, "=", "0")).IDS);
            // A multi-lookup "=" matches a single ID from the stored list as well as the whole
            // list.
            Assert.Equal(new List<long> { plan }, IDs(api.PerformSearch(0, Search(ServerSetup.ROOT_FOLDER_ID, true, null, multi, "=", "17"))));
            Assert.Equal(new List<long> { plan }, IDs(api.PerformSearch(0, Search(ServerSetup.ROOT_FOLDER_ID, true, null, multi, "=", "17,18"))));
        }

        [Fact]
        public void ManageSavedSearchesAndFavorites()
        {
            // Passing true also makes the new search a favorite of its creator.
            CSearchDataSet created = api.CreateSearch(0, Search(ServerSetup.ROOT_FOLDER_ID, true), true);
            long id = created.Search[0].SearchID;
            Assert.Equal("Mine", api.GetFavoriteSearches(0).List[0].Name);

            created.Search[0].Name = "Ours";
            // One update of the saved search brings its TStamp to 2.
            Assert.Equal(2, api.UpdateSearches(0, new[] { created })[0].Search[0].TStamp);
            Assert.Equal("All", api.SetSearchDetails(0, new SearchDetailsStruct { SearchID = id, Name = "All" }).Search[0].Name);
            Assert.Equal("cols", api.SetUserDirectives(0, id, "cols").Directives[0].UserDirectives);
            api.RemoveFromFavorites(0, new[] { id });
            Assert.Empty(api.GetFavoriteSearches(0).List);
            api.AddToFavorites(0, new[] { id });
            EntityIDDataSet ids = new EntityIDDataSet();
            ids.IDS.AddIDSRow(id, 0);
            Assert.True(api.GetSearchesByDataSet(0, ids)[0].Search[0].IsFavorite);
            // The count of 2 means the list holds another search besides the one created here.
            Assert.Equal(2, api.GetAllAvailableSearches(0).Entities.List.Count);
            api.DeleteSearches(0, new[] { id });
            // A deleted ID is left out of the result rather than raising an error.
            Assert.Empty(api.GetSearchesByIDs(0, new[] { id }));
        }

        [Fact]
        public void SavedSearchesKeepTheirRightsAndAFailingCallRollsBack()
        {
            // Two saved searches owned by the admin, neither of them a favorite.
            CSearchDataSet first = api.CreateSearch(0, Search(ServerSetup.ROOT_FOLDER_ID, true), false), second = api.CreateSearch(0, Search(ServerSetup.ROOT_FOLDER_ID, true), false);
            long id = first.Search[0].SearchID;
            Request("bob");
            // Without rights, reading the search yields nothing and running it throws a
            // SoapException.
            Assert.Empty(api.GetSearchesByIDs(0, new[] { id }));
            Assert.Throws<SoapException>(() => api.PerformExistingSearch(0, id));

            Request("admin");
            // Judging by what bob may do next, the second argument grants running the search but
            // not deleting it. The third list grants changing it.
            api.SetSearchRights(0, id, new[] { bob }, new[] { ADMIN_ID });
            Request("bob");
            Assert.Empty(api.PerformExistingSearch(0, id).IDS);
            Assert.Throws<SoapException>(() => api.DeleteSearches(0, new[] { id }));

            Request("admin");
            api.SetSearchRights(0, id, null, new[] { ADMIN_ID, bob });
            Request("bob");
            first.Search[0].Name = "Changed";
            // The batch includes second, which bob may not change. The whole call fails and
            // first's rename is not kept, as the next assert shows; first alone then saves.
            Assert.Throws<SoapException>(() => api.UpdateSearches(0, new[] { first, second }));
            Assert.Equal("Mine", api.GetSearchesByIDs(0, new[] { id })[0].Search[0].Name);
            api.UpdateSearches(0, new[] { first });
            Assert.Equal("Changed", api.GetSearchesByIDs(0, new[] { id })[0].Search[0].Name);
        }
    }
}
