using System;
using System.Collections.Generic;
using System.Data;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.Config;
using SelraNia.Common.DocPreview;
using SelraNia.Common.Entities;
using SelraNia.Common.Logging;
using SelraNia.Common.ReportService;
using SelraNia.Common.ServerAvailability;
using SelraNia.Common.Types;
using SelraNia.Server.Data;

namespace SelraNia.Server.Logic
{
    public class WebLogic
    {
        public static ServerResponse Handshake()
        {
            return new ServerResponse { ServerVersion = ConfigLogic.GetVersion(), ServerTime = DateTime.Now };
        }

        /// <summary>
        /// The user's column widths are the user's properties of the document in this section, a key a column.
        /// </summary>
        public const string COLUMN_WIDTHS_SECTION = "ColumnWidths";

        /// <summary>
        /// The document's attachments (without their data), in a table Attachments.
        /// </summary>
        public DataSet GetDocAttachments(long accountID, long docID)
        {
            DataSet ds = new DataSet("DocAttachments");
            ds.Tables.Add(DataUtil.ConvertToClientDocDataSet(GlobalSettings.Logic.DocLogic.GetDoc(docID)).Attachments.Copy());
            return ds;
        }

        /// <summary>
        /// The document's sub-items in the columns chosen, flat or as a tree, with the columns that
        /// can't be sorted and the user's column widths by column name.
        /// </summary>
        /// <remarks>A row a sub-item that the user may view, all levels down, with its DocID and ParentID: the
        /// document itself in flat mode, else the sub-item it hangs under. Lists (multi-lookup fields) and
        /// HTML (DescriptionHTML) can't be sorted.</remarks>
        public DataTable GetDocSubItems(long accountID, long docID, List<SelectedField> columns, out List<string> hiddenColumns, out Dictionary<string, int> columnWidths, bool flatMode)
        {
            Doc doc = GlobalSettings.Logic.DocLogic.GetDoc(docID);
            Properties properties = GlobalSettings.Logic.DocLogic.GetUserProperties(docID, accountID);
            DataTable table = new DataTable("SubItems");
            table.Columns.Add("DocID", typeof(long));
            table.Columns.Add("ParentID", typeof(long));
            ReportDataSet fields = new ReportDataSet();
            hiddenColumns = new List<string>();
            columnWidths = new Dictionary<string, int>();
            foreach (SelectedField column in columns)
            {
                Field field = column.FieldID == 0 ? null : FieldCache.GetField(column.FieldID);
                DataColumn source = field == null ? doc.Data.ABDocs.Columns[column.Name] : null;
                if (field == null && source == null)
                {
                    throw new LogicException(string.Format("Unknown column {0}.", column.Name), ServerErrorCodes.GeneralError);
                }
                if (field != null)
                {
                    fields.ReportFields.AddReportFieldsRow(field.EntityID);
                }
                table.Columns.Add(column.Name, source != null ? source.DataType : field.DataType == FieldDataTypeEnum.Date ? typeof(DateTime)
                    : field.DataType == FieldDataTypeEnum.Float ? typeof(double) : typeof(string));
                if (field != null ? field.DataType == FieldDataTypeEnum.MultiLookup : column.Name == "DescriptionHTML")
                {
                    hiddenColumns.Add(column.Name);
                }
                string width = properties.Get(COLUMN_WIDTHS_SECTION, column.Name, null);
                if (width != null)
                {
                    columnWidths[column.Name] = int.Parse(width);
                }
            }
            List<Doc> items = new List<Doc>();
            List<long> parents = new List<long>();
            AddSubItems(doc, flatMode ? docID : 0, items, parents);
            ReportService.ReportBuilder builder = ReportService.ReportBuilder.GetInstance(LayoutType.GridView, accountID, null, ReportOptions.GenerateHeader);
            builder.Generate(fields, items.ToArray());
            for (int i = 0; i < items.Count; i++)
            {
                DataRow row = table.Rows.Add(items[i].EntityID, parents[i]);
                int cell = 0;
                foreach (SelectedField column in columns)
                {
                    row[column.Name] = column.FieldID == 0 ? items[i].Data.ABDocs[0][column.Name] : builder.Cells[i][cell++].Value ?? DBNull.Value;
                }
            }
            return table;
        }

        /// <summary>
        /// The viewable sub-items under the document, each once, with their parents (parentID when not 0).
        /// </summary>
        private static void AddSubItems(Doc doc, long parentID, List<Doc> items, List<long> parents)
        {
            foreach (Doc child in doc.ChildDocs)
            {
                if (child.CanViewDoc && !items.Exists(item => item.EntityID == child.EntityID))
                {
                    items.Add(child);
                    parents.Add(parentID == 0 ? doc.EntityID : parentID);
                    AddSubItems(child, parentID, items, parents);
                }
            }
        }

        /// <summary>
        /// The default columns of the user's product.
        /// </summary>
        public List<SelectedField> GetDefaultColumns()
        {
            return new List<string> { "Subject", "Status", "StartDate", "DueDate" }.ConvertAll(name => new SelectedField { Name = name });
        }

        public string GetDocHTMLPreview(long accountID, long docID, long lastActivityID, int activityCount, out string docSubject)
        {
            return Preview(docID, lastActivityID, activityCount, out docSubject);
        }

        public string GetDocWebUIHTMLPreview(long accountID, long docID, long lastActivityID, int activityCount, out string docSubject)
        {
            return Preview(docID, lastActivityID, activityCount, out docSubject);
        }

        /// <summary>
        /// The preview as a whole page, to print.
        /// </summary>
        public string GetFullDocWebUIHTMLPreview(long accountID, long docID, long lastActivityID, int activityCount, out string docSubject)
        {
            string preview = Preview(docID, lastActivityID, activityCount, out docSubject);
            return "<html><head><title>" + System.Net.WebUtility.HtmlEncode(docSubject) + "</title></head><body>" + preview + "</body></html>";
        }

        /// <summary>
        /// The preview of the document that the user may view, with its activities after lastActivityID (at most activityCount).
        /// </summary>
        private static string Preview(long docID, long lastActivityID, int activityCount, out string docSubject)
        {
            List<Doc> docs = new List<Doc> { GlobalSettings.Logic.DocLogic.GetDoc(docID) };
            CDocDataSet ds = DataUtil.ConvertToClientDocDataSet(docs, ClientDataSetOptions.Default, lastActivityID, activityCount)[0];
            docSubject = ds.PrimaryDoc.IsSubjectNull() ? null : ds.PrimaryDoc.Subject;
            return CDocPreview.HostPreview(ds, PreviewHost.ActionWall);
        }
    }
}
