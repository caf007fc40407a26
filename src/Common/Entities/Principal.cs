using SelraNia.Common.DataSets;

namespace SelraNia.Common.Entities
{
    public class Principal : Entity
    {
        public Principal(PrincipalDataSet data)
            : base(data)
        {
        }

        public PrincipalDataSet.ABPrincipalsRow PrincipalRow
        {
            get { return (PrincipalDataSet.ABPrincipalsRow)Row; }
        }

        public long PrincipalID
        {
            get { return PrincipalRow.PrincipalID; }
        }

        public string PrincipalName
        {
            get { return PrincipalRow.IsPrincipalNameNull() ? string.Empty : PrincipalRow.PrincipalName; }
        }

        public bool IsAdministrator
        {
            get { return !PrincipalRow.IsIsAdministratorNull() && PrincipalRow.IsAdministrator; }
        }

        /// <summary>
        /// Whether the principal has given rights on itself to the other principal (a delegate).
        /// </summary>
        public bool HasAccessRights(long principalIDWithRights)
        {
            PrincipalDataSet.ABAccessRightsRow right = ((PrincipalDataSet)Data).ABAccessRights.FindByPrincipalIDPrincipalIDWithRights(PrincipalID, principalIDWithRights);
            return right != null && !right.IsRightsNull() && right.Rights != 0;
        }
    }
}
