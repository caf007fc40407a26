using System;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Types;

namespace SelraNia.Server.Logic
{
    public class GroupLogic : PrincipalLogic
    {
        /// <summary>
        /// Gives the principal's rights to another principal (None takes them away, with
        /// removeFromRelatedObjects also from the objects they reached).
        /// </summary>
        public Principal SetAccessRights(long principalID, long principalIDWithRights, UserAccessRightsEnum accessRights, bool removeFromRelatedObjects) => throw new NotImplementedException();

        public long CreateGroup(string name, string[] emails, bool canCreateDoc, bool canReceiveDoc, string ldapID) => throw new NotImplementedException();

        public int GetMemberCount(long groupID) => throw new NotImplementedException();

        public EntityIDDataSet GetMembers(long groupID) => throw new NotImplementedException();

        public Principal AddMembers(long groupID, long[] principalIDs) => throw new NotImplementedException();

        public Principal RemoveMembers(long groupID, long[] principalIDs) => throw new NotImplementedException();
    }
}
