using System;
using System.Collections.Generic;
using System.Data;
using SelraNia.Common.DataSets;
using SelraNia.Common.Types;

namespace SelraNia.Common.Entities
{
    /// <summary>
    /// A document over its DocDataSet; tasks and meetings derive from it.
    /// </summary>
    public class Doc : Entity
    {
        public Doc(DocDataSet data)
            : base(data)
        {
        }

        public new DocDataSet Data
        {
            get { return (DocDataSet)base.Data; }
        }

        public DocTypeEnum DocType
        {
            get { return (DocTypeEnum)Get<int>("DocType"); }
        }

        public long CustomTemplateID
        {
            get { return Get<long>("CustomTemplateID"); }
        }

        /// <summary>
        /// The timestamp of the document's details, which does not grow on changes that leave them as they were.
        /// </summary>
        public int DetailsTimestamp => throw new NotImplementedException();

        /// <summary>
        /// Whether the current user may see the document.
        /// </summary>
        public bool CanViewDoc => throw new NotImplementedException();

        /// <summary>
        /// Whether the document lies in the current user's recycle folder.
        /// </summary>
        public bool IsInRecycleFolder => throw new NotImplementedException();

        public List<Doc> ParentDocs => throw new NotImplementedException();

        public List<Doc> ChildDocs => throw new NotImplementedException();

        public List<Attachment> Attachments
        {
            get
            {
                List<Attachment> attachments = new List<Attachment>();
                foreach (DataRow row in Data.Tables["ABAttachments"].Rows)
                {
                    attachments.Add(new Attachment(row));
                }
                return attachments;
            }
        }

        public DocCustomFieldCollection DocCustomFields
        {
            get
            {
                DocCustomFieldCollection fields = new DocCustomFieldCollection();
                foreach (DocDataSet.ABCustomFieldsRow row in ((DocDataSet)Data).ABCustomFields)
                {
                    fields.Add(new DocCustomField(row));
                }
                return fields;
            }
        }

        public bool HasRight(long principalID, DocRightsEnum right) => throw new NotImplementedException();

        /// <summary>
        /// The principal's right on the document; null when it has none.
        /// </summary>
        public DocRight GetAccessRight(long principalID) => throw new NotImplementedException();

        /// <summary>
        /// The document's latest activities after fromActivityID, at most count of them.
        /// </summary>
        public List<Activity> GetLatestActivities(long fromActivityID, int count, bool responsesOnly, bool includeDeleted) => throw new NotImplementedException();
    }
}
