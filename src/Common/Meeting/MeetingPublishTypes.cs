using System.Collections.Generic;
using SelraNia.Common.Types;

namespace SelraNia.Common.Meeting
{
    /// <summary>
    /// What a client sends to publish a meeting document.
    /// </summary>
    public class DocumentPublishData
    {
        public long UserID;
        public DocSubTypeEnum DocSubType;
        public DocSendActionEnum DocSendAction;
        public List<string> CurrentItemsOnDocument;
        public string Link;

        /// <summary>
        /// The document file, or null when it is not sent.
        /// </summary>
        public byte[] DocumentFile;
    }

    public class PublushPermissionsReturnData
    {
    }

    /// <summary>
    /// A document template by name, with the hash of its content.
    /// </summary>
    public class DocumentTemplateInfo
    {
        public string Name;
        public string Hash;
    }

    public enum DocumentTemplateInfoLevel
    {
        Default = 1
    }
}
