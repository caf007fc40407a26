using fastJSON;

namespace SelraNia.Shared.Web.Common.Helpers
{
    public static class JSONHelper
    {
        /// <summary>
        /// JSON of the object with its read-only properties (as anonymous types have), without type extensions.
        /// </summary>
        public static string ToJSONReadOnly(object obj, bool useUtcDateTime)
        {
            JSONParameters parameters = JSON.Parameters.Clone();
            parameters.ShowReadOnlyProperties = true;
            parameters.UseExtensions = false;
            parameters.UseUTCDateTime = useUtcDateTime;
            return JSON.ToJSON(obj, parameters);
        }

        /// <summary>
        /// JSON of the object with enums as their numbers.
        /// </summary>
        public static string ToJSONEnumInt(object obj, bool useUtcDateTime)
        {
            JSONParameters parameters = JSON.Parameters.Clone();
            parameters.UseValuesOfEnums = true;
            parameters.UseUTCDateTime = useUtcDateTime;
            return JSON.ToJSON(obj, parameters);
        }
    }
}
