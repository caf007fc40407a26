using System;
using System.Collections.Generic;
using SelraNia.Common.DataSets;
using SelraNia.Server.WebApp;

namespace SelraNia.Common.Entities
{
    public class Task : Doc
    {
        public Task(DocDataSet data)
            : base(data)
        {
        }

        public string Subject => throw new NotImplementedException();

        public string DescriptionHtml => throw new NotImplementedException();

        public long From => throw new NotImplementedException();

        public ItemStatus Status => throw new NotImplementedException();

        public ItemPriority Priority => throw new NotImplementedException();

        public DateTime StartDate => throw new NotImplementedException();

        public DateTime DueDate => throw new NotImplementedException();

        public long[] Recipients => throw new NotImplementedException();

        public long[] Viewers => throw new NotImplementedException();

        public List<Doc> ParentDocs => throw new NotImplementedException();

        public DocCustomFieldCollection DocCustomFields => throw new NotImplementedException();
    }
}
