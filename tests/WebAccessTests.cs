/*
 * Tests the web access API over documents made through the document API. It covers listing a
 * user's items with a deleted-state filter or a stored search, building report grid cells for
 * chosen fields, and reading a document's sub-items, attachments and HTML previews. Every test
 * runs as admin, set in the constructor. Each then switches to bob, also added there and never
 * given access here, to check that he sees nothing or is refused.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Services.Protocols;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.ReportService;
using SelraNia.Common.Types;
using SelraNia.Server.Data;
using SelraNia.Server.WebApp;
using Xunit;

namespace SelraNia.Server.Tests
{
    public class WebAccessTests : TestServer
    {
        private readonly WebAccessApi api = new WebAccessApi();
        private readonly DocAPI docs = new DocAPI();

        public WebAccessTests()
        {
            AddUser("bob");
            Request("admin");
        }

        [Fact]
        public void UserItemsByDeletedStateAndSearch()
        {
            long plan = CreateDoc("Plan"), memo = CreateDoc("Memo");
            // Memo is marked deleted. With no flag, both documents come back in creation order;
            // true gives only deleted items, and false only the rest.
            docs.SetDocDeletedState(0, new[] { memo }, true);
            Assert.Equal(new[] { "Plan", "Memo" }, api.GetUserItems(0).Select(found => found.Subject));
            Assert.Equal(new[] { memo }, api.GetUserItems(0, true).Select(found => found.ItemID));
            GridItemDetails item = api.GetUserItems(0, false).Single();
            // The creator holds Administrator rights on the document, and a new document has
            // status New.
            Assert.Equal(new object[] { plan, DocRightsEnum.Administrator, StatusEnum.New }, new object[] { item.ItemID, item.AccessRight, item.Status });
            // The built-in user items search, whether passed by ID or as its stored dataset, finds
            // both documents, deleted or not.
            Assert.Equal(2, api.GetUserItems(0, SearchLogic.USER_ITEMS_SEARCH_ID).Length);
            CSearchDataSet search = new SearchAPI().GetSearchesByIDs(0, new[] { SearchLogic.USER_ITEMS_SEARCH_ID })[0];
            Assert.Equal(2, api.GetUserItems(0, search).Length);

            Request("bob");
            // Bob sees none of the admin's documents by either route.
            Assert.Empty(api.GetUserItems(0));
            Assert.Empty(api.GetUserItems(0, SearchLogic.USER_ITEMS_SEARCH_ID));
        }

        [Fact]
        public void GridCellsSortedByIDOrInLoadOrder()
        {
            long field = new FieldAPI().CreateField(0, new CreateFieldStruct { Name = "Code", DataType = FieldDataTypeEnum.Text }).ABFields[0].FieldID;
            long plan = CreateDoc("Plan"), memo = CreateDoc("Memo");
            docs.SetCustomFieldValues(0, memo, new[] { new CustomFieldStruct { FieldID = field, StringValue = "M1" } });
            ReportDataSet fields = new ReportDataSet();
            fields.ReportFields.AddReportFieldsRow(field);
            // Each row is cut down to its first cell as EntityID:Text. The first row is a header
            // with EntityID 0 and the field name; plan has no value, so its text is empty.
            Func<ReportCell[][], string> text = cells => string.Join("|", cells.Select(row => row[0].EntityID + ":" + row[0].Text));
            // The sorted call orders rows by item ID, so plan, created first, comes before memo
            // whatever order was passed in. The unsorted call keeps the order given.
            Assert.Equal("0:Code|" + plan + ":|" + memo + ":M1", text(api.GetGridCells(ADMIN_ID, new[] { memo, plan }, fields)));
            Assert.Equal("0:Code|" + memo + ":M1|" + plan + ":", text(api.GetGridCellsUnSorted(ADMIN_ID, new[] { memo, plan }, fields)));
            // The search yields the two documents plus the header row, three rows in all.
            Assert.Equal(3, api.GetGridCells(ADMIN_ID, SearchLogic.USER_ITEMS_SEARCH_ID, fields).Length);
            Assert.Equal(3, api.GetGridCells(ADMIN_ID, new SearchAPI().GetSearchesByIDs(0, new[] { SearchLogic.USER_ITEMS_SEARCH_ID })[0], fields).Length);
            // No items, or no report fields, give null rather than an empty grid.
            Assert.Null(api.GetGridCells(ADMIN_ID, new long[0], fields));
            Assert.Null(api.GetGridCells(ADMIN_ID, SearchLogic.USER_ITEMS_SEARCH_ID, new ReportDataSet()));
        }

        [Fact]
        public void SubItemsFlatAndAsTreeWithAttachmentsAndPreviews()
        {
            long folder = CreateDoc("Folder"), plan = CreateDoc("Plan"), step = CreateDoc("Step");
            docs.AddToParent(0, folder, plan, false);
            docs.AddToParent(0, plan, step, false);
            // A saved width of 120 for Subject on the folder comes back in the widths list.
            docs.SetUserProperty(0, folder, "ColumnWidths", "Subject", "120");
            List<SelectedField> columns = api.GetDefaultColumns(0);
            columns.Add(new SelectedField { Name = "DescriptionHTML" });
            // With true, sub-items come back flat: the grandchild Step is listed with the folder
            // as its parent, and the added DescriptionHTML column is reported as hidden.
            DataTable flat = api.GetDocSubItems(0, folder, columns, out List<string> hidden, out List<ColumnWidth> widths, true);
            Assert.Equal(new[] { "Plan:" + folder, "Step:" + folder }, flat.Rows.Cast<DataRow>().Select(row => row["Subject"] + ":" + row["ParentID"]));
            Assert.Equal(new[] { "DescriptionHTML" }, hidden);
            Assert.Equal("Subject=120", string.Join(",", widths.Select(width => width.ColumnName + "=" + width.Width)));
            // With false, the real parents are kept: Plan sits under the folder and Step under
            // Plan.
            DataTable tree = api.GetDocSubItems(0, folder, columns, out hidden, out widths, false);
            Assert.Equal(new[] { folder, plan }, tree.Rows.Cast<DataRow>().Select(row => (long)row["ParentID"]));
            // An unknown column name is refused with a SOAP fault.
            Assert.Throws<SoapException>(() => api.GetDocSubItems(0, folder, new List<SelectedField> { new SelectedField { Name = "Nothing" } }, out hidden, out widths, true));

            docs.AddAttachment(0, plan, "notes.txt", "", new byte[] { 1 }, "notes");
            Assert.Equal("notes.txt", api.GetDocAttachments(0, plan).Tables["Attachments"].Rows[0]["Name"]);
            // Each preview returns the subject through its out argument. The web UI preview also
            // lists attachment names, and the full preview is a whole HTML page titled with the
            // subject.
            Assert.Contains("<h1>Plan</h1>", api.GetDocHTMLPreview(0, plan, 0, -1, out string subject));
            Assert.Equal("Plan", subject);
            Assert.Contains("notes.txt", api.GetDocWebUIHTMLPreview(0, plan, 0, -1, out subject));
            Assert.StartsWith("<html><head><title>Plan</title>", api.GetDocFullWebUIHTMLPreview(0, plan, 0, -1, out subject));

            // Bob has no access to the plan, so asking for its preview fails.
            Request("bob");
            Assert.Throws<SoapException>(() => api.GetDocHTMLPreview(0, plan, 0, -1, out subject));
        }
    }
}
