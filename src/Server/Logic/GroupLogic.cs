/*
 * Manages groups and the rights one principal gives another, on top of PrincipalLogic. Each
 * operation loads the principal's data set through Load, which throws for an unknown ID, then
 * edits its rights or member rows. It ends in Save, which stores the set, drops the principal from
 * PrincipalCache and reads it back through GetPrincipal, so the caller gets the new state.
 * Creating a group is passed to UsersLogic as a user record marked as a group.
 */
using System;
using System.Collections.Generic;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Logging;
using SelraNia.Common.Types;
using SelraNia.Server.AdminConsole.AdminModal;
using SelraNia.Server.Common.AccessControl;
using SelraNia.Server.Data;
using SelraNia.Server.Logic.AccessControl;
using SelraNia.Shared.Web.Common.Entities.Admin;

namespace SelraNia.Server.Logic
{
    public class GroupLogic : PrincipalLogic
    {
        /// <summary>
        /// Gives the principal's rights to another principal (None takes them away, with
        /// removeFromRelatedObjects also from the objects they reached: a group's members).
        /// Only the session's account itself, or an administrator, gives its rights.
        /// </summary>
        public Principal SetAccessRights(long principalID, long principalIDWithRights, UserAccessRightsEnum accessRights, bool removeFromRelatedObjects)
        {
            CommonSessionInfo session = CommonSessionInfo.GetThreadSession();
            // The session's own account passes. Any other principal needs the session's user, by
            // UserID rather than AccountID, to hold ManageAllSecurityForUnit.
            if (session.AccountID != principalID && !AccessController.Instance.CanPerform(session.UserID, OperationCode.ManageAllSecurityForUnit))
            {
                throw new InvalidSessionException(string.Format("Account {0} may not give the rights of principal {1}.", session.AccountID, principalID));
            }
            PrincipalDataSet ds = Load(principalID);
            // There is at most one row for each pair of principal and principal with rights.
            PrincipalDataSet.ABAccessRightsRow row = ds.ABAccessRights.FindByPrincipalIDPrincipalIDWithRights(principalID, principalIDWithRights);
            if (accessRights == UserAccessRightsEnum.None)
            {
                if (row != null)
                {
                    row.Delete();
                }
                // Each member gets None with removeFromRelatedObjects false, so the removal goes
                // one level down only. Each member call checks the session again, which throws
                // unless the session's account is that member or the user may manage all security.
                // Each member is also saved on its own, before the group.
                if (removeFromRelatedObjects)
                {
                    foreach (PrincipalDataSet.ABGroupMembersRow member in ds.ABGroupMembers)
                    {
                        SetAccessRights(member.PrincipalID, principalIDWithRights, accessRights, false);
                    }
                }
            }
            else if (row == null)
            {
                // The new rights row hangs under the loaded principal's row.
                ds.ABAccessRights.AddABAccessRightsRow(ds.ABPrincipals[0], principalIDWithRights, (int)accessRights);
            }
            else
            {
                row.Rights = (int)accessRights;
            }
            return Save(ds);
        }

        public long CreateGroup(string name, string[] emails, bool canCreateDoc, bool canReceiveDoc, string ldapID)
        {
            // The name serves as both the display name and the login name, and each e-mail address
            // becomes an EmailItem.
            User group = new User { DisplayName = name, LoginName = name, Emails = new List<EmailItem>(Array.ConvertAll(emails, email => new EmailItem(email))), IsGroup = true };
            UsersLogic.CreateGroup(group, new List<KeyValue>(), false, ldapID);
            // Reads PrincipalID from the same object after UsersLogic.CreateGroup has run.
            return group.PrincipalID;
        }

        public int GetMemberCount(long groupID)
        {
            // Counts the group's direct member rows only, so members of a member group are not
            // included.
            return GetMembers(groupID).IDS.Count;
        }

        public EntityIDDataSet GetMembers(long groupID)
        {
            EntityIDDataSet ids = new EntityIDDataSet();
            foreach (PrincipalDataSet.ABGroupMembersRow member in Load(groupID).ABGroupMembers)
            {
                // Each member ID is added with 0 in the row's second column.
                ids.IDS.AddIDSRow(member.PrincipalID, 0);
            }
            return ids;
        }

        public Principal AddMembers(long groupID, long[] principalIDs)
        {
            PrincipalDataSet ds = Load(groupID);
            foreach (long principalID in principalIDs)
            {
                // Principals already in the group are skipped, so repeated IDs are added once.
                if (ds.ABGroupMembers.FindByGroupIDPrincipalID(groupID, principalID) == null)
                {
                    ds.ABGroupMembers.AddABGroupMembersRow(ds.ABPrincipals[0], principalID);
                }
            }
            return Save(ds);
        }

        public Principal RemoveMembers(long groupID, long[] principalIDs)
        {
            PrincipalDataSet ds = Load(groupID);
            foreach (long principalID in principalIDs)
            {
                PrincipalDataSet.ABGroupMembersRow member = ds.ABGroupMembers.FindByGroupIDPrincipalID(groupID, principalID);
                if (member != null)
                {
                    // IDs that are not members are ignored.
                    member.Delete();
                }
            }
            return Save(ds);
        }

        private static PrincipalDataSet Load(long principalID)
        {
            PrincipalDataSet ds = EntityStore.Load<PrincipalDataSet>(principalID);
            if (ds == null)
            {
                // Raised with GeneralError when the store has no such principal, before any change
                // is made.
                throw new LogicException(string.Format("Unknown principal {0}.", principalID), ServerErrorCodes.GeneralError);
            }
            return ds;
        }

        private Principal Save(PrincipalDataSet ds)
        {
            EntityStore.Save(ds);
            // The cache entry is removed after the save, so GetPrincipal reads the stored state
            // rather than an older cached copy.
            PrincipalCache.Cache.Remove(ds.ABPrincipals[0].PrincipalID);
            return GetPrincipal(ds.ABPrincipals[0].PrincipalID);
        }
    }
}
