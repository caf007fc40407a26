using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Types;

namespace SelraNia.Common.Helpers
{
    /// <summary>
    /// Sets on a details value the defaults that a template gives items of a document type.
    /// </summary>
    /// <remarks>The template's defaults of the item's own fields (LookupID -1) number them as the client
    /// does: from 1, in the order the details declare them (TaskDetails: 1 Subject, 2 DescriptionHtml, ...).</remarks>
    public class TypeDefaults<T>
    {
        private readonly Template template;

        public TypeDefaults(Template template, DocTypeEnum docType)
        {
            this.template = template;
        }

        /// <summary>
        /// Each field that the details leave empty (null, no elements or its type's default) takes the
        /// template's default; an array's elements are separated by commas.
        /// </summary>
        public void ApplyDefaults(ref T details)
        {
            FieldInfo[] fields = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance).OrderBy(field => field.MetadataToken).ToArray();
            object boxed = details;
            foreach (TemplateDataSet.ABTemplateDefaultsRow row in template.Data.ABTemplateDefaults)
            {
                if (row.LookupID != -1 || row.FieldID < 1 || row.FieldID > fields.Length || row.IsValueNull())
                {
                    continue;
                }
                FieldInfo field = fields[row.FieldID - 1];
                object value = field.GetValue(boxed);
                if (value == null || (value is Array && ((Array)value).Length == 0)
                    || (field.FieldType.IsValueType && value.Equals(Activator.CreateInstance(field.FieldType))))
                {
                    field.SetValue(boxed, Parse(row.Value, field.FieldType));
                }
            }
            details = (T)boxed;
        }

        private static object Parse(string value, Type type)
        {
            if (!type.IsArray)
            {
                return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
            }
            string[] parts = value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            Array array = Array.CreateInstance(type.GetElementType(), parts.Length);
            for (int i = 0; i < parts.Length; i++)
            {
                array.SetValue(Parse(parts[i].Trim(), type.GetElementType()), i);
            }
            return array;
        }
    }
}
