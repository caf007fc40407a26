/*
 * Numbers the administrative operations of the access control namespace.
 */
namespace SelraNia.Server.Common.AccessControl
{
    public enum OperationCode
    {
        AdministrateDefaultSiteSetup = 1,
        AdministrateUnitSiteSetup = 2,
        ManageAllSecurityForUnit = 3,
        ManageUnitAccountsAndGroups = 4
    }
}
