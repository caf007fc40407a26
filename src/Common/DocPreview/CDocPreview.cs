/*
 * Builds an HTML fragment that previews a client document. Each detail goes into one table row
 * through Line, and activities are written as paragraphs after the description. Text values and
 * labels go through Encode, and every date uses the short date and time "g" format of the thread's
 * UI culture.
 */
using System;
using System.Globalization;
using System.Net;
using System.Text;
using System.Threading;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Types;

namespace SelraNia.Common.DocPreview
{
    public enum PreviewHost
    {
        ActionWall = 1
    }

    public static class CDocPreview
    {
        /// <summary>
        /// The HTML preview of the client document for the host, in the current UI culture.
        /// </summary>
        /// <remarks>The subject, then a table of the status, dates, users by right, custom fields and
        /// attachments, the description (HTML as it is) and the activities.</remarks>
        public static string HostPreview(CDocDataSet ds, PreviewHost host)
        {
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            CDocDataSet.DocsRow doc = ds.PrimaryDoc;
            StringBuilder html = new StringBuilder("<div class=\"preview\"><h1>").Append(Encode(doc.IsSubjectNull() ? null : doc.Subject)).Append("</h1><table>");
            Line(html, "Status", doc.IsStatusNull() ? null : ((StatusEnum)doc.Status).ToString());
            Line(html, "Start", doc.IsStartDateNull() ? null : doc.StartDate.ToString("g", culture));
            Line(html, "Due", doc.IsDueDateNull() ? null : doc.DueDate.ToString("g", culture));
            foreach (CDocDataSet.RightsRow right in ds.Rights)
            {
                CDocDataSet.UsersRow user = ds.Users.FindByPrincipalID(right.PrincipalID);
                // Each right row becomes one line. Its label is the right's enum name, and its
                // value is the user's PrincipalName, or the numeric PrincipalID when the user row
                // or its name is missing.
                Line(html, ((DocRightsEnum)right.Right).ToString(), user == null || user.IsPrincipalNameNull() ? right.PrincipalID.ToString() : user.PrincipalName);
            }
            foreach (CDocDataSet.CustomFieldsRow field in ds.CustomFields)
            {
                Field definition = FieldCache.GetField(field.FieldID);
                // The label is the Name of the field definition in FieldCache, or the FieldID when
                // none loads. The value is the first that applies: a date, a non-empty string, a
                // non-zero float, then the integer. For example, an empty string, float 0 and int
                // 5 give "5", and all nulls give an empty cell.
                Line(html, definition == null ? field.FieldID.ToString() : definition.Data.Tables[0].Rows[0]["Name"].ToString(),
                    !field.IsDateValueNull() ? field.DateValue.ToString("g", culture) : !field.IsStringValueNull() && field.StringValue != string.Empty ? field.StringValue
                    : !field.IsFloatValueNull() && field.FloatValue != 0 ? field.FloatValue.ToString(culture) : field.IsIntValueNull() ? null : field.IntValue.ToString(culture));
            }
            foreach (CDocDataSet.AttachmentsRow attachment in ds.Attachments)
            {
                Line(html, "Attachment", attachment.IsNameNull() ? null : attachment.Name);
            }
            html.Append("</table><div>").Append(doc.IsDescriptionHTMLNull() ? string.Empty : doc.DescriptionHTML).Append("</div>");
            foreach (CDocDataSet.ActivitiesRow activity in ds.Activities)
            {
                html.Append("<p>").Append(activity.IsCreatedOnNull() ? string.Empty : activity.CreatedOn.ToString("g", culture)).Append(" ")
                    .Append(Encode(activity.IsDescriptionNull() ? null : activity.Description)).Append("</p>");
            }
            return html.Append("</div>").ToString();
        }

        /// <summary>
        /// Appends one table row. Both cells are encoded, so a null value gives an empty cell.
        /// </summary>
        private static void Line(StringBuilder html, string label, string value)
        {
            html.Append("<tr><th>").Append(Encode(label)).Append("</th><td>").Append(Encode(value)).Append("</td></tr>");
        }

        /// <summary>
        /// Null is treated as an empty string, so callers may pass null values directly.
        /// </summary>
        private static string Encode(string text)
        {
            return WebUtility.HtmlEncode(text ?? string.Empty);
        }
    }
}
