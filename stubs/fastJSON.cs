// Stand-in for the fastJSON library, which NuGet does not serve: the members this project calls,
// handing the serialisation on to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace fastJSON
{
    public class JSONParameters
    {
        public bool UseUTCDateTime = true;
        public bool UseEscapedUnicode = true;
        public bool ShowReadOnlyProperties;
        public bool UseExtensions = true;
        /// <summary>
        /// Never read here, so Newtonsoft writes a full $type on each object, whereas fastJSON
        /// gathers type names into one $types table.
        /// </summary>
        public bool UsingGlobalTypes = true;
        public bool UseValuesOfEnums;

        public JSONParameters Clone()
        {
            return (JSONParameters)MemberwiseClone();
        }
    }

    public static class JSON
    {
        public static JSONParameters Parameters = new JSONParameters();

        public static string ToJSON(object obj, JSONParameters parameters)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                DateTimeZoneHandling = parameters.UseUTCDateTime ? DateTimeZoneHandling.Utc : DateTimeZoneHandling.Local,
                StringEscapeHandling = parameters.UseEscapedUnicode ? StringEscapeHandling.EscapeNonAscii : StringEscapeHandling.Default,
                TypeNameHandling = parameters.UseExtensions ? TypeNameHandling.Objects : TypeNameHandling.None,
                ContractResolver = new Resolver(parameters.ShowReadOnlyProperties)
            };
            if (!parameters.UseValuesOfEnums)
            {
                settings.Converters.Add(new StringEnumConverter());
            }
            return JsonConvert.SerializeObject(obj, settings);
        }

        private class Resolver : DefaultContractResolver
        {
            private readonly bool showReadOnly;

            public Resolver(bool showReadOnly)
            {
                this.showReadOnly = showReadOnly;
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                return base.CreateProperties(type, memberSerialization).Where(p => showReadOnly || p.Writable).ToList();
            }
        }
    }
}
