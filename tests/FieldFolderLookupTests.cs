/*
 * Checks the field, folder and lookup-value APIs against the test server. Fields are created,
 * renamed and given per-principal access rights, while GetPublicFields shows whether any right is
 * set; folders are made per user, filled by saving a DocDataSet straight to the store, then moved
 * between and deleted. Lookup values are added under a field and parent, searched three ways and
 * enabled or disabled. Column flattens one column of a result table so it can be compared with
 * object arrays.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Types;
using SelraNia.Server.Data;
using SelraNia.Server.WebApp;
using Xunit;

namespace SelraNia.Server.Tests
{
    public class FieldFolderLookupTests : TestServer
    {
        private static EntityIDDataSet IDs(params long[] ids)
        {
            EntityIDDataSet ds = new EntityIDDataSet();
            foreach (long id in ids)
            {
                ds.IDS.AddIDSRow(id, 0);
            }
            return ds;
        }

        private static object[] Column(DataTable table, string column)
        {
            // Values stay boxed, which is why expected arrays are object arrays holding longs or
            // strings.
            return table.Rows.Cast<DataRow>().Select(row => row[column]).ToArray();
        }

        [Fact]
        public void FieldsAndTheirAccessRightsPerPrincipal()
        {
            long userID = AddUser("user");
            Request("admin");
            FieldAPI api = new FieldAPI();
            long fieldID = api.CreateField(0, new CreateFieldStruct { Name = "Colour", DataType = FieldDataTypeEnum.Lookup }).ABFields[0].FieldID;
            // Text details rename the field and switch its data type from Lookup to Text, as the
            // two asserts show.
            api.SetFieldDetails(0, fieldID, new FieldDetails { DataType = FieldType.Text, TextValue = "Shade" });
            Assert.Equal("Shade", api.GetField(0, fieldID).ABFields[0].Name);
            Assert.Equal((int)FieldDataTypeEnum.Text, api.GetFieldsByIDs(0, new[] { fieldID }).ABFields[0].DataType);
            // ID 999 has no field and is dropped.
            Assert.Single(api.GetFields(0, IDs(fieldID, 999)).ABFields);
            // A field with no access rights counts as public; it leaves that list once any right
            // is set and returns when the last one is removed.
            Assert.Single(api.GetPublicFields(0).IDS);

            api.SetAccessRightMulti(0, fieldID, new[] { ADMIN_ID, userID }, new[] { FieldAccessRightsEnum.Edit, FieldAccessRightsEnum.View });
            FieldDataSet ds = api.SetAccessRight(0, fieldID, userID, FieldAccessRightsEnum.Edit);
            Assert.Equal((int)FieldAccessRightsEnum.Edit, ds.ABFieldRights.FindByFieldIDPrincipalID(fieldID, userID).AccessRight);
            Assert.Empty(api.GetPublicFields(0).IDS);

            ds = api.RemoveAccessRight(0, fieldID, ADMIN_ID);
            // Removing the administrator's right leaves only the user's row.
            Assert.Equal(userID, Assert.Single(Column(ds.ABFieldRights, "PrincipalID")));
            api.RemoveAccessRightMulti(0, fieldID, new[] { userID });
            Assert.Single(api.GetPublicFields(0).IDS);
        }

        [Fact]
        public void FoldersOfEachUserAndTheirDocuments()
        {
            long userID = AddUser("user");
            Request("user");
            FolderAPI api = new FolderAPI();
            // Made while user is the caller, so it belongs to that user and not to the
            // administrator.
            long otherID = api.CreateFolder(0, 0, ServerSetup.ROOT_FOLDER_ID, "Not the admin's");
            Request("admin");
            long projectsID = api.CreateFolder(0, ADMIN_ID, ServerSetup.ROOT_FOLDER_ID, "Projects");
            long doneID = api.CreateFolder(0, ADMIN_ID, projectsID, "Done");
            long emptyID = api.CreateFolder(0, ADMIN_ID, ServerSetup.ROOT_FOLDER_ID, "Empty");
            // The root's sub-folders come back ordered by name, and the user's folder is not among
            // them.
            Assert.Equal(new object[] { emptyID, projectsID }, Column(api.GetSubFolders(0, ServerSetup.ROOT_FOLDER_ID).ABFolders, "FolderID"));
            // The administrator cannot delete another user's folder.
            Assert.False(api.DeleteFolder(ADMIN_ID, otherID));

            DocDataSet doc = new DocDataSet();
            DocDataSet.ABDocsRow docRow = doc.ABDocs.NewABDocsRow();
            docRow.DocID = 1;
            doc.ABDocs.AddABDocsRow(docRow);
            // Each principal files the same document in a folder of their own.
            doc.ABDocFolders.AddABDocFoldersRow(docRow, ADMIN_ID, projectsID);
            doc.ABDocFolders.AddABDocFoldersRow(docRow, userID, otherID);
            EntityStore.Save(doc);

            Assert.Equal(5, api.GetUserFolders(ADMIN_ID, false).Count);
            Assert.True(api.MoveToFolder(ADMIN_ID, new List<long> { 1 }, doneID, projectsID));
            // The document has already left projectsID, so moving it from there again fails.
            Assert.False(api.MoveToFolder(ADMIN_ID, new List<long> { 1 }, emptyID, projectsID));
            // With true the tree holds root, Projects and Done, leaving Empty out.
            List<FolderItem> tree = api.GetUserFolders(ADMIN_ID, true);
            Assert.Equal(new[] { ServerSetup.ROOT_FOLDER_ID, projectsID, doneID }, tree.Select(f => f.FolderID).OrderBy(id => id));
            Assert.Equal(1, tree.Single(f => f.FolderID == doneID).ItemCount);

            Assert.True(api.DeleteFolder(ADMIN_ID, projectsID));
            // Deleting Projects, which holds Done, puts the administrator's document back in the
            // root folder, while the user's placement is untouched.
            Assert.Equal(ServerSetup.ROOT_FOLDER_ID, EntityStore.Load<DocDataSet>(1).ABDocFolders.FindByDocIDPrincipalID(1, ADMIN_ID).FolderID);
            Assert.Equal(otherID, EntityStore.Load<DocDataSet>(1).ABDocFolders.FindByDocIDPrincipalID(1, userID).FolderID);
            Assert.Empty(api.GetFolders(0, IDs(projectsID, doneID)).ABFolders);
        }

        [Fact]
        public void LookupValuesSearchedAndDisabled()
        {
            Request("admin");
            LookupValueAPI api = new LookupValueAPI();
            // Field 7 and parent 0; the returned rows keep the order of the given texts.
            LookupValueDataSet added = api.AddLookupValueMulti(0, 7, 0, new[] { "Red", "Green", "Dark red" });
            long redID = added.ABLookupValues[0].LookupID;
            long cherryID = api.AddLookupValue(0, 7, redID, "Cherry").ABLookupValues[0].LookupID;
            // Top-level values come back ordered by text, and Cherry, added under Red, is not
            // among them.
            Assert.Equal(new object[] { "Dark red", "Green", "Red" }, Column(api.GetLookupValuesByParent(0, 7, 0).ABLookupValues, "Value"));
            Assert.Equal("Cherry", Assert.Single(Column(api.GetLookupValuesByParent(0, 7, redID).ABLookupValues, "Value")));

            Assert.Equal(redID, Assert.Single(Column(api.GetLookupValuesByString(0, 7, 0, "RED", LookupValueSearchEnum.Exact).ABLookupValues, "LookupID")));
            Assert.Equal("Green", Assert.Single(Column(api.GetLookupValuesByString(0, 7, 0, "gr", LookupValueSearchEnum.StartsWith).ABLookupValues, "Value")));
            // Contains finds both Red and Dark red.
            Assert.Equal(2, api.GetLookupValuesByString(0, 7, 0, "red", LookupValueSearchEnum.Contains).ABLookupValues.Count);

            api.SetEnabledState(0, redID, false);
            // A disabled value is left out of counts and searches, yet fetching it by ID still
            // returns it.
            Assert.Equal(2, api.CountLookupValues(0, 7, 0));
            Assert.Empty(api.GetLookupValuesByString(0, 7, 0, "Red", LookupValueSearchEnum.Exact).ABLookupValues);
            Assert.False(api.GetLookupValue(0, redID).ABLookupValues[0].Enabled);
            Assert.Equal(2, api.GetLookupValuesByIDs(0, new[] { redID, cherryID }).ABLookupValues.Count);
            api.SetEnabledStateMulti(0, new[] { redID }, true);
            Assert.True(api.GetLookupValues(0, IDs(redID)).ABLookupValues[0].Enabled);
            Assert.Equal(3, api.CountLookupValues(0, 7, 0));
        }
    }
}
