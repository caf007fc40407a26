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

    /// <summary>
    /// Whether the user may publish a meeting document, and the document when it was published before.
    /// </summary>
    public class PublushPermissionsReturnData
    {
        public bool HasPermissions;

        /// <summary>
        /// The published meeting document of the GUID; 0 when there is none.
        /// </summary>
        public long DocID;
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
