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

        /// <summary>
        /// The principal's ID as the ID of a user.
        /// </summary>
        public long UserID
        {
            get { return PrincipalID; }
        }

        public string EmailPrimary
        {
            get { return PrincipalRow.IsEmailNull() ? string.Empty : PrincipalRow.Email; }
        }

        /// <summary>
        /// The culture name of the user's interface language.
        /// </summary>
        public string Interface
        {
            get { return PrincipalRow.IsInterfaceNull() ? string.Empty : PrincipalRow.Interface; }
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
