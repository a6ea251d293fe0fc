/*
 * Turns a configured recipient setting into a set of non-blank e-mail address strings from an
 * M-Files vault. Both GetAddresses overloads branch on the recipient type. A user is resolved
 * through its login account, and a group is expanded to the addresses of its members' login
 * accounts. A dynamic value is split on semicolons: the vault overload keeps the pieces as literal
 * text, while the object overload resolves each piece against the object. Lookup failures are
 * logged as warnings and yield no addresses instead of throwing, and a final filter drops null or
 * whitespace entries.
 */
using MFiles.VAF;
using MFiles.VAF.Configuration;
using MFiles.VAF.Extensions;
using MFilesAPI;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.ExtensionKit.Common.Config.EmailAddress;

namespace Fenleno.ExtensionKit.Common
{
    public static class EmailAddressParser
    {
        /// <summary>
        /// Receives warnings when a user or group lookup throws, so a failure shrinks the result
        /// instead of stopping it.
        /// </summary>
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        public static HashSet<string> GetAddresses(
            MFilesAPI.Vault vault,
            DynamicEmailAddress dynamicEmailAddress)
        {
            if (dynamicEmailAddress is null)
            {
                return new HashSet<string>();
            }

            UserSource? type = dynamicEmailAddress?.RecipientType;

            HashSet<string> emailAddresses = new HashSet<string>();

            switch (type)
            {
                case UserSource.Dynamic:
                    emailAddresses = GetEmailAddressesFromStaticText(dynamicEmailAddress.Value);
                    break;
                case UserSource.User:
                    // A user setting with no selected user leaves the set empty instead of
                    // failing.
                    if (dynamicEmailAddress.User == null) break;
                    // GetUserEmailAddress can return null; that null is added here and removed by
                    // the final filter.
                    emailAddresses.Add(GetUserEmailAddress(vault, new MFilesAPI.Lookup {  Item = dynamicEmailAddress.User.ID, ObjectType = (int)MFBuiltInValueList.MFBuiltInValueListUsers }));
                    break;
                case UserSource.Group:
                    if (dynamicEmailAddress.Group == null) break;
                    emailAddresses = GetGroupEmailAddresses(vault, new MFilesAPI.Lookup { Item = dynamicEmailAddress.Group.ID, ObjectType = (int)MFBuiltInValueList.MFBuiltInValueListUserGroups });
                    break;
            }

            // The null fallback is needed because GetGroupEmailAddresses returns null when the
            // vault is null.
            return new HashSet<string>((emailAddresses?.Where(e => !string.IsNullOrWhiteSpace(e)) ?? new string[0]));
        }

        /// <summary>
        /// Uses the same branching as the vault overload, but a dynamic value is resolved against
        /// the given object, and the vault is taken from that object.
        /// </summary>
        public static HashSet<string> GetAddresses(
         MFiles.VAF.Common.ObjVerEx obj,
         DynamicEmailAddress dynamicEmailAddress)
        {
            if (dynamicEmailAddress is null)
            {
                return new HashSet<string>();
            }

            UserSource? type = dynamicEmailAddress?.RecipientType;

            HashSet<string> emailAddresses = new HashSet<string>();

            switch (type)
            {
                case UserSource.Dynamic:
                    emailAddresses = GetEmailAddressesFromDynamicText(obj, dynamicEmailAddress.Value);
                    break;
                case UserSource.User:
                    if (dynamicEmailAddress.User == null) break;
                    emailAddresses.Add(GetUserEmailAddress(obj.Vault, new MFilesAPI.Lookup { Item = dynamicEmailAddress.User.ID, ObjectType = (int)MFBuiltInValueList.MFBuiltInValueListUsers }));
                    break;
                case UserSource.Group:
                    if (dynamicEmailAddress.Group == null) break;
                    emailAddresses = GetGroupEmailAddresses(obj.Vault, new MFilesAPI.Lookup { Item = dynamicEmailAddress.Group.ID, ObjectType = (int)MFBuiltInValueList.MFBuiltInValueListUserGroups });
                    break;
            }

            return new HashSet<string>((emailAddresses?.Where(e => !string.IsNullOrWhiteSpace(e)) ?? new string[0]));
        }

        /// <summary>
        /// Resolves each semicolon-separated piece separately, so "A;B" yields the addresses of A
        /// plus those of B, merged without duplicates.
        /// </summary>
        private static HashSet<string> GetEmailAddressesFromDynamicText(MFiles.VAF.Common.ObjVerEx obj, string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return new HashSet<string>();
            }

            IEnumerable<string> addresses = text?.Split(';')?.SelectMany((i) =>
            {
                return GetAddressFromPropertyExpression(obj, i);
            });

            return new HashSet<string>(addresses ?? new string[0]);
        }

        /// <summary>
        /// Pieces are neither trimmed nor filtered here; callers remove blanks afterwards.
        /// </summary>
        private static HashSet<string> GetEmailAddressesFromStaticText(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return new HashSet<string>();
            }
            return new HashSet<string>(text.Split(';'));
        }
        /// <summary>
        /// Tries the piece as a lookup expansion first. Only when that gives no lookups is it
        /// expanded as placeholder text, which is split on semicolons again with empty pieces
        /// dropped.
        /// </summary>
        private static HashSet<string> GetAddressFromPropertyExpression(MFiles.VAF.Common.ObjVerEx obj, string input)
        {
            var lookups = obj.ExpandReferenceTreeAsLookups(input, true) ?? new List<MFilesAPI.Lookup>();

            List<string> addresses = new List<string>();

            if (!lookups.Any())
            {
                var placeholder = obj?.ExpandPlaceholderText(input ?? string.Empty, true, false) ?? string.Empty;
                var split = placeholder.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                addresses.AddRange(split);
            }
            else
            {
                // Duplicates across lookups collapse in the returned set.
                foreach (Lookup lookup in lookups)
                {
                    addresses.AddRange(GetEmailAddressFromLookup(obj.Vault, lookup));
                }
            }

            return new HashSet<string>(addresses);
        }
        /// <summary>
        /// Users give their login account address and groups give their members' addresses. Any
        /// other object type uses its non-blank display value as the address text.
        /// </summary>
        private static HashSet<string> GetEmailAddressFromLookup(MFilesAPI.Vault vault, Lookup lookup)
        {
            switch (lookup.ObjectType)
            {
                case (int)MFBuiltInValueList.MFBuiltInValueListUsers:
                    string address = GetUserEmailAddress(vault, lookup);
                    if (!string.IsNullOrWhiteSpace(address))
                    {
                        return new HashSet<string>() { address };
                    }

                    return new HashSet<string>();
                case (int)MFBuiltInValueList.MFBuiltInValueListUserGroups:
                    var groupAddresses = GetGroupEmailAddresses(vault, lookup);
                    // GetGroupEmailAddresses returns null for a null vault; replacing it keeps the
                    // caller's AddRange from throwing.
                    if (groupAddresses is null)
                    {
                        groupAddresses = new HashSet<string>();
                    }

                    return groupAddresses;
            }

            var displayValue = lookup.DisplayValue;
            if (!string.IsNullOrWhiteSpace(displayValue))
            {
                return new HashSet<string>() { displayValue };
            }

            return new HashSet<string>();
        }

        /// <summary>
        /// Returns the address of the login account for the user ID in lookup.Item. Returns null
        /// for null inputs, an account without an address, or a failed call; exceptions are logged
        /// and not rethrown.
        /// </summary>
        private static string GetUserEmailAddress(MFilesAPI.Vault vault, Lookup lookup)
        {
            if (lookup is null || vault is null)
            {
                return null;
            }


            try
            {
                var loginResult = vault.UserOperations.GetLoginAccountOfUser(lookup.Item);
                return loginResult?.EmailAddress;
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Error getting login account of user {UserID}.", lookup?.Item);
            }

            return null;

        }

        /// <summary>
        /// Returns null for null inputs or a lookup outside the user groups list, so callers must
        /// handle null. Otherwise it returns a set, which is empty or partial if an exception was
        /// logged.
        /// </summary>
        private static HashSet<string> GetGroupEmailAddresses(MFilesAPI.Vault vault, Lookup lookup)
        {
            if (lookup is null || vault is null)
            {
                return null;
            }

            if (lookup.ObjectType != (int)MFBuiltInValueList.MFBuiltInValueListUserGroups)
            {
                return null;
            }

            List<string> addresses = new List<string>();
            try
            {
                var group = vault.UserGroupOperations.GetUserGroup(lookup.Item);

                // The helper's Values are taken as the member login accounts; a null result is
                // treated as no members.
                List<LoginAccount> loginAccounts = UserHelpers.GetAllGroupUserLoginAccounts(vault, group)?.Values?.ToList();

                if (loginAccounts is null)
                {
                    loginAccounts = new List<LoginAccount>();
                }
                foreach (LoginAccount item in loginAccounts)
                {
                    // Members without an address are skipped.
                    if (!string.IsNullOrWhiteSpace(item?.EmailAddress))
                    {
                        addresses.Add(item.EmailAddress);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Error getting e-mail addresses from group {GroupID}.", lookup?.Item);
            }

            return new HashSet<string>(addresses);
        }
    }
}
