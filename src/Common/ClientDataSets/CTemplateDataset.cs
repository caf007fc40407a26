namespace SelraNia.Common.ClientDataSets
{
    public partial class CTemplateDataset
    {
        /// <summary>
        /// Kept in the extended properties, so that it travels with the data set's XML.
        /// </summary>
        public string IdNameFieldsDefaults
        {
            get { return ExtendedProperties["IdNameFieldsDefaults"] as string; }
            set { ExtendedProperties["IdNameFieldsDefaults"] = value; }
        }
    }
}
