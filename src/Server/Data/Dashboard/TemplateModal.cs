using System;
using SelraNia.Common.ClientDataSets;
using SelraNia.Shared.Web.Common.Entities.Templates;

namespace SelraNia.Server.Data.Dashboard
{
    public class TemplateModal
    {
        public static readonly TemplateModal Modal = new TemplateModal();

        public void SetIsFavorite(long accountID, long templateID, bool isFavorite) => throw new NotImplementedException();

        public FullTemplate GetTemplate(long accountID, long templateID, bool forEdit) => throw new NotImplementedException();

        public TemplatesFields GetTemplates(long accountID, bool forEdit, bool onlyFavorites) => throw new NotImplementedException();

        /// <summary>
        /// Saves the template and its fields; returns them as saved.
        /// </summary>
        public CTemplateDataset SaveTemplate(long accountID, CTemplateDataset ds) => throw new NotImplementedException();

        public void SetActive(long accountID, long templateID, bool active) => throw new NotImplementedException();
    }

    /// <summary>
    /// The templates of a user with their fields.
    /// </summary>
    public class TemplatesFields
    {
        public FieldsRelation GetFieldsRelation(long templateID, long fieldID) => throw new NotImplementedException();
    }
}
