/*
 * Turns a DynamicEmailAddress setting into a set of e-mail address strings. Both GetAddresses
 * overloads branch on RecipientType. Dynamic text is split on ';', and the ObjVerEx overload
 * expands each part against the object's properties. A User is resolved through its login account,
 * and a Group is expanded recursively to the login accounts of all nested members. Vault calls
 * that throw are logged as Serilog warnings and add no addresses, so callers get a smaller set
 * rather than an exception. Null, empty and whitespace entries are removed before the set is
 * returned.
 */
using MFiles.VAF.Common;
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using Serilog;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.ExtensionKit.Common.Email.Config;

namespace Fenleno.ExtensionKit.Common.Email
{
    public static class EmailAddressParser
    {
        /// <summary>
        /// Gets <see cref="DynamicEmailAddress"/> e-mail addresses.
        /// </summary>
        /// <param name="vault"><see cref="Vault"/></param>
        /// <param name="dynamicEmailAddress"><see cref="DynamicEmailAddress"/></param>
        /// <returns>Email addresses as a <see cref="HashSet{T}"/> (no duplicates).</returns>
        public static HashSet<string> GetAddresses(Vault vault, DynamicEmailAddress dynamicEmailAddress)
        {
            var addresses = new HashSet<string>();
            var username = string.Empty;

            // A null setting makes the switch value null, which matches no case, so the result is
            // an empty set.
            switch (dynamicEmailAddress?.RecipientType)
            {
                case DynamicEmailAddressType.Dynamic:
                    // The text is split on ';' as is, so 'a@x; b@x' gives 'a@x' and ' b@x' with
                    // the space kept. This overload expands no placeholders.
                    addresses = GetEmailAddressesFromStaticText(dynamicEmailAddress.Value);
                    break;

                case DynamicEmailAddressType.User:

                    // User may be null; AllowEmpty on the config lets that be saved.
                    if (dynamicEmailAddress.User == null) break;
                    username = GetUserEmailAddress(vault, new LookupClass
                    {
                        Item = dynamicEmailAddress.User.ID,
                        ObjectType = (int)MFBuiltInObjectType.MFBuiltInObjectTypeUser
                    });

                    // GetUserEmailAddress returns null when the account has no address or the call
                    // fails. That null goes into the set here and is dropped by the filter below.
                    addresses.Add(username);
                    break;

                case DynamicEmailAddressType.Group:

                    if (dynamicEmailAddress.Group == null) break;
                    // GetGroupEmailAddresses returns null when vault is null, which is why the
                    // return below reads addresses with ?. and falls back to an empty array.
                    addresses = GetGroupEmailAddresses(vault, new LookupClass
                    {
                        Item = dynamicEmailAddress.Group.ID,
                        ObjectType = (int)MFBuiltInObjectType.MFBuiltInObjectTypeUserGroup
                    });
                    break;
            }


            // Example: text 'a@x;;a@x' splits to 'a@x', '' and 'a@x'. The HashSet keeps 'a@x' and
            // '', and this filter leaves only 'a@x'.
            return new HashSet<string>
            (
                addresses?.Where( e => !string.IsNullOrWhiteSpace(e) ) ?? new string[] {}
            );
        }

        /// <summary>
        /// Gets <see cref="DynamicEmailAddress"/> e-mail addresses.
        /// </summary>
        /// <param name="obj"><see cref="ObjVerEx"/></param>
        /// <param name="dynamicEmailAddress"><see cref="DynamicEmailAddress"/></param>
        /// <returns>E-mail addresses as a <see cref="HashSet{T}"/> (no duplicates).</returns>
        public static HashSet<string> GetAddresses(ObjVerEx obj, DynamicEmailAddress dynamicEmailAddress)
        {
            var addresses = new HashSet<string>();
            var username = string.Empty;

            switch (dynamicEmailAddress?.RecipientType)
            {
                case DynamicEmailAddressType.Dynamic:
                    // Unlike the Vault overload, each ';'-separated part may name a property path
                    // or placeholder that is resolved against obj.
                    addresses = GetEmailAddressesFromDynamicText(obj, dynamicEmailAddress.Value);
                    break;

                case DynamicEmailAddressType.User:

                    if (dynamicEmailAddress.User == null) break;
                    username = GetUserEmailAddress(obj.Vault, new LookupClass
                    {
                        Item = dynamicEmailAddress.User.ID,
                        ObjectType = (int)MFBuiltInObjectType.MFBuiltInObjectTypeUser
                    });

                    addresses.Add(username);
                    break;

                case DynamicEmailAddressType.Group:

                    if (dynamicEmailAddress.Group == null) break;
                    addresses = GetGroupEmailAddresses(obj.Vault, new LookupClass
                    {
                        Item = dynamicEmailAddress.Group.ID,
                        ObjectType = (int)MFBuiltInObjectType.MFBuiltInObjectTypeUserGroup
                    });
                    break;
            }

            return new HashSet<string>
            (
                addresses?.Where( e => !string.IsNullOrWhiteSpace(e) ) ?? new string[] {}
            );
        }

        private static HashSet<string> GetEmailAddressesFromDynamicText(ObjVerEx obj, string text)
        {
            var recipients = string.IsNullOrWhiteSpace( text ) ? new HashSet<string>() : null;
            if( recipients == null )
            {
                // One part can yield several addresses, such as a group's members or placeholder
                // text containing ';', so SelectMany flattens them. Duplicates across parts
                // collapse in the HashSet.
                var output = text.Split(';')
                    ?.SelectMany(i => GetAddressFromPropertyExpression(obj, i));
                
                recipients = output == null ? new HashSet<string>() : new HashSet<string>(output);
            }

            return recipients;
        }

        private static HashSet<string> GetEmailAddressesFromStaticText(string text)
        {
            return string.IsNullOrWhiteSpace( text ) ?
                new HashSet<string>() :
                new HashSet<string>(text.Split(';'));
        }

        private static HashSet<string> GetAddressFromPropertyExpression(ObjVerEx obj, string input)
        {
            // The part is first tried as a reference path to lookups. Only when that yields
            // nothing is it treated as placeholder text, whose expanded value is split on ';' with
            // empty pieces dropped.
            var propExpansion = obj.ExpandReferenceTreeAsLookups(input, true) ?? new List<Lookup>();
            var emails = new List<string>();
            if( !propExpansion.Any() )
            {
                var expansion = obj?.ExpandPlaceholderText(input ?? string.Empty, true) ?? string.Empty;
                emails.AddRange
                (
                    expansion.Split( new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries )
                );
            }
            else
            {
                foreach( var lookup in propExpansion )
                {
                    emails.AddRange( GetEmailAddressFromLookup( obj.Vault, lookup ));
                }
            }

            return new HashSet<string>(emails);
        }

        private static HashSet<string> GetEmailAddressFromLookup(Vault vault, Lookup lookup)
        {
            // User and group lookups are resolved through the vault. Any other object type falls
            // back to its display value, which is taken as an address as is.
            var type = lookup.ObjectType;

            if (type == (int)MFBuiltInObjectType.MFBuiltInObjectTypeUser)
            {
                var emailAddress = GetUserEmailAddress(vault, lookup);
                if (!string.IsNullOrWhiteSpace(emailAddress))
                {
                    return new HashSet<string> { emailAddress };
                }

                return new HashSet<string>();
            }

            /* if userGroup -> return email addresses of each user member */
            if (lookup.ObjectType == (int)MFBuiltInObjectType.MFBuiltInObjectTypeUserGroup)
            {
                // The ?? covers the null that GetGroupEmailAddresses returns for a null vault.
                return GetGroupEmailAddresses(vault, lookup) ?? new HashSet<string>();
            }

            var displayValue = lookup.DisplayValue;
            if (!string.IsNullOrWhiteSpace(displayValue))
            {
                return new HashSet<string>() { displayValue };
            }

            return new HashSet<string>();
        }

        private static string GetUserEmailAddress(Vault vault, Lookup lookup)
        {
            if (lookup is null || vault is null)
            {
                return null;
            }

            // Any exception is logged and turned into null, so one failing recipient does not
            // abort the whole list.
            try
            {
                return vault.UserOperations.GetLoginAccountOfUser(lookup.Item)?.EmailAddress;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Error getting login account of user {UserID}.", lookup?.Item);
            }
            return null;
        }

        private static HashSet<string> GetGroupEmailAddresses(Vault vault, Lookup lookup)
        {
            // Null here differs from an empty set. Null means the input was unusable, while an
            // empty set means the lookup ran and found nothing.
            if (lookup is null
                || lookup.ObjectType != (int)MFBuiltInObjectType.MFBuiltInObjectTypeUserGroup
                || vault is null)
            {
                return null;
            }

            var data = new List<string>();

            // If GetUserGroup throws, nothing is collected and an empty set is returned. Failures
            // for single members are already caught inside GetAllGroupMembers, so they only drop
            // that member.
            try
            {
                var group = vault.UserGroupOperations.GetUserGroup(lookup.Item);
                var groupMemberIDList = GetAllGroupMembers(vault, group);
                var groupMembers = groupMemberIDList?.Values?.ToList() ?? new List<LoginAccount>();
                foreach (var user in groupMembers)
                {
                    // Members stored as null, or accounts without an address, are skipped.
                    if (!string.IsNullOrWhiteSpace(user?.EmailAddress))
                    {
                        data.Add(user.EmailAddress);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Error getting e-mail addresses from group {GroupID}.", lookup?.Item);
            }

            return new HashSet<string>(data);
        }

        private static Dictionary<int, LoginAccount> GetAllGroupMembers(Vault vault, UserGroup group)
        {
            if (group is null || vault is null)
            {
                return null;
            }

            // Keyed by user ID, so a user reached through several subgroups is fetched and listed
            // once.
            var members = new Dictionary<int, LoginAccount>();

            var rawMembers = group.Members;

            var memberIds = rawMembers is null
                ? Enumerable.Empty<int>()
                : rawMembers.Cast<int>();

            foreach (var member in memberIds)
            {
                // Only user IDs ever become keys, so this check skips repeated users but never
                // stops a negative subgroup ID from being expanded.
                if (members.ContainsKey(member))
                {
                    continue;
                }

                // negative ID means that a member is a group
                if (member >= 0)
                {
                    CollectUser(vault, group, members, member);
                    continue;
                }

                // Example: member -7 stands for user group 7. Its members are gathered recursively
                // and merged into this dictionary.
                CollectSubGroupMembers(vault, group, members, member);
            }

            return members;
        }

        private static void CollectSubGroupMembers(Vault vault, UserGroup group, Dictionary<int, LoginAccount> members, int id)
        {
            try
            {
                // The negative member ID is negated back to the group's positive ID before the
                // group is fetched.
                var subGroup = vault.UserGroupOperations.GetUserGroup(-id);
                var subGroupMembers = GetAllGroupMembers(vault, subGroup) ?? new Dictionary<int, LoginAccount>();
                foreach (var subGroupMember in subGroupMembers)
                {
                    // The indexer is used rather than Add, so a user already present from another
                    // path is overwritten instead of throwing.
                    members[subGroupMember.Key] = subGroupMember.Value;
                }
            }
            catch (Exception ex)
            {
                // Members collected before the failure stay in the dictionary, and the remaining
                // members of the parent group are still processed.
                Log.Warning(ex, "Error getting subgroup {SubGroupID} from group {GroupID}.", -id, group?.ID);
            }
        }

        private static void CollectUser(Vault vault, UserGroup group, Dictionary<int, LoginAccount> members, int id)
        {
            try
            {
                // If this throws, the user gets no entry, and the other members are still
                // collected.
                members[id] = vault.UserOperations.GetLoginAccountOfUser(id);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Error getting login account of user {UserID} from group {GroupID}.", id, group?.ID);
            }
        }
    }
}
