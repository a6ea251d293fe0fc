// Stand-in for MFiles.VAF.Extensions (not served here): small helpers in the namespaces the parts import
// (MFiles.VAF.Extensions.ExtensionMethods, .PropertyConditions, .PropertyConditions.OperatorModifiers,
// .ScheduledRuleExtension, .MultiServerMode.ConfigurationStorage, MFiles.VAF.Extentions).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MFiles.VAF.Extensions.ExtensionMethods
{
    public static partial class DictionaryExtensionMethods
    {
        /// <summary>Sets the value of the key, adding it when missing.</summary>
        public static void AddOrUpdate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (dictionary == null) throw new ArgumentNullException(nameof(dictionary));
            dictionary[key] = value;
        }
    }
}

namespace MFiles.VAF.Extensions.PropertyConditions.OperatorModifiers
{
    /// <summary>How text is compared by an operator.</summary>
    public enum StringComparisonModifier
    {
        CaseSensitive = 0,
        CaseInsensitive = 1
    }

    public static partial class OperatorModifierExtensions
    {
        public static StringComparison ToStringComparison(this StringComparisonModifier modifier)
            => modifier == StringComparisonModifier.CaseInsensitive ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
    }
}

namespace MFiles.VAF.Extensions.PropertyConditions
{
    using MFiles.VAF.Extensions.PropertyConditions.OperatorModifiers;

    /// <summary>Compares the text forms of two values with a comparison operator.</summary>
    public static partial class TextComparison
    {
        public static bool Compare(string actual, MFilesAPI.MFConditionType op, string expected, StringComparisonModifier modifier = StringComparisonModifier.CaseInsensitive)
        {
            var cmp = modifier.ToStringComparison();
            actual = actual ?? ""; expected = expected ?? "";
            switch (op)
            {
                case MFilesAPI.MFConditionType.MFConditionTypeEqual: return string.Equals(actual, expected, cmp);
                case MFilesAPI.MFConditionType.MFConditionTypeNotEqual: return !string.Equals(actual, expected, cmp);
                case MFilesAPI.MFConditionType.MFConditionTypeContains: return actual.IndexOf(expected, cmp) >= 0;
                case MFilesAPI.MFConditionType.MFConditionTypeDoesNotContain: return actual.IndexOf(expected, cmp) < 0;
                case MFilesAPI.MFConditionType.MFConditionTypeStartsWith: return actual.StartsWith(expected, cmp);
                case MFilesAPI.MFConditionType.MFConditionTypeDoesNotStartWith: return !actual.StartsWith(expected, cmp);
                case MFilesAPI.MFConditionType.MFConditionTypeGreaterThan: return string.Compare(actual, expected, cmp) > 0;
                case MFilesAPI.MFConditionType.MFConditionTypeLessThan: return string.Compare(actual, expected, cmp) < 0;
                case MFilesAPI.MFConditionType.MFConditionTypeGreaterThanOrEqual: return string.Compare(actual, expected, cmp) >= 0;
                case MFilesAPI.MFConditionType.MFConditionTypeLessThanOrEqual: return string.Compare(actual, expected, cmp) <= 0;
                default: throw new NotSupportedException($"Operator {op} is not supported for text.");
            }
        }
    }
}

namespace MFiles.VAF.Extensions.ScheduledRuleExtension
{
    /// <summary>Key of a scheduled rule in a queue ("queue-taskType").</summary>
    public static partial class ScheduledRuleKey
    {
        public static string Create(string queueId, string taskType) => $"{queueId}-{taskType}";
    }
}

namespace MFiles.VAF.Extensions.MultiServerMode.ConfigurationStorage
{
    /// <summary>Named value storage namespace used for the application's configuration.</summary>
    public static partial class ConfigurationStorageNames
    {
        public static string ForApplication(string applicationNamespace) => (applicationNamespace ?? "") + ".Configuration";
    }
}

namespace MFiles.VAF.Extentions
{
    /// <summary>Invariant text of a value (the misspelt namespace of older releases).</summary>
    public static partial class InvariantText
    {
        public static string Of(object value) => Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
    }
}
