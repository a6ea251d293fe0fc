using MFiles.VAF.Common;
using MFilesAPI;
using NLog;
using Fenleno.VAF.Helpers.Extensions;

using System.Linq;

namespace Fenleno.ExtensionKit.Common
{
    /// <summary>
    /// Turns property expressions into a user or group ID, or -1 when nothing resolves.
    /// </summary>
    public static class UserParser
    {
        /// <summary>
        /// Resolves the input expression, which may include indirect references,
        /// <see cref="MFDataType.MFDatatypeLookup"/> and <see cref="MFDataType.MFDatatypeMultiSelectLookup"/> values, into a user or user group ID.
        /// </summary>
        /// <param name="input">The input text that may contain placeholders which are resolved.</param>
        /// <param name="isGroup">User group type indicator.</param>
        /// <returns>The resolved user or user group ID, or -1 if the input cannot be resolved.</returns>
        public static int GetUserFromPropertyExpression(ObjVerEx obj, string? input, out bool isGroup)
        {
            isGroup = false;

            // Only the first resolved lookup counts; further values of a multi-select property are
            // ignored.
            Lookup? firstLookup = obj?.ExpandReferenceTreeAsLookups(input, true)?.FirstOrDefault();

            if (firstLookup is null)
            {
                // Falls back to the placeholder text and expects it to be a plain integer. A null
                // object gives empty text, which fails to parse.
                input = obj is not null ? obj.ExpandPlaceholderText(input ?? string.Empty, true, false) : string.Empty;

                // Nothing resolved.
                if (int.TryParse(input, out int userId) == false)
                {
                    // Invalid data. The result is not valid.
                    return -1;
                }
                else
                {
                    // This is direct ID input. 
                    // We assume direct user user id since we cannot resolve the data from the input.
                    return userId;
                }
            }

            // isGroup is true only when the lookup points to a user group.
            return GetUserIdsFromLookup(firstLookup, out isGroup);
        }

        // Resolves a lookup into a user or user group id.
        private static int GetUserIdsFromLookup(Lookup lookup, out bool isGroup)
        {            
            int propertyValue;
            isGroup = false;

            // Object type 6 is treated as a user and 16 as a user group. Any other lookup type
            // yields -1, the same failure value the caller uses.
            if (lookup.ObjectType == 6)
            {
                // Data is "login account".
                propertyValue = lookup.Item;
            }
            else if (lookup.ObjectType == 16)
            {
                // This is a user group
                isGroup = true;
                propertyValue = lookup.Item;
            }
            else
            {
                // Lookup is not based on valid data
                propertyValue = -1;
            }

            return propertyValue;

        }
    }
}
