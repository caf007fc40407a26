using System;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.DataSets;
using SelraNia.Common.ReportService;
using SelraNia.Common.Types;
using SelraNia.Shared.Web.Common.Entities.Enums;

namespace SelraNia.Server.Logic
{
    /// <summary>
    /// Runs reports and manages the saved ones.
    /// </summary>
    public static class ReportLogic
    {
        /// <summary>
        /// The report run over the documents its search finds, as text.
        /// </summary>
        public static string ExecuteReport(ReportDataSet reportCDS) => throw new NotImplementedException();

        public static string ExecuteReport(long reportID) => throw new NotImplementedException();

        /// <summary>
        /// The IDs that the report's search finds.
        /// </summary>
        public static EntityIDDataSet GetEntityIDs(long accountID, long reportID) => throw new NotImplementedException();

        public static ReportCell[][] GetReportData(long accountID, long reportID, long[] entityIDs, bool includeHeaderCells) => throw new NotImplementedException();

        /// <summary>
        /// The report as a workbook (base64), optionally on the old file given.
        /// </summary>
        public static string GetExcelReport(long accountID, long reportID, long[] entityIDs, string oldFileBase64, ExportFormat format) => throw new NotImplementedException();

        public static ReportDataSet CreateReport(ReportDataSet reportCDS, bool addToFavorites) => throw new NotImplementedException();

        public static ReportDataSet[] UpdateReports(long accountID, ReportDataSet[] reportDataSets) => throw new NotImplementedException();

        public static ReportDataSet SetReportDetails(ReportDetailsStruct report) => throw new NotImplementedException();

        public static ReportDataSet SetReportRights(long accountID, long reportID, long[] regularUsers, long[] adminUsers) => throw new NotImplementedException();

        public static void DeleteReports(long[] reportIDs) => throw new NotImplementedException();

        public static void AddToFavorites(long[] reportIDs) => throw new NotImplementedException();

        public static void RemoveFromFavorites(long[] reportIDs) => throw new NotImplementedException();

        public static ReportDataSet[] GetReportsByDataSet(EntityIDDataSet reports) => throw new NotImplementedException();

        public static ReportDataSet[] GetReportsByIDs(long[] reportIDs) => throw new NotImplementedException();

        public static EntityNameDataSet GetFavoriteReports() => throw new NotImplementedException();

        public static CEntityList GetAllAvailableReports() => throw new NotImplementedException();
    }
}
