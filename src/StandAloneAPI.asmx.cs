/*
 * Provides the activity web methods that ReportAPI and SearchAPI inherit, plus a timestamp check
 * for derived classes. Each method validates the session, then calls
 * GlobalSettings.Logic.StandAloneLogic and casts or merges its entity results into an
 * ActivityDataSet. None of them catches exceptions, so failures reach the web service runtime
 * directly rather than HandleAPIException.
 */
using System;
using System.ComponentModel;
using System.Web.Services;
using System.ServiceModel;
using SelraNia.Common.DataSets;
using SelraNia.Server.Data;
using System.Data.SqlClient;
using SelraNia.Common.Entities;

using SelraNia.Server.Logic;
using SelraNia.Common.Types;
using System.Web.Services.Protocols;
using System.Diagnostics;
using System.Xml.Serialization;

using System.Data.Common;
using System.Web;
using SelraNia.Common;
using SelraNia.Common.Config;

namespace SelraNia.Server.WebApp
{
    /// <summary>
    /// Summary description for StandAloneAPI
    /// </summary>
    [WebService(Namespace = "http://selrania.com/webservices/")]
    [System.ComponentModel.ToolboxItem(false)]
    
    public class StandAloneAPI : BaseAPI
    {
        #region Activity WebMethods

        [WebMethod(EnableSession = true)]
        public ActivityDataSet AddDocActivity(long accountID, long entityID, ActivityTypeEnum activityType, string description, string richDescription, params object[] parameters)
        {
            // Only this method passes true as the second argument to ValidateSession.
            ValidateSession(accountID, true);

            var activity = GlobalSettings.Logic.StandAloneLogic.AddDocActivity(entityID, activityType, description, richDescription, parameters);

            // Throws InvalidCastException if the activity's Data is not an ActivityDataSet.
            return (ActivityDataSet)activity.Data;
        }

        /// <summary>
        /// Marking Obsolete with error set to true makes any compiled call to this method an error,
        /// and without a WebMethod attribute it is not exposed to clients.
        /// </summary>
        [Obsolete("Deprecated method.", true)]
        public void DeleteActivity(long accountID, long activityID)
        {
            ValidateSession(accountID);

            GlobalSettings.Logic.StandAloneLogic.DeleteActivity(activityID);
        }

        [WebMethod(EnableSession = true)]
        public ActivityDataSet GetActivity(long accountID, long activityID)
        {
            ValidateSession(accountID);

            // The result's Data is cast to ActivityDataSet, which throws InvalidCastException if
            // it holds another type.
            return (ActivityDataSet)GlobalSettings.Logic.StandAloneLogic.GetActivity(activityID).Data;
        }

        [Obsolete("Deprecated method.", true)]
        public ActivityDataSet UpdateActivity(long accountID, long activityID, string description, string richDescription)
        {
            ValidateSession(accountID);

            return (ActivityDataSet)GlobalSettings.Logic.StandAloneLogic.UpdateActivity(activityID, description, richDescription).Data;
        }

        [WebMethod(EnableSession = true)]
        public ActivityDataSet GetDocActivities(long accountID, long docID)
        {
            ValidateSession(accountID);

            // MergeList folds the activities returned for the document into one ActivityDataSet.
            return Entity.MergeList<ActivityDataSet, SelraNia.Common.Entities.Activity>(GlobalSettings.Logic.StandAloneLogic.GetDocActivities(docID));
        }

        [WebMethod(EnableSession = true)]
        public ActivityDataSet GetActivities(long accountID, EntityIDDataSet idDS)
        {
            ValidateSession(accountID);

            // Activities are fetched through GetEntities with the account activity cache, not
            // through StandAloneLogic.
            return GetEntities<ActivityDataSet, SelraNia.Common.Entities.Activity>(idDS, ActivityCache.Wrapper.AccountCache);

        }

        [WebMethod(EnableSession = true)]
        public ActivityDataSet ActivityBatchUpdate(long accountID, ActivityBatchItem[] batch)
        {
            ValidateSession(accountID);

            // The whole batch goes to the logic layer in one call, and the returned activities are
            // merged into one data set.
            return Entity.MergeList<ActivityDataSet, SelraNia.Common.Entities.Activity>(GlobalSettings.Logic.StandAloneLogic.ActivityBatchUpdate(batch));
        }
        #endregion

        #region Protected Methods

        protected static void ValidateTimestampForUpdate(Entity entity, int updateTimestamp)
        {
            // This is a protected static wrapper, so derived web services can run the logic
            // layer's timestamp check before an update.
            StandAloneLogic.ValidateTimestampForUpdate(entity, updateTimestamp);
        }

        #endregion
    }
}
