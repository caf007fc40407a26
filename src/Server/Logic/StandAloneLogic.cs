using System;
using System.Collections.Generic;
using SelraNia.Common.Config;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Logging;
using SelraNia.Common.Types;
using SelraNia.Server.Data;

namespace SelraNia.Server.Logic
{
    /// <summary>
    /// Activities on documents.
    /// </summary>
    public class StandAloneLogic
    {
        /// <summary>
        /// Refuses an update made on an older version of the entity than the stored one.
        /// </summary>
        public static void ValidateTimestampForUpdate(Entity entity, int updateTimestamp)
        {
            if (entity.Timestamp != updateTimestamp)
            {
                throw new LogicException("The item was changed in the meantime; reload it and try again.", ServerErrorCodes.GeneralError);
            }
        }

        /// <summary>
        /// A new activity of the current account (and the user acting for it) on the document,
        /// whose timestamp grows; the parameters are kept as its system text.
        /// </summary>
        public Activity AddDocActivity(long docID, ActivityTypeEnum activityType, string description, string richDescription, params object[] parameters)
        {
            Doc doc = GlobalSettings.Logic.DocLogic.GetDoc(docID);
            CommonSessionInfo session = CommonSessionInfo.GetThreadSession();
            ActivityDataSet ds = new ActivityDataSet();
            ActivityDataSet.ABActivitiesRow row = ds.ABActivities.NewABActivitiesRow();
            row.ActivityID = EntityStore.NewID(ds.ABActivities);
            row.DocID = docID;
            row.CreatedOn = DateTime.Now;
            row.CreatedBy = session.AccountID;
            if (session.UserID != session.AccountID)
            {
                row.CreatedByDelegate = session.UserID;
            }
            row.ActivityType = (int)activityType;
            row.Description = description;
            row.RichDescription = richDescription;
            if (parameters != null && parameters.Length > 0)
            {
                row.SysText = string.Join(";", parameters);
            }
            row.TransactionID = Guid.NewGuid();
            ds.ABActivities.AddABActivitiesRow(row);
            SaveWithDoc(ds, doc);
            return ActivityCache.Wrapper.AccountCache.GetEntity(row.ActivityID);
        }

        /// <summary>
        /// The activity, when the current user may view its document.
        /// </summary>
        public Activity GetActivity(long activityID)
        {
            Activity activity = ActivityCache.Wrapper.AccountCache.GetEntity(activityID);
            if (activity == null)
            {
                throw new LogicException(string.Format("Activity {0} does not exist.", activityID), ServerErrorCodes.GeneralError);
            }
            GlobalSettings.Logic.DocLogic.GetDoc(activity.DocID);
            return activity;
        }

        /// <summary>
        /// Changes the texts of an activity that the current user may edit.
        /// </summary>
        public Activity UpdateActivity(long activityID, string description, string richDescription)
        {
            Activity activity = GetActivity(activityID);
            if (!activity.CanEdit)
            {
                throw new LogicException(string.Format("Activity {0} may not be changed.", activityID), ServerErrorCodes.GeneralError);
            }
            ActivityDataSet ds = (ActivityDataSet)activity.Data;
            ds.ABActivities[0].Description = description;
            ds.ABActivities[0].RichDescription = richDescription;
            SaveWithDoc(ds, GlobalSettings.Logic.DocLogic.GetDoc(activity.DocID));
            return activity;
        }

        public void DeleteActivity(long activityID)
        {
            Activity activity = GetActivity(activityID);
            activity.Data.Tables[0].Rows[0].Delete();
            ActivityCache.Wrapper.AccountCache.Remove(activityID);
            SaveWithDoc(activity.Data, GlobalSettings.Logic.DocLogic.GetDoc(activity.DocID));
        }

        /// <summary>
        /// An activity changes its document too: both are saved in one transaction.
        /// </summary>
        private static void SaveWithDoc(System.Data.DataSet activity, Doc doc)
        {
            DocLogic.Transaction(() =>
            {
                EntityStore.Save(activity);
                GlobalSettings.Logic.DocLogic.SaveDoc(doc);
            });
        }

        public List<Activity> GetDocActivities(long docID)
        {
            return GlobalSettings.Logic.DocLogic.GetDoc(docID).GetLatestActivities(long.MinValue, -1, false, false);
        }

        /// <summary>
        /// Adds the new activities and changes the others, in one transaction.
        /// </summary>
        public List<Activity> ActivityBatchUpdate(ActivityBatchItem[] batch)
        {
            List<Activity> activities = new List<Activity>();
            DocLogic.Transaction(() => Array.ForEach(batch, item => activities.Add(item.ActivityID > 0
                ? UpdateActivity(item.ActivityID, item.Description, item.RichDescription)
                : AddDocActivity(item.DocID, item.ActivityType, item.Description, item.RichDescription))));
            return activities;
        }
    }
}
