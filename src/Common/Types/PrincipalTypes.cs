using System;

namespace SelraNia.Common.Types
{
    /// <summary>
    /// The principal types as the client data sets name them (see PrincipalTypeEnum).
    /// </summary>
    public enum PrincipalType
    {
        User = (int)PrincipalTypeEnum.User
    }

    public enum UserAccessRightsEnum
    {
        None = 0,
        Delegate = 1
    }

    public enum UserStatusEnum
    {
        Awake = 1,
        IamViewer = 2
    }

    public struct GroupDetails
    {
        public PrincipalDetails GroupPrincipalsDetails;
        public bool CanCreateDoc;
        public bool CanReceiveDoc;
    }

    public struct PrincipalDetails
    {
        public string[] Emails;
        public string LdapID;
    }
}
