using System;
using System.Collections.Generic;
using System.Data;
using SelraNia.Common.DataSets;
using SelraNia.Common.Types;
using SelraNia.Server.Data;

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
        public int DetailsTimestamp
        {
            get { return Get<int>("DetailsTimestamp"); }
        }

        public StatusEnum Status
        {
            get { return (StatusEnum)Get<int>("Status"); }
        }

        /// <summary>
        /// Whether the current user may see the document.
        /// </summary>
        public bool CanViewDoc
        {
            get
            {
                DocRight right = GetAccessRight(0);
                return right != null && (Status != StatusEnum.Draft || right.AccessRight == DocRightsEnum.Administrator);
            }
        }

        /// <summary>
        /// Whether the document lies in the current user's recycle folder.
        /// </summary>
        public bool IsInRecycleFolder
        {
            get
            {
                DocDataSet.ABDocFoldersRow folder = Data.ABDocFolders.FindByDocIDPrincipalID(EntityID, Account(0));
                return folder != null && folder.FolderID == ServerSetup.RECYCLE_FOLDER_ID;
            }
        }

        public List<Doc> ParentDocs
        {
            get { return DocCache.GetDocs(LinkedIDs("ChildID", "ParentID")); }
        }

        public List<Doc> ChildDocs
        {
            get { return DocCache.GetDocs(LinkedIDs("ParentID", "ChildID")); }
        }

        /// <summary>
        /// The documents linked to this one where it stands in the column ownColumn.
        /// </summary>
        private long[] LinkedIDs(string ownColumn, string otherColumn)
        {
            List<long> ids = new List<long>();
            foreach (DataRow row in Data.ABDocLinks.Select(ownColumn + " = " + EntityID))
            {
                ids.Add((long)row[otherColumn]);
            }
            return ids.ToArray();
        }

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
                foreach (DocDataSet.ABCustomFieldsRow row in Data.ABCustomFields)
                {
                    fields.Add(new DocCustomField(row));
                }
                return fields;
            }
        }

        /// <summary>
        /// The principals that hold the right on the document.
        /// </summary>
        public long[] PrincipalsWith(DocRightsEnum right)
        {
            return Array.ConvertAll(Data.ABRights.Select("[Right] = " + (int)right), row => ((DocDataSet.ABRightsRow)row).PrincipalID);
        }

        public bool HasRight(long principalID, DocRightsEnum right)
        {
            return Data.ABRights.FindByDocIDPrincipalIDRight(EntityID, Account(principalID), (int)right) != null;
        }

        /// <summary>
        /// The principal's right on the document; null when it has none.
        /// </summary>
        public DocRight GetAccessRight(long principalID)
        {
            DataRow[] rows = Data.ABRights.Select("PrincipalID = " + Account(principalID), "[Right]");
            return rows.Length == 0 ? null : new DocRight { AccessRight = (DocRightsEnum)(int)rows[0]["Right"] };
        }

        /// <summary>
        /// The document's latest activities after fromActivityID, at most count of them.
        /// </summary>
        public List<Activity> GetLatestActivities(long fromActivityID, int count, bool responsesOnly, bool includeDeleted)
        {
            EntityIDDataSet ids = EntityReader.GetIDs(new ActivityDataSet().ABActivities, "DocID = @p0 AND ActivityID > @p1 AND (@p2 = 0 OR ActivityType = @p2) ORDER BY ActivityID DESC LIMIT @p3",
                EntityID, fromActivityID, responsesOnly ? (int)ActivityTypeEnum.Response : 0, count < 0 ? -1 : count);
            List<Activity> activities = ActivityCache.Wrapper.AccountCache.GetEntities(ids).ConvertAll(a => (Activity)a);
            activities.Reverse();
            return activities;
        }

        /// <summary>
        /// The row of the principal's own state of the document (its properties for principal 0);
        /// with create, a new one when there is none.
        /// </summary>
        public DocDataSet.ABDocUsersRow GetUserRow(long principalID, bool create)
        {
            DocDataSet.ABDocUsersRow row = Data.ABDocUsers.FindByDocIDPrincipalID(EntityID, principalID);
            if (row == null && create)
            {
                row = Data.ABDocUsers.AddABDocUsersRow(Data.ABDocs[0], principalID, false, false, null, null);
            }
            return row;
        }

        /// <summary>
        /// The principal; 0 stands for the account of the current session.
        /// </summary>
        public static long Account(long principalID)
        {
            CommonSessionInfo session = CommonSessionInfo.GetThreadSession();
            return principalID != 0 || session == null ? principalID : session.AccountID;
        }
    }
}
