/*
 * Presents a task document through typed properties read from its columns. The people involved
 * come from the principals that hold a given right: Administrator for the creator, To for
 * recipients and CC for viewers.
 */
using System;
using SelraNia.Common.DataSets;
using SelraNia.Common.Types;
using SelraNia.Server.WebApp;

namespace SelraNia.Common.Entities
{
    public class Task : Doc
    {
        public Task(DocDataSet data)
            : base(data)
        {
        }

        public string Subject => Get<string>("Subject");

        public string DescriptionHtml => Get<string>("DescriptionHTML");

        /// <summary>
        /// The task's creator: the principal with the Administrator right; 0 when none has it.
        /// </summary>
        public long From
        {
            get
            {
                long[] creators = PrincipalsWith(DocRightsEnum.Administrator);
                // When several principals hold the right, only the first ID that PrincipalsWith
                // returns counts.
                return creators.Length == 0 ? 0 : creators[0];
            }
        }

        /// <summary>
        /// Hides the base Status and returns it cast to ItemStatus.
        /// </summary>
        public new ItemStatus Status => (ItemStatus)base.Status;

        public ItemPriority Priority => (ItemPriority)Get<int>("Priority");

        public DateTime StartDate => Get<DateTime>("StartDate");

        public DateTime DueDate => Get<DateTime>("DueDate");

        public long[] Recipients => PrincipalsWith(DocRightsEnum.To);

        public long[] Viewers => PrincipalsWith(DocRightsEnum.CC);
    }
}
