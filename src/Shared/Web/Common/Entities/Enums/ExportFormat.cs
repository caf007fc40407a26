/*
 * Formats an export can take; Excel, numbered 1, is the only one.
 */
namespace SelraNia.Shared.Web.Common.Entities.Enums
{
    public enum ExportFormat
    {
        Excel = 1
    }
}
