namespace SelraNia.Common.Types
{
    /// <summary>
    /// The details of a saved search that SetSearchDetails changes.
    /// </summary>
    public struct SearchDetailsStruct
    {
    }

    /// <summary>
    /// The details of a report that SetReportDetails changes.
    /// </summary>
    public struct ReportDetailsStruct
    {
    }

    /// <summary>
    /// Names the criterion on a document's deleted state (its type name is the criterion's field).
    /// </summary>
    public enum SearchDeletedDocsStateFieldEnum
    {
    }

    /// <summary>
    /// A gauge and its figure.
    /// </summary>
    public struct GaugeDetails
    {
    }

    /// <summary>
    /// An item as a web access grid shows it.
    /// </summary>
    public class GridItemDetails
    {
    }

    /// <summary>
    /// A column chosen for a sub-items table.
    /// </summary>
    public class SelectedField
    {
    }

    /// <summary>
    /// A user's width of a grid column.
    /// </summary>
    public class ColumnWidth
    {
        public ColumnWidth()
        {
        }

        public ColumnWidth(string columnName, int width)
        {
            ColumnName = columnName;
            Width = width;
        }

        public string ColumnName { get; set; }

        public int Width { get; set; }
    }
}
