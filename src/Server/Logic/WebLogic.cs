using System;
using System.Collections.Generic;
using System.Data;
using SelraNia.Common.ServerAvailability;
using SelraNia.Common.Types;

namespace SelraNia.Server.Logic
{
    public class WebLogic
    {
        public static ServerResponse Handshake()
        {
            return new ServerResponse { ServerVersion = ConfigLogic.GetVersion(), ServerTime = DateTime.Now };
        }

        public DataSet GetDocAttachments(long accountID, long docID) => throw new NotImplementedException();

        /// <summary>
        /// The document's sub-items in the columns chosen, flat or as a tree, with the columns that
        /// can't be sorted and the user's column widths by column name.
        /// </summary>
        public DataTable GetDocSubItems(long accountID, long docID, List<SelectedField> columns, out List<string> hiddenColumns, out Dictionary<string, int> columnWidths, bool flatMode) => throw new NotImplementedException();

        /// <summary>
        /// The default columns of the user's product.
        /// </summary>
        public List<SelectedField> GetDefaultColumns() => throw new NotImplementedException();

        public string GetDocHTMLPreview(long accountID, long docID, long lastActivityID, int activityCount, out string docSubject) => throw new NotImplementedException();

        public string GetDocWebUIHTMLPreview(long accountID, long docID, long lastActivityID, int activityCount, out string docSubject) => throw new NotImplementedException();

        public string GetFullDocWebUIHTMLPreview(long accountID, long docID, long lastActivityID, int activityCount, out string docSubject) => throw new NotImplementedException();
    }
}
