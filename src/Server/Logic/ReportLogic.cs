using System;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.Config;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Logging;
using SelraNia.Common.ReportService;
using SelraNia.Common.Types;
using SelraNia.Server.Data;
using SelraNia.Server.Data.Dashboard;
using SelraNia.Shared.Web.Common.Entities.Enums;

namespace SelraNia.Server.Logic
{
    /// <summary>
    /// Runs reports and manages the saved ones.
    /// </summary>
    /// <remarks>
    /// A report is a list of fields run over the documents that its saved search finds, a row a
    /// document. A saved report has its rights and favourites as a saved search has.
    /// </remarks>
    public static class ReportLogic
    {
        private static readonly SavedEntities<SavedReportDataSet> Saved = new SavedEntities<SavedReportDataSet>("Report", "ABReportRights", "ABReportFavorites");

        /// <summary>
        /// The report run over the documents its search finds, as text.
        /// </summary>
        /// <remarks>A line a row, the header first, the cells apart by tabs.</remarks>
        public static string ExecuteReport(ReportDataSet reportCDS)
        {
            EntityIDDataSet ids = GlobalSettings.Logic.SearchLogic.PerformSearch(0, reportCDS.Report[0].SearchID);
            ReportCell[][] cells = Generate(0, reportCDS, GlobalSettings.Logic.DocLogic.GetDocs(ids).ToArray(), true);
            return string.Join(Environment.NewLine, cells.Select(row => string.Join("\t", row.Select(cell => cell.Text))));
        }

        public static string ExecuteReport(long reportID)
        {
            return ExecuteReport(ToClient(Saved.Load(reportID, false), 0));
        }

        /// <summary>
        /// The IDs that the report's search finds.
        /// </summary>
        public static EntityIDDataSet GetEntityIDs(long accountID, long reportID)
        {
            return GlobalSettings.Logic.SearchLogic.PerformSearch(accountID, Saved.Load(reportID, false).ABReports[0].SearchID);
        }

        /// <summary>
        /// The report's cells for the documents of the IDs that the user may view, in their order.
        /// </summary>
        public static ReportCell[][] GetReportData(long accountID, long reportID, long[] entityIDs, bool includeHeaderCells)
        {
            return Generate(accountID, ToClient(Saved.Load(reportID, false), accountID), DocCache.GetDocs(entityIDs).FindAll(doc => doc.CanViewDoc).ToArray(), includeHeaderCells);
        }

        /// <summary>
        /// The report as a workbook (base64), optionally on the old file given.
        /// </summary>
        /// <remarks>The cells, the header first, fill the first worksheet, whose old values go.</remarks>
        public static string GetExcelReport(long accountID, long reportID, long[] entityIDs, string oldFileBase64, ExportFormat format)
        {
            ReportCell[][] cells = GetReportData(accountID, reportID, entityIDs, true);
            using (XLWorkbook workbook = string.IsNullOrEmpty(oldFileBase64) ? new XLWorkbook() : new XLWorkbook(new MemoryStream(Convert.FromBase64String(oldFileBase64))))
            using (MemoryStream file = new MemoryStream())
            {
                IXLWorksheet sheet = workbook.Worksheets.Count == 0 ? workbook.AddWorksheet("Report") : workbook.Worksheet(1);
                sheet.Clear(XLClearOptions.Contents);
                for (int row = 0; row < cells.Length; row++)
                {
                    for (int column = 0; column < cells[row].Length; column++)
                    {
                        sheet.Cell(row + 1, column + 1).Value = cells[row][column].Value ?? string.Empty;
                    }
                }
                workbook.SaveAs(file);
                return Convert.ToBase64String(file.ToArray());
            }
        }

        public static ReportDataSet CreateReport(ReportDataSet reportCDS, bool addToFavorites)
        {
            long account = Doc.Account(0);
            SavedReportDataSet data = Saved.New();
            Apply(reportCDS, data);
            Saved.Own(data, reportCDS.Rights, account, addToFavorites);
            return Save(data, account);
        }

        /// <remarks>The report row and fields of each data set replace the stored ones; SetReportRights changes the rights.</remarks>
        public static ReportDataSet[] UpdateReports(long accountID, ReportDataSet[] reportDataSets)
        {
            return Array.ConvertAll(reportDataSets, reportCDS =>
            {
                SavedReportDataSet data = Saved.Load(reportCDS.Report[0].ReportID, true);
                Apply(reportCDS, data);
                return Save(data, Doc.Account(accountID));
            });
        }

        public static ReportDataSet SetReportDetails(ReportDetailsStruct report)
        {
            SavedReportDataSet data = Saved.Load(report.ReportID, true);
            SavedReportDataSet.ABReportsRow row = data.ABReports[0];
            row.Name = report.Name ?? row.Name;
            row.SearchID = report.SearchID == 0 ? row.SearchID : report.SearchID;
            row.IsPublic = report.IsPublic;
            if (report.FieldIDs != null)
            {
                SetFields(data, report.FieldIDs);
            }
            return Save(data, Doc.Account(0));
        }

        /// <summary>
        /// The regular users may run the report, the administrators change it too; they replace its users.
        /// </summary>
        public static ReportDataSet SetReportRights(long accountID, long reportID, long[] regularUsers, long[] adminUsers)
        {
            SavedReportDataSet data = Saved.Load(reportID, true);
            Saved.SetRights(data, regularUsers, adminUsers);
            return Save(data, Doc.Account(accountID));
        }

        public static void DeleteReports(long[] reportIDs)
        {
            Saved.Delete(reportIDs);
        }

        public static void AddToFavorites(long[] reportIDs)
        {
            Saved.SetFavorites(0, reportIDs, true);
        }

        public static void RemoveFromFavorites(long[] reportIDs)
        {
            Saved.SetFavorites(0, reportIDs, false);
        }

        public static ReportDataSet[] GetReportsByDataSet(EntityIDDataSet reports)
        {
            return GetReportsByIDs(reports.IDS.Cast<EntityIDDataSet.IDSRow>().Select(row => row.EntityID).ToArray());
        }

        /// <summary>
        /// The reports of the IDs that the user may run.
        /// </summary>
        public static ReportDataSet[] GetReportsByIDs(long[] reportIDs)
        {
            long account = Doc.Account(0);
            return Saved.Usable(account, reportIDs).Select(data => ToClient(data, account)).ToArray();
        }

        public static EntityNameDataSet GetFavoriteReports()
        {
            return Saved.Names(0, true);
        }

        public static CEntityList GetAllAvailableReports()
        {
            return new CEntityList { Entities = Saved.Names(0, false) };
        }

        private static ReportCell[][] Generate(long accountID, ReportDataSet report, Doc[] docs, bool includeHeaderCells)
        {
            ReportService.ReportBuilder builder = ReportService.ReportBuilder.GetInstance(LayoutType.GridView, accountID, PrincipalCache.GetPrincipal(Doc.Account(accountID)).PrincipalName, ReportOptions.GenerateHeader);
            builder.IncludeHeaderCells = includeHeaderCells;
            if (!builder.Generate(report, docs))
            {
                throw new LogicException("Failed to create cells.", ServerErrorCodes.None);
            }
            return builder.Cells;
        }

        /// <summary>
        /// The client's report row (but its ID and timestamp) and fields into the stored report.
        /// </summary>
        private static void Apply(ReportDataSet client, SavedReportDataSet data)
        {
            TemplateModal.CopyRow(client.Report[0], data.ABReports[0]);
            SetFields(data, client.ReportFields.Cast<ReportDataSet.ReportFieldsRow>().Select(row => row.FieldID).ToArray());
        }

        private static void SetFields(SavedReportDataSet data, long[] fieldIDs)
        {
            Array.ForEach(data.ABReportFields.Select(), field => field.Delete());
            for (int i = 0; i < fieldIDs.Length; i++)
            {
                data.ABReportFields.AddABReportFieldsRow(data.ABReports[0], fieldIDs[i], i);
            }
        }

        private static ReportDataSet Save(SavedReportDataSet data, long account)
        {
            EntityStore.Save(data);
            return ToClient(data, account);
        }

        /// <summary>
        /// The report as the account's client holds it, with whether it is one of the account's favourites.
        /// </summary>
        private static ReportDataSet ToClient(SavedReportDataSet data, long accountID)
        {
            ReportDataSet ds = new ReportDataSet();
            DataUtil.CopyRows(data.ABReports, ds.Report);
            DataUtil.CopyRows(data.ABReportRights, ds.Rights);
            foreach (SavedReportDataSet.ABReportFieldsRow field in data.ABReportFields.Select("", "SortIndex"))
            {
                ds.ReportFields.AddReportFieldsRow(field.FieldID);
            }
            ds.Report[0].IsFavorite = Saved.IsFavorite(data, Doc.Account(accountID));
            return ds;
        }
    }
}
