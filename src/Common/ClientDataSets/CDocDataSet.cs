namespace SelraNia.Common.ClientDataSets
{
    public partial class CDocDataSet
    {
        /// <summary>
        /// The document the data set was made for: the first row of Docs, or null when it has none.
        /// </summary>
        public DocsRow PrimaryDoc
        {
            get { return Docs.Count > 0 ? Docs[0] : null; }
        }
    }
}
