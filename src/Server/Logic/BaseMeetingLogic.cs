using System;
using System.Collections.Generic;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.Meeting;
using SelraNia.Common.Types;

namespace SelraNia.Server.Logic
{
    /// <summary>
    /// Publishes meeting documents of one sub-type (ServerLogic.GetMeetingLogic).
    /// </summary>
    public abstract class BaseMeetingLogic
    {
        /// <summary>
        /// The items of the meeting document created or updated from the client data set, the
        /// document file stored, the send action followed.
        /// </summary>
        /// <param name="link">The document's file name or link.</param>
        public CDocDataSet PublishDocument(long accountID, CDocDataSet doc, List<string> currentDocumentItems, string link,
            bool isDocumentEmbeddedAttachment, byte[] documentFile, DocSendActionEnum sendAction) => throw new NotImplementedException();

        /// <summary>
        /// The server's document templates.
        /// </summary>
        public static class TemplateWatcher
        {
            public static IEnumerable<DocumentTemplateInfo> List => throw new NotImplementedException();
        }
    }
}
