using System;
using SelraNia.Common.DataSets;
using SelraNia.Common.Types;

namespace SelraNia.Common.Entities
{
    /// <summary>
    /// An activity on a document (a response, a change, an action), over its ActivityDataSet.
    /// </summary>
    public class Activity : Entity
    {
        public Activity(ActivityDataSet data)
            : base(data)
        {
        }

        public long DocID
        {
            get { return Get<long>("DocID"); }
        }

        public DateTime CreatedOn
        {
            get { return Get<DateTime>("CreatedOn"); }
        }

        public long CreatedBy
        {
            get { return Get<long>("CreatedBy"); }
        }

        /// <summary>
        /// The user who acted for CreatedBy; CreatedBy when nobody did.
        /// </summary>
        public long CreatedByDelegate
        {
            get { return Row.IsNull("CreatedByDelegate") ? CreatedBy : Get<long>("CreatedByDelegate"); }
        }

        public ActivityTypeEnum ActivityType
        {
            get { return (ActivityTypeEnum)Get<int>("ActivityType"); }
        }

        public string Description
        {
            get { return Get<string>("Description"); }
        }

        public string RichDescription
        {
            get { return Get<string>("RichDescription"); }
        }

        public string ActivitySysText
        {
            get { return Get<string>("SysText"); }
        }

        public Guid TransactionID
        {
            get { return Get<Guid>("TransactionID"); }
        }

        /// <summary>
        /// Whether the current user may edit the activity.
        /// </summary>
        public bool CanEdit
        {
            get { return CreatedBy == Doc.Account(0); }
        }

        /// <summary>
        /// Whether the current user may delete the activity.
        /// </summary>
        public bool CanDelete
        {
            get { return CanEdit; }
        }
    }
}
