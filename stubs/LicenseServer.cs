// Stand-in for the maker's licence server, which can't be had here. It knows no licence, so it
// refuses every domain: the jobs behind ServerLicense end in a licence fault.
namespace SelraNia.Stubs
{
    public static class LicenseServer
    {
        public static bool IsDomainLicensed(string domain, string license)
        {
            return false;
        }
    }
}
