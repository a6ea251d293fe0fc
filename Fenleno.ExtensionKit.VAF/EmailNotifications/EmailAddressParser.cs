/*
 * Resolves configured notification recipients into a set of e-mail address strings for an object
 * in context. GetAddresses branches on the recipient type. Dynamic text is split on semicolons,
 * and each part becomes either lookups (users give their login-account address, groups are
 * expanded, other objects give their display value) or placeholder-expanded text. Fixed users and
 * groups are read straight from the vault. Group expansion walks nested groups, where negative
 * member IDs denote subgroups. Failures reading accounts or groups are logged as warnings instead
 * of thrown, and blank addresses are dropped before returning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFilesAPI;
using MFiles.VAF.Common;
using Fenleno.VAF.Helpers.Extensions;
using Serilog;
using Fenleno.ExtensionKit.VAF.EmailNotifications.Config;

namespace Fenleno.ExtensionKit.VAF.EmailNotifications;

public static class EmailAddressParser
{
    /// <summary>
    /// Gets e-mail address from recipient.
    /// </summary>
    /// <param name="obj">Obj in context.</param>
    /// <param name="recipient">Recipient configuration object.</param>
    /// <returns>Set of e-mail addresses.</returns>
    public static HashSet<string> GetAddresses(ObjVerEx obj, Recipient recipient)
    {
        // Collection
        var recipients = new HashSet<string>();

        // Switch by recipient type
        switch (recipient.RecipientType)
        {
            // The value may hold several expressions separated by semicolons; for example, "a;b"
            // yields the union of what both parts resolve to.
            case RecipientType.Dynamic:
                // Get e-mail address by dynamic text
                recipients = GetEmailAddressesFromDynamicText(obj, recipient.Value);

                break;
            case RecipientType.User:
                // A user recipient with no user selected contributes nothing.
                if (recipient.User == null) break;
                var userAddress = GetUserEmailAddress(obj.Vault, new Lookup()
                {
                    Item = recipient.User.ID,
                    ObjectType = (int)MFBuiltInObjectType.ObjectTypeUser
                });

                // A null address, from a failed lookup or an account with no address, enters the
                // set here and is removed by the whitespace filter on return.
                recipients.Add(userAddress);
                break;
            case RecipientType.Group:
                // Get e-mail address of group members
                if (recipient.Group == null) break;
                // This replaces the set with the helper's result, which can be null; the
                // null-conditional in the final return covers that case.
                recipients = GetGroupEmailAddresses(obj.Vault, new Lookup()
                {
                    Item = recipient.Group.ID,
                    ObjectType = (int)MFBuiltInObjectType.ObjectTypeUserGroup,
                });

                break;
        }

        // Return only available e-mail addresses
        return new HashSet<string>(recipients?.Where(e => !String.IsNullOrWhiteSpace(e)) ?? new string[] { });
    }

    private static HashSet<string> GetEmailAddressesFromDynamicText(ObjVerEx obj, string text)
    {
        // Empty or whitespace text yields an empty set without touching the vault.
        if (String.IsNullOrWhiteSpace(text))
        {
            return new HashSet<string>();
        }

        // Parts are not trimmed, so "a; b" passes " b", with its leading space, on to expansion.
        var stringArray = text.Split(';');
        var collection = stringArray?.SelectMany(i => GetAddressFromPropertyExpression(obj, i));

        return new HashSet<string>(collection ?? new string[] { });
    }

    private static HashSet<string> GetAddressFromPropertyExpression(ObjVerEx obj, string input)
    {
        // The input is first tried as a reference path that resolves to lookups. If it resolves to
        // nothing, it is treated as placeholder text instead, so literal text still contributes a
        // value.
        var query = obj.ExpandReferenceTreeAsLookups(input, true) ?? new List<Lookup>();
        var addresses = new List<string>();

        if (query == null || !query.Any())
        {
            // The expanded text may be empty; GetAddresses filters it out later.
            addresses.Add(obj.ExpandPlaceholderText(input ?? String.Empty));
            return new HashSet<string>(addresses);
        }

        foreach (var item in query)
        {
            addresses.AddRange(GetEmailAddressFromLookup(obj.Vault, item));
        }

        return new HashSet<string>(addresses);
    }

    private static HashSet<string> GetEmailAddressFromLookup(Vault vault, Lookup lookup)
    {
        // The lookup's object type decides how it becomes addresses: users and groups are read
        // from the vault, and anything else uses its display text.
        switch (lookup.ObjectType)
        {
            case (int)MFBuiltInObjectType.ObjectTypeUser:

                var address = GetUserEmailAddress(vault, lookup);

                if (!String.IsNullOrWhiteSpace(address))
                {
                    return new HashSet<string>()
                        {
                            address
                        };
                }

                return new HashSet<string>();

            case (int)MFBuiltInObjectType.ObjectTypeUserGroup:
                return GetGroupEmailAddresses(vault, lookup) ?? new HashSet<string>();

            // For any other object type, the lookup's display value is taken as the address text.
            default:
                var value = lookup.DisplayValue;

                if (!String.IsNullOrWhiteSpace(value))
                {
                    return new HashSet<string>()
                        {
                            value
                        };
                }

                return new HashSet<string>();
        }
    }

    /// <summary>
    /// Returns null when either argument is null or the account read throws; otherwise it returns
    /// the account's address, which may itself be null.
    /// </summary>
    private static string GetUserEmailAddress(Vault vault, Lookup lookup)
    {
        if (lookup == null || vault == null)
        {
            return null;
        }

        try
        {
            var account = vault.UserOperations.GetLoginAccountOfUser(lookup.Item);
            return account?.EmailAddress;
        }
        catch(Exception ex)
        {
            Log.Warning(ex, "Error getting login account of user {UserID}.", lookup?.Item);
        }

        return null;
    }

    /// <summary>
    /// Returns null for a missing argument or a lookup that is not a user group. If fetching the
    /// group throws, the result is an empty set.
    /// </summary>
    private static HashSet<string> GetGroupEmailAddresses(Vault vault, Lookup lookup)
    {
        if (lookup == null || vault == null)
        {
            return null;
        }

        // Objecttype check
        if (lookup.ObjectType != (int)MFBuiltInObjectType.ObjectTypeUserGroup)
        {
            return null;
        }

        var addresses = new List<string>();

        try
        {
            var group = vault.UserGroupOperations.GetUserGroup(lookup.Item);

            // Members whose account could not be read are absent from the dictionary, and a null
            // account is skipped by the check below.
            var emailAccounts = GetAllGroupMembers(vault, group)?.Values?.ToList() ?? new List<LoginAccount>();

            foreach (var account in emailAccounts)
            {
                if (!String.IsNullOrWhiteSpace(account?.EmailAddress))
                {
                    addresses.Add(account.EmailAddress);
                }
            }
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Error getting e-mail addresses from group {GroupID}.", lookup?.Item);
        }

        return new HashSet<string>(addresses);
    }

    /// <summary>
    /// Recursive. Non-negative member IDs are users and negative IDs are subgroups. The result is
    /// keyed by user ID, so a user reached through several groups appears once.
    /// </summary>
    private static Dictionary<int, LoginAccount> GetAllGroupMembers(Vault vault, UserGroup group)
    {
        if (group == null || vault == null)
        {
            return null;
        }

        var members = new Dictionary<int, LoginAccount>();
        var collection = group.Members?.Cast<int>() ?? new int[] { };

        foreach (int id in collection)
        {
            // Skips a user ID already collected, such as one added through an earlier subgroup;
            // only user IDs ever become keys.
            if (members.ContainsKey(id)) continue;

            if (id >= 0)
            {
                CollectUser(vault, group, members, id);
            }
            else
            {
                CollectSubGroupMembers(vault, group, members, id);
            }
        }

        return members;        
    }

    private static void CollectSubGroupMembers(Vault vault, UserGroup group, Dictionary<int, LoginAccount> members, int id)
    {
        try
        {
            // A member ID of -5 refers to user group 5.
            var subGroup = vault.UserGroupOperations.GetUserGroup(-id);
            var subGroupMembers = GetAllGroupMembers(vault, subGroup) ?? new Dictionary<int, LoginAccount>();

            foreach (var item in subGroupMembers)
            {
                // The indexer overwrites, so a user found in several subgroups keeps the last
                // account fetched.
                members[item.Key] = item.Value;
            }
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Error getting subgroup {SubGroupID} from group {GroupID}.", -id, group?.ID);
        }
    }

    private static void CollectUser(Vault vault, UserGroup group, Dictionary<int, LoginAccount> members, int id)
    {
        try
        {
            // If this read throws, only this user is left out; the remaining members are still
            // processed.
            members[id] = vault.UserOperations.GetLoginAccountOfUser(id);
        }
        catch(Exception ex)
        {
            Log.Warning(ex, "Error getting login account of user {UserID} from group {GroupID}.", id, group?.ID);
        }
    }
}
