using MFilesAPI;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenleno.ExtensionKit.Common
{
    /// <summary>
    /// Expands user groups into users or login accounts and resolves workflow state assignees.
    /// Member IDs follow the rule that a non-negative ID is a user and a negative ID is a nested
    /// group.
    /// </summary>
    public static class UserHelpers
    {
                // Gets all recursive users of a userGroup and userGroups of the userGroup
        public static Dictionary<int, LoginAccount> GetAllGroupUserLoginAccounts(this Vault vault, UserGroup group)
        {
            // Reused for each member. It holds only the last lookup result and is never returned.
            LoginAccount loginAccount = null;

            // Returns null rather than empty when vault or group is missing; recursive callers
            // turn that null into an empty dictionary.
            if (vault == null || group == null)
                return null;

            // Current found users in dictionary that has the data already from the group
            Dictionary<int, LoginAccount> results = new Dictionary<int, LoginAccount>();

            // Default cast of members. If empty we return empty list
            var ids = ((IUserGroup)group).Members?.Cast<int>() ?? Array.Empty<int>();

            // Nested group IDs are negative and never collide with user keys, so the dupe check
            // only skips users already added. A group nested in itself would recurse without end.
            foreach (var id in ids)
            {
                // Checking for dupes, since a unit can be added to more then 
                // one group. This way we only have it once
                if (results.ContainsKey(id))
                    continue;

                // Checking for single user
                if (id >= 0)
                {
                    // A failed lookup is logged and yields null, so one broken user does not stop
                    // the scan.
                    loginAccount = TryGetLoginAccountOfUser(vault, id);

                    if (loginAccount == null)
                        continue;

                    // Keyed by user ID, so a user reached through several groups is stored once.
                    results[id] = loginAccount;
                }
                else
                {
                    // This is a group, so let's check if this group has other possible users
                    var groupMembers = TryGetAllGroupUserLoginAccounts(vault, id);

                    if (groupMembers != null)
                    {
                        foreach (var kvp in groupMembers)
                        {
                            // Indexer assignment overwrites rather than throws when a user already
                            // came from another branch.
                            results[kvp.Key] = kvp.Value;
                        }
                    }
                }

            }
            return results;
        }

        /// <summary>
        /// Same traversal as the login account version, but it collects only user IDs and makes no
        /// per-user calls.
        /// </summary>
        public static HashSet<int> GetAllGroupUsers(this Vault vault, UserGroup group)
        {
            if (vault == null || group == null)
                return null;

            // Current found users in dictionary that has the data already from the group
            HashSet<int> results = new HashSet<int>();

            // Default cast of members. If empty we return empty list
            var ids = ((IUserGroup)group).Members?.Cast<int>() ?? Array.Empty<int>();

            foreach (var id in ids)
            {
                // Checking for dupes, since a unit can be added to more then 
                // one group. This way we only have it once
                if (results.Contains(id))
                    continue;

                // Checking for single user
                if (id >= 0)
                {
                    // A user ID of zero is treated as a user.
                    results.Add(id);
                }
                else
                {
                    // This is a group, so let's check if this group has other possible users
                    var groupMembers = TryGetAllGroupUsers(vault, id);

                    if (groupMembers != null)
                    {
                        foreach (var gm in groupMembers)
                        {
                            results.Add(gm);
                        }
                    }
                }

            }
            return results;
        }

        /// <summary>
        /// The negative member ID is negated to get the real group ID; for example, member -12
        /// loads group 12.
        /// </summary>
        private static Dictionary<int, LoginAccount> TryGetAllGroupUserLoginAccounts(Vault vault, int id)
        {
            try
            {
                var ug = vault.UserGroupOperations.GetUserGroup(-id);

                // Get the recursively
                var members = GetAllGroupUserLoginAccounts(vault, ug);

                // Looks like this group has no valid data.
                if (members == null)
                    members = new Dictionary<int, LoginAccount>();

                return members;
            }
            catch (Exception ex)
            {
                // The cast to object selects the single-argument logging overload. The result is
                // null, so the parent skips this subgroup and goes on.
                _logger.Warn(ex, "Error getting subgroup {SubGroupID}.", (object)-id);
            }
            return null;
        }

        private static HashSet<int> TryGetAllGroupUsers(Vault vault, int id)
        {
            try
            {
                var ug = vault.UserGroupOperations.GetUserGroup(-id);

                // Get the recursively
                var members = GetAllGroupUsers(vault, ug);

                // Looks like this group has no valid data.
                if (members == null)
                    members = new HashSet<int>();

                return members;
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Error getting subgroup {SubGroupID}.", -id);
            }
            return null;
        }

        /// <summary>
        /// Any failure, such as a user without a login account, becomes null plus a warning.
        /// </summary>
        private static LoginAccount TryGetLoginAccountOfUser(Vault vault, int id)
        {
            try
            {
                return vault.UserOperations.GetLoginAccountOfUser(id);
            }
            catch (Exception e)
            {
                _logger.Warn(e, "Error getting login account of user {UserID}.", 
                    (object)id);
            }

            return null;
        }

        /// <summary>
        /// Collects the unique user IDs that a state's assign-to-user action targets: direct users,
        /// expanded groups and users found through owner properties. Throws if currentState is
        /// null.
        /// </summary>
        public static HashSet<int> GetUsers(this Vault vault, 
            MFiles.VAF.Common.ObjVerEx objEx, 
            StateAdmin currentState)
        {
            HashSet<int> results = new HashSet<int>();

            // Not user assignment target defined.
            if (currentState.ActionAssignToUserDefinition == null)
                return results;

            // A null assignee collection is treated as empty, so the method returns an empty set.
            var assignment = currentState.ActionAssignToUserDefinition.AssignedTo?.Cast<UserOrUserGroupIDEx>()
                ?? new List<UserOrUserGroupIDEx>();

            foreach (var assignee in assignment)
            {
                // Return values
                int userId;

                if (assignee.UserOrGroupType == MFUserOrUserGroupType.MFUserOrUserGroupTypeUser)
                {
                    // Assignemnt is direct user assigment
                    userId = assignee.UserOrGroupID;
                    results.Add(userId);
                }
                else if (assignee.UserOrGroupType == MFUserOrUserGroupType.MFUserOrUserGroupTypeUserGroup)
                {
                    // The assignment is to group. We need to scan any users from them.

                    userId = assignee.UserOrGroupID;

                    // Not wrapped in a try block, so a group that cannot be loaded throws out of
                    // this method. Nested subgroup failures are only logged.
                    var userGroup = vault.UserGroupOperations.GetUserGroup(userId);

                    var userResults = vault.GetAllGroupUsers(userGroup);

                    foreach (var userResult in userResults)
                    {
                        // Store only unique IDs
                        results.Add(userResult);
                    }
                }
                else if (assignee.UserOrGroupType == MFUserOrUserGroupType.MFUserOrUserGroupTypePseudoUser)
                {
                    // Pseudo-user assignees are resolved against objEx, following the indirect
                    // property chain.
                    var userResults = vault.GetPseudoUsers(objEx, assignee);

                    // Process [in]direct assignment users into list.
                    foreach (var userResult in userResults)
                    {
                        // Store only unique IDs
                        results.Add(userResult);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Walks the indirect property path level by level. Each level replaces the source objects
        /// with the objects its lookups point to. The last level's property is then read for users
        /// and groups.
        /// </summary>
        private static HashSet<int> GetPseudoUsers(this Vault vault, 
            MFiles.VAF.Common.ObjVerEx objEx, UserOrUserGroupIDEx assignee)
        {
            // Get Indirect Owner property ID
            var lastId = assignee.IndirectProperty?
                .Cast<IndirectPropertyIDLevel>()
                .LastOrDefault()?.ID;

            // The walk starts from the object itself, so a single-level path reads that property
            // directly from objEx.
            List<MFiles.VAF.Common.ObjVerEx> sources = new List<MFiles.VAF.Common.ObjVerEx>();

            sources.Add(objEx);

            foreach (var pid in assignee.IndirectProperty?.Cast<IndirectPropertyIDLevel>()!)
            {
                // Get the conditional, but looking on which property is the root
                // where object types are based
                List<MFiles.VAF.Common.ObjVerEx> nextSources = new List<MFiles.VAF.Common.ObjVerEx>();

                // The value list of the property identifies the object type it points to.
                int valueListId = vault.PropertyDefOperations.GetPropertyDef(pid.ID).ValueList;

                var objType = vault.ObjectTypeOperations.GetObjectType(valueListId);

                // Levels whose value list is not a real object type are skipped and leave sources
                // unchanged.
                if (objType.RealObjectType == false)
                    continue;

                foreach (var item in sources)
                {                    
                    // Source item
                    // Get all owners
                    foreach (Lookup lookup in item.GetProperty(pid.ID)?
                        .Value.GetValueAsLookups().Cast<Lookup>() ?? Enumerable.Empty<Lookup>())
                    {
                        // Builds a version-specific reference from the lookup's type, item and
                        // version.
                        nextSources.Add(new MFiles.VAF.Common.ObjVerEx(vault, lookup.ObjectType, lookup.Item, lookup.Version));
                    }
                }

                // Only objects reached at this level feed the next level. An empty result empties
                // every later level.
                sources = nextSources;
            }

            // lastId.Value throws when the path is empty or missing.
            return vault.GetInDirectUsers(sources, lastId.Value);
        }

        /// <summary>
        /// Reads the vlProp property on every source. User lookups are added directly, and group
        /// lookups are expanded recursively into their users.
        /// </summary>
        public static HashSet<int> GetInDirectUsers(this Vault vault, List<MFiles.VAF.Common.ObjVerEx>
            sources, int vlProp)
        {
            HashSet<int> results = new HashSet<int>();

            UserGroup userGroup;

            foreach (var source in sources)
            {
                foreach (Lookup lookup in source.GetProperty(vlProp)?
                    .Value.GetValueAsLookups().Cast<Lookup>() ?? Enumerable.Empty<Lookup>())
                {                    
                    // Object type 16 is treated as a user group here and in UserParser.
                    if (lookup.ObjectType == 16)
                    {
                        userGroup = vault.UserGroupOperations.GetUserGroup(lookup.Item);

                        var groupUsers = vault.GetAllGroupUsers(userGroup);

                        if (groupUsers != null)
                            results.UnionWith(groupUsers);
                    }

                    // Object type 6 is treated as a user.
                    if (lookup.ObjectType == 6)
                    {
                        // User, lets store ID
                        results.Add(lookup.Item);
                    }
                }
            }

            return results;
        }
    


    #region Members
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    #endregion
    }
}
