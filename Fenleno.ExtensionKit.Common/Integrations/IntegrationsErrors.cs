using MFiles.VAF.Common;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;
using MFiles.VAF.Configuration;
using MFilesAPI;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Common.Integrations
{
    public static class IntegrationsErrors
    {
        /// <summary>
        /// A simple method which is used for error handling immediately after the integration rule is executed.
        /// If an error occurres, errorProperty is filled with exception,
        /// otherwise errorProperty is cleared
        /// </summary>
        /// <param name="rule"></param>
        /// <param name="source"></param>
        /// <param name="updates"></param>
        /// <param name="errors"></param>
        public static void HandleErrors(this IntegrationsRule rule, ObjVerEx source, Dictionary<ObjVerEx, List<PropertyValue>> updates, List<Exception> errors)
        {
            // With errors, the error property replaces any pending updates for source, leaving a
            // list that holds only that property. Without errors, the cleared value is appended to
            // any pending updates.
            if (errors.Any())
            {
                // The error property is only written when the rule names a non-empty identifier
                // and there is a source object to write it to.
                if (source != null && rule?.ErrorProperty != null && !rule.ErrorProperty.IsEmpty)
                {
                    var prop = CreateErrorProperty(source, rule?.ErrorProperty, errors.ToArray());
                    // If the property definition cannot be resolved, the existing updates for
                    // source are left untouched.
                    if (prop != null) updates[source] = new List<PropertyValue>() { prop };
                }
            }
            else if (source != null && rule?.ErrorProperty != null && !rule.ErrorProperty.IsEmpty)
            {
                var cleared = ClearErrorProperty(source, rule.ErrorProperty);
                if (cleared == null) return;
                // A list is created first so that the Add below always has a target.
                if (!updates.TryGetValue(source, out _)) updates[source] = new List<PropertyValue>();
                updates[source].Add(cleared);
            }
        }

        /// <summary>
        /// A simple method that clears the error property of provided object and property.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="property"></param>
        /// <returns></returns>
        public static PropertyValue ClearErrorProperty(ObjVerEx source, MFIdentifier property)
        {
            // A resolvable ID is required, because the lookup below works only by identifier.
            if (property == null || property.IsEmpty || !property.IsIDAvailable) return null;

            var propDef = source?.Vault?.PropertyDefOperations?.GetPropertyDef(property);
            if (propDef == null) return null;

            return propDef.CreateEmptyPropertyValue();
        }

        /// <summary>
        /// A simple method for creation of error property.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="property"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public static PropertyValue CreateErrorProperty(ObjVerEx source, MFIdentifier property, params Exception[] e)
        {
            if (property == null || property.IsEmpty || !property.IsIDAvailable) return null;

            var propDef = source?.Vault?.PropertyDefOperations?.GetPropertyDef(property);
            if (propDef == null) return null;

            // Multi-line text fields get one message per line. Other types get everything joined
            // by spaces on a single line.
            string joinSeparator = propDef.DataType == MFDataType.MFDatatypeMultiLineText ? Environment.NewLine : " ";

            // For 2 exceptions on a multi-line field, the value is each exception's message chain,
            // separated by new lines.
            return propDef.CreateProperty(string.Join(joinSeparator, e.Select(i => OtherHelpers.AllExceptionMessages(i, joinSeparator))));
        }

    }
}
