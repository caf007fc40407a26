/*
 * Checks text and Excel report output for every custom field type, saved reports with their
 * fields, rights and favorites, and the built-in gauges. Every report runs over the user-items
 * search. Report builds an unsaved report row with temporary ID -1 and columns in the order given.
 * Open decodes a base64 workbook so ClosedXML can read its cells.
 */
using System;
using System.IO;
using System.Linq;
using System.Web.Services.Protocols;
using ClosedXML.Excel;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.DataSets;
using SelraNia.Common.Types;
using SelraNia.Server.Data;
using SelraNia.Server.WebApp;
using Xunit;

namespace SelraNia.Server.Tests
{
    public class ReportTests : TestServer
    {
        private readonly ReportAPI api = new ReportAPI();
        private readonly DocAPI docs = new DocAPI();

        public ReportTests()
        {
            Request("admin");
        }

        private static long Field(string name, FieldDataTypeEnum type)
        {
            return new FieldAPI().CreateField(0, new CreateFieldStruct { Name = name, DataType = type }).ABFields[0].FieldID;
        }

        private static ReportDataSet Report(params long[] fieldIDs)
        {
            ReportDataSet ds = new ReportDataSet();
            ds.Report.AddReportRow(-1, "Mine", SearchLogic.USER_ITEMS_SEARCH_ID, 0, 0, false, false);
            // Report columns follow the argument order.
            Array.ForEach(fieldIDs, id => ds.ReportFields.AddReportFieldsRow(id));
            return ds;
        }

        private static XLWorkbook Open(string base64)
        {
            return new XLWorkbook(new MemoryStream(Convert.FromBase64String(base64)));
        }

        [Fact]
        public void ReportCellsOfEachFieldKindAsTextAndWorkbook()
        {
            // Enum values 1 to 7 give one field per type, named after it, so the header runs Bool
            // to User.
            long[] fields = Enumerable.Range(1, 7).Select(type => Field(((FieldDataTypeEnum)type).ToString(), (FieldDataTypeEnum)type)).ToArray();
            LookupValueAPI lookups = new LookupValueAPI();
            long high = lookups.AddLookupValue(0, fields[4], 0, "High").ABLookupValues[0].LookupID, low = lookups.AddLookupValue(0, fields[5], 0, "Low").ABLookupValues[0].LookupID;
            // Only plan gets values; memo reports as a row of blank cells, six tabs.
            long plan = CreateDoc("Plan"), memo = CreateDoc("Memo");
            DateTime day = new DateTime(2020, 1, 2);
            CustomFieldStruct[] values = { new CustomFieldStruct { IntValue = 1 }, new CustomFieldStruct { DateValue = day }, new CustomFieldStruct { FloatValue = 2.5 },
                new CustomFieldStruct { StringValue = "Budget" }, new CustomFieldStruct { IntValue = high }, new CustomFieldStruct { StringValue = high + "," + low }, new CustomFieldStruct { StringValue = "3" } };
            for (int i = 0; i < 7; i++)
            {
                values[i].FieldID = fields[i];
            }
            docs.SetCustomFieldValues(0, plan, values);
            ReportDataSet report = Report(fields);
            // The int 1 shows as True, the date uses its default string form, lookup IDs become
            // names and the multi-lookup joins them with a comma and a space.
            string text = string.Join(Environment.NewLine, "Bool\tDate\tFloat\tText\tLookup\tMultiLookup\tUser", "True\t" + day + "\t2.5\tBudget\tHigh\tHigh, Low\tadmin", "\t\t\t\t\t\t");
            Assert.Equal(text, api.PerformReport(0, report));
            long id = api.CreateReport(0, report, false).Report[0].ReportID;
            Assert.Equal(text, api.PerformExistingReport(0, id));
            // Entity IDs come in search order, while GetReportData follows the order of the IDs it
            // is given.
            Assert.Equal(new[] { plan, memo }, api.GetEntityIDs(0, id).IDS.Cast<EntityIDDataSet.IDSRow>().Select(row => row.EntityID));
            Assert.Equal(new[] { memo, plan }, api.GetReportData(0, id, new[] { memo, plan }, false).Select(row => row[0].EntityID));

            string old;
            using (XLWorkbook workbook = Open(api.GetExcelReport(0, id, new[] { plan }, null)))
            {
                IXLWorksheet sheet = workbook.Worksheet(1);
                // Row 1 holds the header, so plan starts in row 2, with dates and floats as typed
                // cells.
                Assert.Equal(day, sheet.Cell(2, 2).GetDateTime());
                Assert.Equal(2.5, sheet.Cell(2, 3).GetDouble());
                Assert.Equal("High, Low", sheet.Cell(2, 6).GetString());
                // Adds a sheet and saves back to base64, so the workbook can serve as the previous
                // one next.
                workbook.AddWorksheet("Notes");
                MemoryStream file = new MemoryStream();
                workbook.SaveAs(file);
                old = Convert.ToBase64String(file.ToArray());
            }
            using (XLWorkbook workbook = Open(api.GetExcelReport(0, id, new[] { memo, plan }, old)))
            {
                // New data fills the given workbook's first sheet, memo then plan, so plan's text
                // is in row 3; the added sheet is kept.
                Assert.Equal("Budget", workbook.Worksheet(1).Cell(3, 4).GetString());
                Assert.Equal("Notes", workbook.Worksheet(2).Name);
            }
        }

        [Fact]
        public void ManageSavedReportsTheirRightsAndFavorites()
        {
            long bob = AddUser("bob"), plan = CreateDoc("Plan"), text = Field("Text", FieldDataTypeEnum.Text), number = Field("Number", FieldDataTypeEnum.Float);
            ReportDataSet created = api.CreateReport(0, Report(text, number), true);
            long id = created.Report[0].ReportID;
            Assert.Equal("Mine", api.GetFavoriteReports(0).List[0].Name);
            created.ReportFields.Clear();
            created.ReportFields.AddReportFieldsRow(number);
            created.ReportFields.AddReportFieldsRow(text);
            // Saving field rows in reversed order stores the new order.
            Assert.Equal(new[] { number, text }, api.UpdateReports(0, new[] { created })[0].ReportFields.Cast<ReportDataSet.ReportFieldsRow>().Select(row => row.FieldID));
            // Renames the report and narrows it to the one listed field.
            Assert.Single(api.SetReportDetails(0, new ReportDetailsStruct { ReportID = id, Name = "All", FieldIDs = new[] { text } }).ReportFields);
            api.RemoveFromFavorites(0, new[] { id });
            Assert.Empty(api.GetFavoriteReports(0).List);
            api.AddToFavorites(0, new[] { id });
            EntityIDDataSet ids = new EntityIDDataSet();
            ids.IDS.AddIDSRow(id, 0);
            Assert.True(api.GetReportsByDataSet(0, ids)[0].Report[0].IsFavorite);

            Request("bob");
            Assert.Empty(api.GetAllAvailableReports(0).Entities.List);
            Assert.Throws<SoapException>(() => api.PerformExistingReport(0, id));
            Request("admin");
            // In the first array bob can see and run the report but not delete it; in the second,
            // deletion succeeds.
            api.SetReportRights(0, id, new[] { bob }, new[] { ADMIN_ID });
            Request("bob");
            Assert.Equal("All", api.GetAllAvailableReports(0).Entities.List[0].Name);
            Assert.Single(api.GetReportData(0, id, new[] { plan }, true));
            Assert.Throws<SoapException>(() => api.DeleteReports(0, new[] { id }));
            Request("admin");
            api.SetReportRights(0, id, null, new[] { ADMIN_ID, bob });
            Request("bob");
            api.DeleteReports(0, new[] { id });
            Request("admin");
            Assert.Empty(api.GetReportsByIDs(0, new[] { id }));
        }

        [Fact]
        public void GaugeFiguresFromTheUsersItems()
        {
            GaugeAPI gauges = new GaugeAPI();
            Assert.Equal(new[] { "Open items", "Overdue items", "Completed items" }, gauges.GetAvailableGauges(0).Select(gauge => gauge.Name));
            CreateDoc("Late", StatusEnum.New, -1);
            CreateDoc("Soon", StatusEnum.InProgress);
            CreateDoc("Done", StatusEnum.Completed, -1);
            // Gauges 1 to 3 count open, overdue and completed items: 2, 1 and 1; Total counts all
            // three, and an unknown gauge faults.
            Assert.Equal(new[] { 2, 1, 1 }, new[] { 1, 2, 3 }.Select(gauge => gauges.GetGaugeData(gauge, 0).Value));
            Assert.Equal(3, gauges.GetGaugeData(1, 0).Total);
            Assert.Throws<SoapException>(() => gauges.GetGaugeData(4, 0));
            Assert.True(gauges.IsLicensed(0, 1));
        }
    }
}
