using System;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.Entities;

namespace SelraNia.Common.ReportService
{
    public enum LayoutType
    {
        GridView = 1
    }

    public enum ReportOptions
    {
        GenerateHeader = 1
    }

    /// <summary>
    /// One cell of a report matrix.
    /// </summary>
    public class ReportCell
    {
    }

    public static class ReportService
    {
        /// <summary>
        /// Builds the cells of a report over documents.
        /// </summary>
        public class ReportBuilder
        {
            public static ReportBuilder GetInstance(LayoutType layout, long accountID, string userName, ReportOptions options) => throw new NotImplementedException();

            public bool IncludeHeaderCells { get; set; }

            /// <summary>
            /// The cells that Generate built, a row a document (after the header row when asked).
            /// </summary>
            public ReportCell[][] Cells { get; private set; }

            /// <summary>
            /// Builds Cells from the report's fields for the documents; false when it failed.
            /// </summary>
            public bool Generate(ReportDataSet report, Doc[] docs) => throw new NotImplementedException();
        }
    }
}
