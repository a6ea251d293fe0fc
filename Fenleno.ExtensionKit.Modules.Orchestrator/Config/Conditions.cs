/*
 * Holds the configured basic and math conditions for an orchestrator rule and tests a pair of
 * objects, the rule source and a vault search result, against them. Any reports whether a usable
 * condition exists, Valid checks each configured entry, and Matches joins all non-null conditions
 * with AND. Each condition picks its own object to test through GetConditionSource, so different
 * conditions in one set can look at different objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFilesAPI;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Modules.Orchestrator.Config
{
    [DataContract]
    public class Conditions
    {
        [DataMember(Order = 1, Name = "BasicConditions")]
        [JsonConfEditor(Label = "Basic conditions", ChildName = "Basic condition",
            HelpText = "Basic orchestration search conditions.")]
        public IEnumerable<BasicCondition> Basic { get; set; } = new List<BasicCondition>();

        [DataMember(Order = 2, Name = "MathConditions")]
        [JsonConfEditor(Label = "Math conditions", ChildName = "Math condition",
            HelpText = "Math orchestration conditions.")]
        public IEnumerable<MathPropertyCondition> Math { get; set; } = new List<MathPropertyCondition>();

        /// <summary>
        /// True only when a non-null entry exists, so a list holding just nulls counts the same as
        /// having no conditions.
        /// </summary>
        public bool Any()
        {
            if (Basic != null && Basic.Any(c => c != null))
                return true;

            if (Math != null && Math.Any(c => c != null))
                return true;

            return false;
        }

        public bool Valid()
        {
            if (Basic != null &&
                Basic.Any())
            {
                // Unlike Any and Matches, which skip null entries, a null entry here makes the
                // whole set invalid; null or empty lists are valid.
                if (Basic.Any(c => c == null || !c.IsValid()))
                    return false;
            }

            if (Math != null &&
                Math.Any())
            {
                if (Math.Any(c => c == null || !c.IsValid()))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false when neither object has a vault; otherwise true when no conditions are
        /// configured, and false at the first condition that fails.
        /// </summary>
        public bool Matches(ObjVerEx source, ObjVerEx vaultSearchResult)
        {
            // The vault is taken from the source first and from the search result only when the
            // source is null.
            var vault = source?.Vault ?? vaultSearchResult?.Vault;
            if (vault == null)
                return false;

            foreach (var c in Basic ?? Array.Empty<BasicCondition>())
            {
                if (c == null)
                    continue;

                var objectVersion = c.GetConditionSource(source, vaultSearchResult);
                if (!c.Matches(objectVersion))
                    return false;
            }

            foreach (var c in Math ?? Array.Empty<MathPropertyCondition>())
            {
                if (c == null)
                    continue;

                var objectVersion = c.GetConditionSource(source, vaultSearchResult);
                var typedValue = c.CreateTypedValue(source, vaultSearchResult);

                // When the chosen object is null or lacks the property, an empty value of the
                // property definition's data type is used instead, so the condition is still
                // evaluated against an empty value.
                var propertyValue = objectVersion?.GetProperty(c.Property)?.TypedValue;
                if (propertyValue == null)
                    propertyValue = vault?.PropertyDefOperations?.GetPropertyDef((int) c.Property)?.DataType
                        .CreateEmptyTypedValue();

                if (!c.Matches(propertyValue, typedValue))
                    return false;
            }

            return true;
        }
    }
}
