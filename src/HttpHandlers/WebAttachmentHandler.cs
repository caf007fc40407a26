/*
 * Sends a stored attachment to the browser as a download. The request must carry numeric
 * documentID and attachmentID values and an attachmentName. The data is fetched through DocAPI,
 * decompressed when ABCompressor recognizes it as compressed, and written as an octet stream with
 * an explicit length. A bad parameter or an empty result throws rather than returning false, so
 * the handler only ever returns true.
 */
using System;
using System.Web;
using SelraNia.Common.Utilities.Compressors;

namespace SelraNia.Server.WebApp.HttpHandlers {
    internal class WebAttachmentHandler : BaseHandler {
        protected override bool HandleRequest(HttpContext context) {
            bool isSucessful = false;
            long documentID, attachmentID;
            string attachmentName = null;
            byte[] attachmentData = null;
            if (Int64.TryParse(context.Request["documentID"], out documentID) && Int64.TryParse(context.Request["attachmentID"], out attachmentID) && context.Request["attachmentName"] != null) {
                attachmentName = context.Request["attachmentName"].ToString();
                // Looks up the attachment under the inherited accountID, which the base
                // constructor sets to zero.
                attachmentData = GetAttachmentData(accountID, attachmentID);
                if (ABCompressor.Instance.IsCompressed(attachmentData))
                    attachmentData = ABCompressor.Instance.Decompress((byte[])attachmentData.Clone());
                if (attachmentData != null && attachmentData.Length != 0) {
                    // The name is percent-escaped, so a space in the name appears as %20 in the
                    // header's filename.
                    context.Response.AddHeader("content-disposition", "attachment; filename=" + Uri.EscapeDataString(attachmentName));
                    context.Response.AddHeader("Content-Length", attachmentData.Length.ToString());
                    context.Response.ContentType = "application/octet-stream";
                    context.Response.BinaryWrite(attachmentData);
                    isSucessful = true;
                }
                else {
                    throw new Exception(String.Format("Attachment {0} doesn't exists or has a zero length.", attachmentID));
                }
            }
            else {
                throw new Exception(String.Format("One or more wrong parameters were provided: {0}", context.Request.QueryString));
            }

            return isSucessful;
        }

        public static byte[] GetAttachmentData(long userID, long attachmentID) {
            DocAPI api = new DocAPI();
            return api.GetAttachmentData(userID, attachmentID);
        }
    }
}
