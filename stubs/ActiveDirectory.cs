// Stand-in for Active Directory, which can't be had here: the directory's users and groups are read
// from a small text file, the appSetting ActiveDirectoryFile (under App_Data when relative), one
// principal a line, its fields separated by ';' (empty lines and lines starting with '#' skipped):
//   user;<login name>;<display name>;<e-mail>
//   group;<login name>;<display name>;<e-mail or nothing>;<members' e-mail addresses, separated by ','>
using System;
using System.Collections.Generic;
using System.IO;
using SelraNia.Common.Config;
using SelraNia.Shared.Web.Common.Entities.Admin;

namespace SelraNia.Stubs
{
    public static class ActiveDirectory
    {
        /// <summary>
        /// The directory's users and groups (a group with its members, who carry only their e-mail), in the file's order.
        /// </summary>
        public static List<User> ReadAll()
        {
            string file = Path.Combine(AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? string.Empty,
                ConfigReader.GetValue("ActiveDirectoryFile", "directory.txt"));
            List<User> principals = new List<User>();
            foreach (string line in File.ReadAllLines(file))
            {
                string[] fields = line.Split(';');
                if (fields.Length < 4 || line.StartsWith("#"))
                {
                    continue;
                }
                User principal = new User { IsGroup = fields[0].Trim() == "group", LoginName = fields[1].Trim(), DisplayName = fields[2].Trim(), Emails = new List<EmailItem>() };
                principal.UserName = principal.LoginName;
                if (fields[3].Trim() != string.Empty)
                {
                    principal.Emails.Add(new EmailItem(fields[3].Trim()));
                }
                foreach (string member in principal.IsGroup && fields.Length > 4 ? fields[4].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries) : new string[0])
                {
                    principal.Members.Add(new User { Emails = new List<EmailItem> { new EmailItem(member.Trim()) } });
                }
                principals.Add(principal);
            }
            return principals;
        }
    }
}
