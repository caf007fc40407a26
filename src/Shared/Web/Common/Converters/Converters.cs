using System;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.Entities;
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
        public static CTemplateDataset ToTemplateDataset(FullTemplate template, long accountID) => throw new NotImplementedException();
    }
}
