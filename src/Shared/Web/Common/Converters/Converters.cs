/*
 * Converts web-layer entities into server ones: a FullPrincipal into its cached Principal, and a
 * FullTemplate into the client dataset a thick client receives. The template dataset combines the
 * cached template's rows, the FullTemplate's defaults and the rows of every cached field the
 * template uses.
 */
using System;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.Entities;
using SelraNia.Server.Data;
using SelraNia.Shared.Web.Common.Entities.Admin;
using SelraNia.Shared.Web.Common.Entities.Templates;

namespace SelraNia.Shared.Web.Common.Converters
{
    public static class FullPrincipalToUser
    {
        public static Principal Convert(FullPrincipal principal)
        {
            return PrincipalCache.GetPrincipal(principal.PrincipalID);
        }
    }

    public static class FullTemplateTOTemplateDatasetConverter
    {
        /// <summary>
        /// The template's and its fields' rows, with the full template's defaults.
        /// </summary>
        public static CTemplateDataset ToTemplateDataset(FullTemplate template, long accountID)
        {
            Template entity = TemplateCache.GetTemplate(template.TemplateID);
            CTemplateDataset ds = new CTemplateDataset();
            DataUtil.CopyToClient(entity.Data, ds);
            // Clears any defaults the copy brought from the cached template, so only the
            // FullTemplate's defaults remain.
            ds.TemplateDefaults.Clear();
            foreach (FieldDefault fieldDefault in template.FieldDefaults)
            {
                ds.TemplateDefaults.AddTemplateDefaultsRow(template.TemplateID, fieldDefault.FieldID, fieldDefault.LookupID, fieldDefault.Value);
            }
            foreach (TemplateField templateField in entity.Fields)
            {
                Field field = FieldCache.GetField(templateField.FieldID);
                // A field missing from FieldCache is skipped rather than failing the whole
                // conversion.
                if (field != null)
                {
                    DataUtil.CopyToClient(field.Data, ds);
                }
            }
            return ds;
        }
    }
}
