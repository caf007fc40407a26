/*
 * Serves templates to callers. Single templates and ID lists come from TemplateCache, while
 * favorites and rights-filtered lists come from TemplateModal. AddFieldMulti edits a template's
 * field rows in the store and then drops the cached copy, so the following GetTemplate builds it
 * again from the saved data. The send/receive methods compare the client's timestamps with the
 * server's and return only the templates the client lacks or holds in an older form, either as ID
 * rows or as full client datasets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Types;
using SelraNia.Server.Data;
using SelraNia.Server.Data.Dashboard;
using SelraNia.Shared.Web.Common.Converters;
using SelraNia.Shared.Web.Common.Helpers;

namespace SelraNia.Server.Logic
{
    public class TemplateLogic
    {
        /// <summary>
        /// The default values of the template's fields as IDs and names, for a client template
        /// with an influencing field.
        /// </summary>
        public static string GetIdNameFieldsDefaults(long templateID)
        {
            // Only defaults whose LookupID is not -1 are kept. Each becomes an object of FieldID,
            // ID (the LookupID) and Name (the default's Value).
            return JSONHelper.ToJSONReadOnly(TemplateModal.Modal.GetTemplate(0, templateID, false).FieldDefaults.Where(fieldDefault => fieldDefault.LookupID != -1)
                .Select(fieldDefault => new { fieldDefault.FieldID, ID = fieldDefault.LookupID, Name = fieldDefault.Value }).ToList(), false);
        }

        public Template GetTemplate(long templateID)
        {
            return TemplateCache.GetTemplate(templateID);
        }

        public List<Template> GetTemplates(EntityIDDataSet idDS)
        {
            return TemplateCache.Cache.GetEntities(idDS).ConvertAll(entity => (Template)entity);
        }

        public EntityNameDataSet GetFavoriteTemplates()
        {
            return ToNames(TemplateCache.Cache.GetEntities(TemplateModal.TemplateIDs(TemplateModal.Favorites(0).ABTemplateFavorites)));
        }

        private static EntityNameDataSet ToNames(IEnumerable<Template> templates)
        {
            // Empty input gives an empty dataset, not null; each row also carries the template's
            // timestamp.
            EntityNameDataSet ds = new EntityNameDataSet();
            foreach (Template template in templates)
            {
                ds.List.AddListRow(template.EntityID, template.Name, template.Timestamp);
            }
            return ds;
        }

        public Template AddFieldMulti(long templateID, FieldDetailsForTemplate[] fieldsDetails)
        {
            TemplateDataSet data = TemplateModal.LoadForEdit(0, templateID);
            foreach (FieldDetailsForTemplate details in fieldsDetails)
            {
                // An existing row for the field is updated in place. Otherwise a row is added
                // under the loaded template with 0 and false in its other columns, and Usage and
                // Enabled are then set from the details. A FieldID repeated in the array finds the
                // row added for it, so the last entry wins.
                TemplateDataSet.ABTemplateFieldsRow row = data.ABTemplateFields.FindByTemplateIDFieldID(templateID, details.FieldID)
                    ?? data.ABTemplateFields.AddABTemplateFieldsRow(data.ABTemplates[0], details.FieldID, 0, false);
                row.Usage = (int)details.Usage;
                row.Enabled = details.Enabled;
            }
            // Saving before dropping the cache entry means the GetTemplate below reads the saved
            // rows, and that result is returned.
            EntityStore.Save(data);
            TemplateCache.Cache.Remove(templateID);
            return GetTemplate(templateID);
        }

        public CEntityList GetAllAvailableTemplates(long accountID, TemplateAccessRightsEnum[] accessRights, TemplateState templateState)
        {
            // ORs the rights into one mask: two rights valued 1 and 4 give 5, and an empty array
            // gives 0.
            int rights = accessRights.Aggregate(0, (mask, right) => mask | (int)right);
            return new CEntityList
            {
                Entities = ToNames(TemplateModal.TemplatesWithRights(accountID, rights).Where(template => templateState != TemplateState.Active || template.IsActive))
            };
        }

        /// <summary>
        /// The IDs of the templates that the client lacks or holds in an older version.
        /// </summary>
        public EntityIDDataSet TemplatesSendReceive(long userID, EntityIDDataSet existingItemsAndTimeStamps)
        {
            EntityIDDataSet ds = new EntityIDDataSet();
            foreach (Template template in NewerTemplates(userID, existingItemsAndTimeStamps))
            {
                ds.IDS.AddIDSRow(template.EntityID, template.Timestamp);
            }
            return ds;
        }

        public CTemplateDataset[] TemplatesSendReceiveThick(long userID, EntityIDDataSet existingItemsAndTimeStamps)
        {
            // Each newer template is loaded in full for the user and converted, with userID also
            // passed as the converter's account.
            return NewerTemplates(userID, existingItemsAndTimeStamps).ConvertAll(template => FullTemplateTOTemplateDatasetConverter
                .ToTemplateDataset(TemplateModal.Modal.GetTemplate(userID, template.EntityID, false), userID)).ToArray();
        }

        /// <summary>
        /// The templates that the user may view and the client lacks or holds in an older version.
        /// </summary>
        private static List<Template> NewerTemplates(long userID, EntityIDDataSet existingItemsAndTimeStamps)
        {
            // Example: if the client holds ID 5 with TStamp 100 and the server's timestamp is 120,
            // it is sent; with TStamp 120 it is skipped. An ID the client lacks, or one with a
            // null TStamp, is always sent.
            return TemplateModal.TemplatesWithRights(userID, (int)TemplateAccessRightsEnum.View).FindAll(template =>
            {
                EntityIDDataSet.IDSRow row = existingItemsAndTimeStamps.IDS.FindByEntityID(template.EntityID);
                return row == null || row.IsTStampNull() || row.TStamp < template.Timestamp;
            });
        }
    }
}
