using System;
using System.Data;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using SelraNia.Common.Entities;
using SelraNia.Common.Types;

namespace SelraNia.Common.Helpers
{
    public static class DataSetHelper
    {
        /// <summary>
        /// Reads the XML of a data set, its extended properties included: the data set's own
        /// serialized form, the schema (which carries the extended properties) and the diffgram
        /// (which keeps each row's state).
        /// </summary>
        public static void ReadXmlWithExtendedProperties(DataSet ds, string xml)
        {
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                reader.MoveToContent();
                ((IXmlSerializable)ds).ReadXml(reader);
            }
        }
    }

    public static class DocHelper
    {
        /// <summary>
        /// The display text of a lookup or bool field's value: True or False, or the lookup value's
        /// text (empty when there is none).
        /// </summary>
        public static string TranslateLookupValue(Field field, long value)
        {
            if (field.DataType == FieldDataTypeEnum.Bool)
            {
                return (value != 0).ToString();
            }
            LookupValue lookup = LookupValueCache.GetLookupValue(value);
            return lookup == null ? string.Empty : lookup.Value;
        }
    }

    public static class GuidHelper
    {
        /// <summary>
        /// A new unique document reference.
        /// </summary>
        public static string CreateReference()
        {
            return Guid.NewGuid().ToString();
        }
    }
}
