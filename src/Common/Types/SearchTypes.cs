using System;

namespace SelraNia.Common.Types
{
    /// <summary>
    /// The details of a saved search that SetSearchDetails changes.
    /// </summary>
    public struct SearchDetailsStruct
    {
        public long SearchID;
        public string Name;
        public string Criterias;
        public bool IsPublic;
        public bool IncludeSubFolders;
    }

    /// <summary>
    /// The details of a report that SetReportDetails changes.
    /// </summary>
    public struct ReportDetailsStruct
    {
        public long ReportID;
        public string Name;

        /// <summary>
        /// The saved search the report runs over; 0 keeps it.
        /// </summary>
        public long SearchID;
        public bool IsPublic;

        /// <summary>
        /// The report's fields in their order; null keeps them.
        /// </summary>
        public long[] FieldIDs;
    }

    /// <summary>
    /// Names the criterion on a document's deleted state (its type name is the criterion's field);
    /// its values are the criterion's: a document the account deleted is hidden.
    /// </summary>
    public enum SearchDeletedDocsStateFieldEnum
    {
        Hidden = 0,
        Visible = 1
    }

    /// <summary>
    /// A gauge and its figure.
    /// </summary>
    public struct GaugeDetails
    {
        public int GaugeID;
        public string Name;

        /// <summary>
        /// The figure: how many of the user's items the gauge counts.
        /// </summary>
        public int Value;

        /// <summary>
        /// How many items the user has.
        /// </summary>
        public int Total;
    }

    /// <summary>
    /// An item as a web access grid shows it.
    /// </summary>
    public class GridItemDetails
    {
        public long ItemID { get; set; }

        public string Subject { get; set; }

        /// <summary>
        /// The document's type (a DocTypeEnum; 0 for a plain document).
        /// </summary>
        public int DocType { get; set; }

        public StatusEnum Status { get; set; }

        /// <summary>
        /// The account's right on the item.
        /// </summary>
        public DocRightsEnum AccessRight { get; set; }

        /// <summary>
        /// Entity.NULL_DATE when the item has none.
        /// </summary>
        public DateTime DueDate { get; set; }

        public int Timestamp { get; set; }
    }

    /// <summary>
    /// A column chosen for a sub-items table.
    /// </summary>
    public class SelectedField
    {
        /// <summary>
        /// The column's name: with no FieldID, the name of a document column (Subject, Status, DueDate, ...).
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The custom field that the column shows; 0 for a document column.
        /// </summary>
        public long FieldID { get; set; }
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
