using System;
using System.Collections.Generic;
using System.Linq;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Helpers;
using SelraNia.Common.Types;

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
        /// <summary>
        /// The document of the cell's row; 0 in the header row.
        /// </summary>
        public long EntityID;

        public long FieldID;

        /// <summary>
        /// The value as shown; the field's name in the header row.
        /// </summary>
        public string Text;

        /// <summary>
        /// The value as a workbook holds it: a number or date for such fields, else the text; null when the document has none.
        /// </summary>
        public object Value;
    }

    public static class ReportService
    {
        /// <summary>
        /// Builds the cells of a report over documents.
        /// </summary>
        public class ReportBuilder
        {
            /// <summary>
            /// The account whose own field values a document's shared ones give way to.
            /// </summary>
            private long accountID;

            /// <summary>
            /// A builder of the grid view, the one layout: a row a document, a column a field.
            /// </summary>
            public static ReportBuilder GetInstance(LayoutType layout, long accountID, string userName, ReportOptions options)
            {
                return new ReportBuilder { accountID = Doc.Account(accountID) };
            }

            public bool IncludeHeaderCells { get; set; }

            /// <summary>
            /// The cells that Generate built, a row a document (after the header row when asked).
            /// </summary>
            public ReportCell[][] Cells { get; private set; }

            /// <summary>
            /// Builds Cells from the report's fields for the documents; false when it failed.
            /// </summary>
            public bool Generate(ReportDataSet report, Doc[] docs)
            {
                Field[] fields = report.ReportFields.Cast<ReportDataSet.ReportFieldsRow>().Select(row => FieldCache.GetField(row.FieldID)).ToArray();
                if (fields.Contains(null))
                {
                    return false;
                }
                List<ReportCell[]> cells = new List<ReportCell[]>();
                if (IncludeHeaderCells)
                {
                    cells.Add(Array.ConvertAll(fields, field => Cell(0, field, ((FieldDataSet)field.Data).ABFields[0].Name)));
                }
                cells.AddRange(docs.Select(doc => Array.ConvertAll(fields, field => Cell(doc.EntityID, field, Value(doc, field)))));
                Cells = cells.ToArray();
                return true;
            }

            private static ReportCell Cell(long docID, Field field, object value)
            {
                return new ReportCell { EntityID = docID, FieldID = field.EntityID, Text = Convert.ToString(value), Value = value };
            }

            /// <summary>
            /// The document's value of the field, by the field's kind: the account's own value, else the shared one.
            /// </summary>
            private object Value(Doc doc, Field field)
            {
                DocDataSet.ABCustomFieldsDataTable values = doc.Data.ABCustomFields;
                DocDataSet.ABCustomFieldsRow row = values.FindByDocIDFieldIDPrincipalID(doc.EntityID, field.EntityID, accountID) ?? values.FindByDocIDFieldIDPrincipalID(doc.EntityID, field.EntityID, 0);
                string column = field.DataType == FieldDataTypeEnum.Date ? "DateValue" : field.DataType == FieldDataTypeEnum.Float ? "FloatValue"
                    : field.DataType == FieldDataTypeEnum.Bool || field.DataType == FieldDataTypeEnum.Lookup ? "IntValue" : "StringValue";
                if (row == null || row.IsNull(column))
                {
                    return null;
                }
                switch (field.DataType)
                {
                    case FieldDataTypeEnum.Bool:
                    case FieldDataTypeEnum.Lookup:
                        return DocHelper.TranslateLookupValue(field, row.IntValue);
                    case FieldDataTypeEnum.MultiLookup:
                        return string.Join(", ", row.StringValue.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(id => DocHelper.TranslateLookupValue(field, long.Parse(id))));
                    case FieldDataTypeEnum.User:
                        return PrincipalCache.GetPrincipal(long.Parse(row.StringValue)).PrincipalName;
                    default:
                        return row[column];
                }
            }
        }
    }
}
