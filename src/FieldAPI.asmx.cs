/*
 * Exposes field operations as session-enabled web methods. Each one validates the caller's session
 * for the given account, delegates to the field logic on GlobalSettings and returns the result as
 * a FieldDataSet. A single result is the entity's Data cast to FieldDataSet, and lists are merged
 * into one dataset by Entity.MergeList. The single-principal access-right methods wrap their
 * arguments in one-element arrays and call the Multi versions, so one code path runs for both.
 * Only GetPublicFields catches exceptions; the others let errors reach the caller.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using SelraNia.Server.Data;
using SelraNia.Common.Entities;
using SelraNia.Common.DataSets;
using SelraNia.Common.Config;
using SelraNia.Common.Logging;
using SelraNia.Common.Types;
using System.Xml.Serialization;


namespace SelraNia.Server.WebApp
{
    /// <summary>
    /// Summary description for FieldAPI
    /// </summary>
    [WebService(Namespace = "http://selrania.com/webservices/")]
    [System.ComponentModel.ToolboxItem(false)]
    public class FieldAPI : StandAloneAPI
    {
        [WebMethod(EnableSession = true)]
        public FieldDataSet GetField(long accountID, long fieldID)
        {
            // Runs before the logic call, which receives no account ID.
            ValidateSession(accountID);

            Field field = GlobalSettings.Logic.FieldLogic.GetField(fieldID);

            // The cast expects Field.Data to hold a FieldDataSet; any other type throws
            // InvalidCastException.
            return (FieldDataSet)field.Data;
        }

        [WebMethod(EnableSession = true)]
        public FieldDataSet GetFieldsByIDs(long accountID, long[] fieldIDs)
        {
            ValidateSession(accountID);

            return Entity.MergeList<FieldDataSet, Field>(GlobalSettings.Logic.FieldLogic.GetFieldsByIDs(fieldIDs));
        }

        [WebMethod(EnableSession = true)]
        public FieldDataSet GetFields(long accountID, EntityIDDataSet idDS)
        {
            ValidateSession(accountID);

            return Entity.MergeList<FieldDataSet, Field>(GlobalSettings.Logic.FieldLogic.GetFields(idDS));
        }

        [WebMethod(EnableSession = true)]
        public FieldDataSet CreateField(long accountID, CreateFieldStruct details)
        {
            ValidateSession(accountID);

            Field field = GlobalSettings.Logic.FieldLogic.CreateField(details);

            return (FieldDataSet)field.Data;
        }

        [WebMethod(EnableSession = true)]
        public FieldDataSet SetFieldDetails(long accountID, long fieldID, FieldDetails details)
        {
            ValidateSession(accountID);

            Field field = GlobalSettings.Logic.FieldLogic.SetFieldDetails(fieldID, details);

            return (FieldDataSet)field.Data;
        }

        [WebMethod(EnableSession = true)]
        public FieldDataSet SetAccessRight(long accountID, long fieldID, long principalID, FieldAccessRightsEnum accessRight)
        {
            // Example: principal 5 with one right becomes the arrays {5} and {right}, which line
            // up by index.
            return SetAccessRightMulti(accountID, fieldID, new long[] { principalID }, new FieldAccessRightsEnum[] { accessRight });
        }

        [WebMethod(EnableSession = true)]
        public FieldDataSet SetAccessRightMulti(long accountID, long fieldID, long[] principalIDs, FieldAccessRightsEnum[] accessRights)
        {
            ValidateSession(accountID);

            Field field = GlobalSettings.Logic.FieldLogic.SetAccessRightMulti(fieldID, principalIDs, accessRights);

            return (FieldDataSet)field.Data;

        }

        [WebMethod(EnableSession = true)]
        public FieldDataSet RemoveAccessRight(long accountID, long fieldID, long principalID)
        {
            // Wraps the principal in a one-element array, so the session check runs once, inside
            // the Multi method.
            return RemoveAccessRightMulti(accountID, fieldID, new long[] { principalID });
        }

        [WebMethod(EnableSession = true)]
        public FieldDataSet RemoveAccessRightMulti(long accountID, long fieldID, long[] principalIDs)
        {
            ValidateSession(accountID);

            Field field = GlobalSettings.Logic.FieldLogic.RemoveAccessRightMulti(fieldID, principalIDs);

            return (FieldDataSet)field.Data;
        }

        /// <summary>
        /// Marked obsolete as an error and has no WebMethod attribute, so it is not exposed and any
        /// call to it fails to compile.
        /// </summary>
        [Obsolete("Deprecated method.", true)]
        public EntityIDDataSet GetLookupFieldsByLookupParent(long accountID, long lookupParentID)
        {
            ValidateSession(accountID);

            return GlobalSettings.Logic.FieldLogic.GetLookupFieldsByLookupParent(lookupParentID);
        }

        [WebMethod(EnableSession = true)]
        public EntityIDDataSet GetPublicFields(long accountID)
        {
            ValidateSession(accountID);

            try
            {
                return GlobalSettings.Logic.FieldLogic.GetPublicFields();
            }
            catch (Exception ex)
            {
                // Errors go to HandleAPIException, and the caller receives null if that method
                // returns.
                HandleAPIException(ex, "FieldAPI.asmx/GetPublicFields"); return null;
            }
        }
    }
}
