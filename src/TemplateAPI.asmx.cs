/*
 * Serves template data and template editing over an ASMX SOAP service built on StandAloneAPI.
 * Every method validates the session for the passed account or user ID first. Reads and field
 * changes then go to GlobalSettings.Logic.TemplateLogic, while favorites, saving, activation and
 * full-template loading go through TemplateModal.Modal. GetClientTemplate loads a full template,
 * drops custom field defaults unless an influencing field exists, and converts the result into the
 * client data set format. Most methods wrap their work in try/catch, pass failures to
 * HandleAPIException, and return null if that call returns.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Configuration;

using SelraNia.Common.ClientDataSets;
using SelraNia.Common.Config;
using SelraNia.Common.DataSets;
using SelraNia.Common.Types;
using SelraNia.Server.Data.Dashboard;
using SelraNia.Server.Logic;
using SelraNia.Common.Entities;
using SelraNia.Shared.Web.Common.Entities;
using SelraNia.Common.Logging;
using SelraNia.Shared.Web.Common.Converters;
using SelraNia.Shared.Web.Common.Entities.Templates;
using SelraNia.Shared.Web.Common.Helpers;
using SelraNia.Shared.Resources.Messages;

namespace SelraNia.Server.WebApp
{
    [WebService(Namespace = "http://selrania.com/webservices/")]
    [ToolboxItem(false)]
    public class TemplateAPI : StandAloneAPI
    {
        #region API Methods

        [WebMethod(EnableSession = true)]
        public TemplateDataSet GetTemplate(long accountID, long templateID)
        {
            /// SECURITY RISK - DET ER MED VILJE DET TJEKKES OPTIONAL.
            ValidateSession(accountID);

            // Here the account ID is used only for the session check; the template is looked up by
            // its ID alone.
            return GlobalSettings.Logic.TemplateLogic.GetTemplate(templateID).Data;
        }
        
        [WebMethod(EnableSession = true)]
        public TemplateDataSet GetTemplates(long accountID, EntityIDDataSet idDS)
        {
            // Det tjekkes ikke om brugeren har adgang til de givne templates.
            // SECURITY RISK - DET ER MED VILJE DET TJEKKES OPTIONAL.
            ValidateSession(accountID);
            
            // GetTemplates returns one entity per requested ID, and MergeList folds them into a
            // single TemplateDataSet for the response.
            return Entity.MergeList<TemplateDataSet, Template>(GlobalSettings.Logic.TemplateLogic
                .GetTemplates(idDS));
        }

        [WebMethod(EnableSession = true)]        
        public void AddToFavorites(long accountID, long templateID)
        {
            ValidateSession(accountID);
            try
            {
                // Marking and unmarking a favorite share one call that differs only in the
                // boolean: true here, false in RemoveFromFavorites.
                TemplateModal.Modal.SetIsFavorite(accountID, templateID, true);
            }
            catch (Exception e)
            {
                HandleAPIException(e, "TemplateAPI.asmx/AddToFavorites");
            }

        }
        
        [WebMethod(EnableSession = true)]
        public void RemoveFromFavorites(long accountID, long templateID)
        {
            // SECURITY RISK - DET ER MED VILJE DET TJEKKES OPTIONAL.
            ValidateSession(accountID);
            try
            {
                TemplateModal.Modal.SetIsFavorite(accountID, templateID, false);
            }
            catch (Exception e)
            {
                HandleAPIException(e, "TemplateAPI.asmx/RemoveFromFavorites");
            }
        }
        
        [WebMethod(EnableSession = true)]
        public EntityNameDataSet GetFavoriteTemplates(long accountID)
        {
            // SECURITY RISK - DET ER MED VILJE DET TJEKKES OPTIONAL.
            ValidateSession(accountID);

            // The logic call receives no user ID, so the account ID is used here only for the
            // session check.
            return GlobalSettings.Logic.TemplateLogic.GetFavoriteTemplates();
        }
        
        /// <summary>
        /// Add a field to the specified template.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public TemplateDataSet AddField(long accountID, long templateID, FieldDetailsForTemplate fieldDetails)
        {
            // A single field is wrapped in a one-element array, so both entry points share
            // AddFieldMulti, including its session check.
            return AddFieldMulti(accountID, templateID, new FieldDetailsForTemplate[] { fieldDetails });
        }
       
        /// <summary>
        /// Add multiple fields to the specified template.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public TemplateDataSet AddFieldMulti(long accountID, long templateID, FieldDetailsForTemplate[] fieldsDetails)
        {
            ValidateSession(accountID);
            // The fields are added in one logic call, and the updated template's data set is
            // returned.
            return GlobalSettings.Logic.TemplateLogic.AddFieldMulti(templateID, fieldsDetails).Data;
        }
        #endregion

        /// <summary>
        /// read templates and return simply array
        /// </summary>
        /// <param name="accountID"></param>
        /// <param name="accessRights"></param>
        /// <param name="templateState"></param>
        /// <returns>all templates or null if nothing or error has happen</returns>
        [WebMethod(EnableSession=true)]
        public CEntityList GetAllAvailableTemplates(long accountID, TemplateAccessRightsEnum[] accessRights, TemplateState templateState)
        {
            // SECURITY RISK - DET ER MED VILJE DET TJEKKES OPTIONAL.
            ValidateSession(accountID);

            try
            {
                // Both the access rights filter and the template state are passed through
                // unchanged, together with the account ID.
                return GlobalSettings.Logic.TemplateLogic.GetAllAvailableTemplates(accountID, accessRights, templateState);
            }
            catch (Exception e)
            {
                HandleAPIException(e, "TemplateAPI.asmx/GetAllAvailableTemplates");
            }

            return null;

        }

        [WebMethod(EnableSession=true)]
        public CTemplateDataset[] GetClientTemplate(long accountID, long templateID)
        {
            //validate session
            ValidateSession(accountID);
            try
            {   
                //Get full template
                FullTemplate fullTemplate = TemplateModal.Modal.GetTemplate(accountID, templateID, false);

                // A null template is logged and falls through to the null return after the
                // if/else.
                if (fullTemplate != null)
                {
                    //Check for influeincing fields
                    bool hasInfluencingField = fullTemplate.FieldRelations != null? fullTemplate.FieldRelations.Exists(i => i.IsInfluencing) : false;

                    // If any field relation is influencing, the custom field defaults are kept and
                    // the ID/name defaults are attached later. Otherwise those defaults are
                    // stripped. The two branches never both apply.
                    Log.ServerLog.Debug("GetClientTemplate - hasInfluencingField = " + hasInfluencingField);

                    // Example: defaults with LookupID -1, 7 and 12 leave only the -1 entry.
                    // Without FieldDefaults, this step is skipped.
                    if (!hasInfluencingField && fullTemplate.FieldDefaults != null)
                    {
                        //Remove custom fields - they should be rebuild by client
                        fullTemplate.FieldDefaults.RemoveAll(i => i.LookupID != -1); //LookupID != -1 = custom field

                        Log.ServerLog.Debug("GetClientTemplate - removed custom fields defaults");
                    }

                    // The inner catch exists so that a conversion failure can be logged with the
                    // whole template as JSON before the exception is rethrown.
                    try
                    {
                        //Convert into complex type
                        CTemplateDataset convTemplate = FullTemplateTOTemplateDatasetConverter
                                                    .ToTemplateDataset(fullTemplate, accountID);

                        // Only templates with an influencing field get IdNameFieldsDefaults, which
                        // are loaded by template ID from TemplateLogic.
                        if (hasInfluencingField)
                        {
                            //Add if this template has an influencing field
                            convTemplate.IdNameFieldsDefaults = TemplateLogic.GetIdNameFieldsDefaults(fullTemplate.TemplateID);
                        }

                        Log.ServerLog.Debug("GetClientTemplate -finished converting to client template");

                        // The API returns an array even for one template, matching the other
                        // methods that return CTemplateDataset arrays.
                        return new CTemplateDataset[] { convTemplate };
                    }
                    catch (Exception e)
                    {
                        Log.ServerLog.Error("GetClientTemplate Failed converting full template " + templateID + " to template dataset for user " + accountID + " full template json: " + JSONHelper.ToJSONEnumInt(fullTemplate, false), e);
                        // The rethrown exception reaches the outer catch, which logs it a second
                        // time and hands it to HandleAPIException.
                        throw e;
                    }

                }
                else
                {
                    Log.ServerLog.Error("GetClientTemplate Failed for template " + templateID + " and user " + accountID);
                }

                // This line is reached only when the full template was null.
                return null;
            }
            catch (Exception e)
            {                
                Log.ServerLog.Error("Failed fetting template for client", e);
                HandleAPIException(e, "TemplateAPI.asmx/GetClientTemplate");
            }

            // This line is reached only when HandleAPIException returns after an exception.
            return null;    
        }

        [WebMethod(EnableSession = true)]
        public EntityIDDataSet GetNewestVersionsTemplates(long userID, EntityIDDataSet exisitingItemsAndTimeStamps)  
        {
            // SECURITY RISK - DET ER MED VILJE DET TJEKKES OPTIONAL.
            ValidateSession(userID);

            try
            {
                // The client sends the IDs and timestamps it already holds, and the logic layer
                // answers with an EntityIDDataSet. The Thick variant below returns full client
                // template data sets instead.
                return GlobalSettings.Logic.TemplateLogic.TemplatesSendReceive (userID, exisitingItemsAndTimeStamps);
            }
            catch (Exception e)
            {
                HandleAPIException(e, "DocAPI.asmx/GetNewestVersionsTemplates");
            }

            return null;
        }

        [WebMethod(EnableSession = true)]
        public CTemplateDataset[] GetNewestVersionsTemplatesThick(long userID, EntityIDDataSet exisitingItemsAndTimeStamps)  
        {
            // SECURITY RISK - DET ER MED VILJE DET TJEKKES OPTIONAL.
            ValidateSession(userID);

            try
            {
                return GlobalSettings.Logic.TemplateLogic.TemplatesSendReceiveThick (userID, exisitingItemsAndTimeStamps);
            }
            catch (Exception e)
            {
                HandleAPIException(e, "DocAPI.asmx/GetNewestVersionsTemplatesThick");
            }

            return null;
        }

        [WebMethod(EnableSession = true)]        
        public CTemplateDataset[] CreateTemplateAndFields(long accountID, CTemplateDataset ds)
        {
            // SECURITY RISK - DET ER MED VILJE DET TJEKKES OPTIONAL.
            ValidateSession(accountID);

            try
            {
                if (CommonSessionInfo.GetThreadSession().ClientVersion < new Version("8.8.3.0"))
                    throw new LogicException(Errors.SaveTemplateOldVersion, Common.Logging.ServerErrorCodes.OldClientVersion);

                // SaveTemplate returns the saved client data set, which is wrapped in a
                // one-element array.
                return new CTemplateDataset[] { TemplateModal.Modal.SaveTemplate(accountID, ds) };
            }
            catch (Exception e)
            {
                HandleAPIException(e, "TemplateAPI.asmx/CreateTemplateAndFields");
            }

            return null;
        }

        [WebMethod(EnableSession = true)]
        public CTemplateDataset[] UpdateTemplatesAndFields(long accountID, CTemplateDataset[] cds)
        {
            // SECURITY RISK - DET ER MED VILJE DET TJEKKES OPTIONAL.
            ValidateSession(accountID);

            try
            {
                if (CommonSessionInfo.GetThreadSession().ClientVersion < new Version("8.8.3.0"))
                    throw new LogicException(Errors.SaveTemplateOldVersion, Common.Logging.ServerErrorCodes.OldClientVersion);

                // Each template is saved in order, and its array slot is replaced by the saved
                // result. If one save fails, the earlier saves have already happened, but the
                // client receives null instead of the partly updated array.
                for (int i = 0; i < cds.Length; i++)
                    cds[i] = TemplateModal.Modal.SaveTemplate(accountID, cds[i]);

                return cds;
            }
            catch (Exception e)
            {
                HandleAPIException(e, "TemplateAPI.asmx/UpdateTemplatesAndFields");
            }

            return null;
        }

        [WebMethod(EnableSession = true)]        
        public void EnableTemplates(long accountID, long[] templateIDs, bool enable)
        {
            ValidateSession(accountID);

            // Each ID is passed to SetActive one at a time, with no try/catch around the loop. An
            // exception stops the remaining IDs and propagates to the service layer. A null array
            // makes ToList throw ArgumentNullException.
            templateIDs.ToList().ForEach(i => TemplateModal.Modal.SetActive(accountID, i, enable));
        }

    }
}
