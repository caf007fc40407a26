/*
 * Plain data types for administration: a User that can also describe a group with its members, a
 * wrapper for one e-mail address, and a holder for a principal's ID.
 */
using System.Collections.Generic;

namespace SelraNia.Shared.Web.Common.Entities.Admin
{
    /// <summary>
    /// A user or group as the administration creates it.
    /// </summary>
    public class User
    {
        public long PrincipalID { get; set; }

        public string DisplayName { get; set; }

        public string UserName { get; set; }

        public string LoginName { get; set; }

        public List<EmailItem> Emails { get; set; }

        public bool IsDisabled { get; set; }

        public bool IsNT { get; set; }

        public bool IsGroup { get; set; }

        /// <summary>
        /// Created empty with each User and get-only, so callers can add members to it but cannot
        /// replace it or set it to null.
        /// </summary>
        public List<User> Members { get; } = new List<User>();
    }

    public class EmailItem
    {
        public EmailItem(string address)
        {
            Address = address;
        }

        public string Address { get; set; }
    }

    public class FullPrincipal
    {
        public long PrincipalID { get; set; }
    }

    public class KeyValue
    {
    }
}
