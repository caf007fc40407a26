/*
 * Builds the view a web access grid shows of one item for one account. It loads the document
 * through the document logic, reads its first ABDocs row and the account's right on it, and copies
 * these into a GridItemDetails.
 */
using SelraNia.Common.Config;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Types;

namespace SelraNia.Server.Data
{
    public static class WebAccessCommands
    {
        /// <summary>
        /// The item as a web access grid shows it, with the account's right on it.
        /// </summary>
        public static GridItemDetails GetGridItemDetails(long docID, long accountID)
        {
            Doc doc = GlobalSettings.Logic.DocLogic.GetDoc(docID);
            // Only the first ABDocs row is read. A null subject stays null, and a null due date
            // becomes Entity.NULL_DATE.
            DocDataSet.ABDocsRow row = doc.Data.ABDocs[0];
            // An account with no right on the document gets access right 0.
            DocRight right = doc.GetAccessRight(accountID);
            return new GridItemDetails
            {
                ItemID = docID,
                Subject = row.IsSubjectNull() ? null : row.Subject,
                DocType = (int)doc.DocType,
                Status = doc.Status,
                AccessRight = right == null ? 0 : right.AccessRight,
                DueDate = row.IsDueDateNull() ? Entity.NULL_DATE : row.DueDate,
                Timestamp = doc.Timestamp
            };
        }
    }
}
