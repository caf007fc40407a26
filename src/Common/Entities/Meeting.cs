/*
 * A document view that adds the meeting's due date, read from the DueDate column.
 */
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

        public DateTime DueDate
        {
            get { return Get<DateTime>("DueDate"); }
        }
    }
}
