using System.IO;
using SelraNia.Common.ClientDataSets;

namespace SelraNia.Common.Search
{
    /// <summary>
    /// The criteria of a search (its first Search row), read from their XML.
    /// </summary>
    public class SearchInformation
    {
        public SearchInformation(CSearchDataSet search)
        {
            CSearchCriteriasDataSet criterias = new CSearchCriteriasDataSet();
            criterias.ReadXml(new StringReader(search.Search[0].Criterias));
            // Both views work on the same criteria, so what is added through one is written by the other.
            SimpleSearchInfo = AdvancedSearchInfo = new SearchCriteriaInfo(criterias);
        }

        public SearchCriteriaInfo SimpleSearchInfo { get; private set; }

        public SearchCriteriaInfo AdvancedSearchInfo { get; private set; }
    }

    public class SearchCriteriaInfo
    {
        public SearchCriteriaInfo(CSearchCriteriasDataSet dataSource)
        {
            DataSource = dataSource;
        }

        public CSearchCriteriasDataSet DataSource { get; private set; }
    }
}
