using System;
using System.Collections.Generic;
using SelraNia.Common.Entities;
using SelraNia.Common.Logging;
using SelraNia.Common.Types;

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

        public Activity AddDocActivity(long docID, ActivityTypeEnum activityType, string description, string richDescription, params object[] parameters) => throw new NotImplementedException();

        public Activity GetActivity(long activityID) => throw new NotImplementedException();

        public Activity UpdateActivity(long activityID, string description, string richDescription) => throw new NotImplementedException();

        public void DeleteActivity(long activityID) => throw new NotImplementedException();

        public List<Activity> GetDocActivities(long docID) => throw new NotImplementedException();

        public List<Activity> ActivityBatchUpdate(ActivityBatchItem[] batch) => throw new NotImplementedException();
    }
}
