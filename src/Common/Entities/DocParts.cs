/*
 * Wraps document rows in small read-only views. Attachment reads any DataRow by column,
 * DocCustomField reads a typed custom field row and replaces nulls with defaults, and DocRight
 * holds one access right.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SelraNia.Common.DataSets;
using SelraNia.Common.Types;

namespace SelraNia.Common.Entities
{
    /// <summary>
    /// A user's right on a document.
    /// </summary>
    public class DocRight
    {
        public DocRightsEnum AccessRight { get; set; }
    }

    /// <summary>
    /// An attachment row of a document or a template.
    /// </summary>
    public class Attachment
    {
        /// <summary>
        /// Each property reads this row when it is accessed, so later changes to the row show
        /// through.
        /// </summary>
        private readonly DataRow row;

        public Attachment(DataRow row)
        {
            this.row = row;
        }

        public long EntityID
        {
            // The first column is read as the ID, whichever table the row comes from.
            get { return Convert.ToInt64(row[0]); }
        }

        public string Name
        {
            // The as cast gives null for a DBNull value.
            get { return row["Name"] as string; }
        }

        public string Notes
        {
            get { return row["Notes"] as string; }
        }

        public AttachmentTypeEnum AttachType
        {
            get { return (AttachmentTypeEnum)Convert.ToInt32(row["AttachType"]); }
        }
    }

    /// <summary>
    /// A custom field value of a document.
    /// </summary>
    public class DocCustomField
    {
        private readonly DocDataSet.ABCustomFieldsRow row;

        public DocCustomField(DocDataSet.ABCustomFieldsRow row)
        {
            this.row = row;
        }

        public long FieldID
        {
            get { return row.FieldID; }
        }

        public long IntValue
        {
            // Null values read as 0, Entity.NULL_DATE or null, so callers cannot tell an unset
            // value from a zero value.
            get { return row.IsIntValueNull() ? 0 : row.IntValue; }
        }

        public double FloatValue
        {
            get { return row.IsFloatValueNull() ? 0 : row.FloatValue; }
        }

        public DateTime DateValue
        {
            get { return row.IsDateValueNull() ? Entity.NULL_DATE : row.DateValue; }
        }

        public string StringValue
        {
            get { return row.IsStringValueNull() ? null : row.StringValue; }
        }
    }

    public class DocCustomFieldCollection : List<DocCustomField>
    {
    }
}
