using System;
using System.Collections.Generic;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Types;

namespace SelraNia.Server.Logic
{
    public class TemplateLogic
    {
        /// <summary>
        /// The default values of the template's fields as IDs and names, for a client template
        /// with an influencing field.
        /// </summary>
        public static string GetIdNameFieldsDefaults(long templateID) => throw new NotImplementedException();

        public Template GetTemplate(long templateID)
        {
            return TemplateCache.GetTemplate(templateID);
        }

        public List<Template> GetTemplates(EntityIDDataSet idDS)
        {
            return TemplateCache.Cache.GetEntities(idDS).ConvertAll(entity => (Template)entity);
        }

        public EntityNameDataSet GetFavoriteTemplates() => throw new NotImplementedException();

        public Template AddFieldMulti(long templateID, FieldDetailsForTemplate[] fieldsDetails) => throw new NotImplementedException();

        public CEntityList GetAllAvailableTemplates(long accountID, TemplateAccessRightsEnum[] accessRights, TemplateState templateState) => throw new NotImplementedException();

        /// <summary>
        /// The IDs of the templates that the client lacks or holds in an older version.
        /// </summary>
        public EntityIDDataSet TemplatesSendReceive(long userID, EntityIDDataSet existingItemsAndTimeStamps) => throw new NotImplementedException();

        public CTemplateDataset[] TemplatesSendReceiveThick(long userID, EntityIDDataSet existingItemsAndTimeStamps) => throw new NotImplementedException();
    }
}
