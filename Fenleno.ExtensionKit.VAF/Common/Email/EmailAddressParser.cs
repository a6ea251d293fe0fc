/*
 * Turns a configured Recipient into a set of e-mail addresses taken from an M-Files vault. A
 * recipient is a semicolon-separated text, a single user or a user group. A user resolves to the
 * e-mail address of its login account, and a group is expanded recursively, where negative member
 * IDs stand for subgroups. The ObjVerEx overload also reads each text segment as a property
 * expression on the object and follows the lookups it finds. Vault errors are logged as warnings
 * and yield no address instead of an exception, and both public overloads drop blank entries
 * before returning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Common;
using MFilesAPI;
using Serilog;
using Fenleno.ExtensionKit.VAF.Config.Email;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.Common.Email
{
    public static class EmailAddressParser
    {
        /// <summary>
        /// In this overload, Dynamic text is only split on semicolons, with no placeholder
        /// expansion, so each segment is used as written.
        /// </summary>
        public static HashSet<string> GetAddresses(Vault vault, Recipient recipient)
        {
            HashSet<string> addresses = new HashSet<string>();
            // A null recipient gives a null type, so the switch is skipped and an empty set is
            // returned.
            RecipientType? type = recipient?.RecipientType;
            if (type.HasValue)
            {
                switch (type.GetValueOrDefault())
                {
                    case RecipientType.Dynamic:
                        addresses = GetEmailAddressesFromStaticText(recipient.Value);
                        break;
                    case RecipientType.User:
                        if (recipient.User == null) break;
                        string emailAddress = null;

                        var lookup = new Lookup()
                        {
                            Item = recipient.User.ID,
                            ObjectType = (int)MFBuiltInObjectType.MFBuiltInObjectTypeUser
                        };

                        emailAddress = GetUserEmailAddress(vault, lookup);

                        // This can add null when the user has no login account or the lookup
                        // failed; the filter at the end removes it.
                        addresses.Add(emailAddress);
                        break;
                    case RecipientType.Group:
                        if (recipient.Group == null) break;
                        // GetGroupEmailAddresses can return null, which the null-conditional in
                        // the return statement absorbs.
                        addresses = GetGroupEmailAddresses(vault, new Lookup()
                        {
                            Item = recipient.Group.ID,
                            ObjectType = (int)MFBuiltInObjectType.MFBuiltInObjectTypeUserGroup
                        });
                        break;
                }
            }

            // Entries are filtered but never trimmed: "a@x; ;b@x" keeps "a@x" and "b@x" and drops
            // " ", while "a@x; b@x" keeps " b@x" with its leading space.
            return new HashSet<string>(addresses?.Where(e => !string.IsNullOrWhiteSpace(e)) ?? new string[] { });
        }

        /// <summary>
        /// Differs from the Vault overload only in the Dynamic case, where the text is resolved
        /// against this object.
        /// </summary>
        public static HashSet<string> GetAddresses(ObjVerEx obj, Recipient recipient)
        {
            HashSet<string> addresses = new HashSet<string>();
            RecipientType? type = recipient?.RecipientType;
            if (type.HasValue)
            {
                switch (type.GetValueOrDefault())
                {
                    case RecipientType.Dynamic:
                        addresses = GetEmailAddressesFromDynamicText(obj, recipient.Value);
                        break;
                    case RecipientType.User:
                        if (recipient.User == null) break;
                        string emailAddress = null;

                        var lookup = new Lookup()
                        {
                            Item = recipient.User.ID,
                            ObjectType = (int)MFBuiltInObjectType.MFBuiltInObjectTypeUser
                        };

                        emailAddress = GetUserEmailAddress(obj.Vault, lookup);

                        addresses.Add(emailAddress);
                        break;
                    case RecipientType.Group:
                        if (recipient.Group == null) break;
                        addresses = GetGroupEmailAddresses(obj.Vault, new Lookup()
                        {
                            Item = recipient.Group.ID,
                            ObjectType = (int)MFBuiltInObjectType.MFBuiltInObjectTypeUserGroup
                        });
                        break;
                }
            }

            return new HashSet<string>(addresses?.Where(e => !string.IsNullOrWhiteSpace(e)) ?? new string[] { });
        }
        #region Private methods
        private static HashSet<string> GetEmailAddressesFromDynamicText(ObjVerEx obj, string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return new HashSet<string>();

            // Each segment is resolved on its own and the results are flattened; the same address
            // from several segments appears once in the set.
            var addresses = text.Split(';')?
                .SelectMany((i) => GetAddressFromPropertyExpression(obj, i));

            return new HashSet<string>(addresses ?? new string[] { });
        }

        private static HashSet<string> GetEmailAddressesFromStaticText(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return new HashSet<string>();

            return new HashSet<string>(text.Split(';'));
        }

        private static HashSet<string> GetAddressFromPropertyExpression(ObjVerEx obj, string input)
        {
            var lookups = obj.ExpandReferenceTreeAsLookups(input, true) ?? new List<Lookup>();
            List<string> addresses = new List<string>();

            // When the segment references no lookups, it is expanded as placeholder text, and the
            // expanded string itself becomes one address.
            if (lookups == null || !lookups.Any())
            {
                addresses.Add(obj.ExpandPlaceholderText(input ?? string.Empty, getRawForLookups: true));

                return new HashSet<string>(addresses);
            }

            // A segment can yield several lookups, for example a multi-select property, and every
            // one of them contributes addresses.
            foreach (var lookup in lookups)
                addresses.AddRange(GetEmailAddressFromLookup(obj.Vault, lookup));

            return new HashSet<string>(addresses);
        }

        private static HashSet<string> GetEmailAddressFromLookup(Vault vault, Lookup lookup)
        {
            // Chooses by object type: a user gives its login e-mail, a group gives its members'
            // e-mails, and any other object gives the lookup's display value as the address.
            switch (lookup.ObjectType)
            {
                case (int)MFBuiltInObjectType.MFBuiltInObjectTypeUser:
                    string address = GetUserEmailAddress(vault, lookup);
                    if (!string.IsNullOrWhiteSpace(address))
                        return new HashSet<string>() { address };

                    return new HashSet<string>();
                case (int)MFBuiltInObjectType.MFBuiltInObjectTypeUserGroup:
                    return GetGroupEmailAddresses(vault, lookup) ?? new HashSet<string>();
                default:
                    string defaultAddress = lookup.DisplayValue;
                    if (!string.IsNullOrWhiteSpace(defaultAddress))
                        return new HashSet<string>() { defaultAddress };

                    return new HashSet<string>();
            }
        }
        private static string GetUserEmailAddress(Vault vault, Lookup lookup)
        {
            if (lookup == null || vault == null)
                return null;

            try
            {
                // For a user lookup, Item holds the user ID that the login account is looked up
                // by.
                var account = vault.UserOperations.GetLoginAccountOfUser(lookup.Item);

                return account?.EmailAddress;
            }
            catch (Exception e)
            {
                Log.Warning(e, "Error getting login account of user {UserID}.", lookup?.Item);
            }

            return null;
        }

        private static HashSet<string> GetGroupEmailAddresses(Vault vault, Lookup lookup)
        {
            if (lookup == null || vault == null)
                return null;

            // Only group lookups are expanded; any other object type returns null, which callers
            // replace with an empty set.
            if (lookup.ObjectType != (int)MFBuiltInObjectType.MFBuiltInObjectTypeUserGroup)
                return null;

            List<string> addresses = new List<string>();

            try
            {
                var group = vault.UserGroupOperations.GetUserGroup((int)lookup.Item);

                // Members come keyed by user ID, so a user reached through several subgroups is
                // listed once.
                var members = GetAllGroupMembers(vault, group)?.Values.ToList() ?? new List<LoginAccount>();

                // Members without an e-mail address are left out, and the set removes duplicate
                // addresses shared by different accounts.
                foreach (var user in members)
                    if (!string.IsNullOrWhiteSpace(user?.EmailAddress))
                        addresses.Add(user.EmailAddress);
            }
            catch (Exception e)
            {
                Log.Warning(e, "Error getting e-mail addresses from group {GroupID}.", lookup?.Item);
            }

            return new HashSet<string>(addresses);
        }

        /// <summary>
        /// Returns a map from user ID to login account covering direct members and, recursively,
        /// the members of every subgroup.
        /// </summary>
        private static Dictionary<int, LoginAccount> GetAllGroupMembers(Vault vault, UserGroup group)
        {
            if (group == null || vault == null)
                return null;

            Dictionary<int, LoginAccount> members = new Dictionary<int, LoginAccount>();

            // Non-negative member IDs are users, and negative ones are subgroup IDs with their
            // sign flipped.
            var rawMembers = group.Members?.Cast<int>() ?? new int[] { };

            foreach (int id in rawMembers)
            {
                // Keys are only ever user IDs, so this skips repeated users; a subgroup entry is
                // expanded each time it appears.
                if (members.ContainsKey(id))
                    continue;

                if (id < 0)
                    CollectSubGroupMembers(vault, group, members, id);
                else
                    CollectUser(vault, group, members, id);
            }

            return members;
        }

        private static void CollectSubGroupMembers(Vault vault, UserGroup group, Dictionary<int, LoginAccount> members, int id)
        {
            try
            {
                // Flips the sign back to get the group ID: member -5 refers to user group 5.
                var subGroup = vault.UserGroupOperations.GetUserGroup(-id);

                var subMembers = GetAllGroupMembers(vault, subGroup) ?? new Dictionary<int, LoginAccount>();

                // Merges the subgroup's users by key, so a user already present is overwritten
                // with the same account.
                foreach (var subMember in subMembers)
                    members[subMember.Key] = subMember.Value;

            }
            catch (Exception e)
            {
                // A failing subgroup is logged and skipped, and the rest of the parent group is
                // still collected.
                Log.Warning(e, "Error getting subgroup {SubGroupID} from group {GroupID}.", -id, group?.ID);
            }
        }

        private static void CollectUser(Vault vault, UserGroup group, Dictionary<int, LoginAccount> members, int id)
        {
            try
            {
                // If this lookup throws, the user gets no entry and the loop in GetAllGroupMembers
                // continues with the next member.
                members[id] = vault.UserOperations.GetLoginAccountOfUser(id);
            }
            catch (Exception e)
            {
                Log.Warning(e, "Error getting login account of user {UserID} from group {GroupID}.", id, group?.ID);
            }
        }
        #endregion
    }
}
