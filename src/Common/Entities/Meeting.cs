using System;
using SelraNia.Common.DataSets;

namespace SelraNia.Common.Entities
{
    public class Meeting : Doc
    {
        public Meeting(DocDataSet data)
            : base(data)
        {
        }

        public DateTime DueDate => throw new NotImplementedException();
    }
}
