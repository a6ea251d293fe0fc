/*
 * Enumerations and option strings shared across the configuration model choose how rules trigger,
 * where they run, where values come from, and how values are compared or written. Members carry
 * explicit numbers, so if a configuration is saved as integers, renumbering a member changes what
 * the saved values mean.
 */
using System;

namespace Fenleno.ExtensionKit.VAF.Config.Common
{
    public enum ConfigurationMode
    {
        Simple = 0,
        Advanced = 1
    }

    public enum EventTrigger
    {
        ObjectCreated = 0,
        ObjectChanged = 1,
        ObjectChangedState = 2,
        ObjectEnteredState = 3,
        OnComment = 4
    }

    public enum ExecuteOn
    {
        TriggerObject = 0,
        VaultSearch = 1
    }

    public enum ExecutionMode
    {
        EventHandler = 0,
        Background = 1
    }

    public enum LookIn
    {
        LatestObjVersion = 0,
        AllObjVersions = 1
    }

    public enum MultiSelectLookupBehaviour
    {
        Overwrite = 0,
        Append = 1,
        Remove = 2
    }

    public static class Options
    {
        /// <summary>
        /// Each entry pairs a display label with the name of an M-Files condition type. This full
        /// list has ten operators, including Contains, Starts with and their negations for text.
        /// </summary>
        public const string Operators = "{selectOptions:" +
            "[" +
            "{label:\"=\", value:\"MFConditionTypeEqual\"}," +
            "{label:\"!=\", value:\"MFConditionTypeNotEqual\"}," +
            "{label:\">\", value:\"MFConditionTypeGreaterThan\"}," +
            "{label:\"<\", value:\"MFConditionTypeLessThan\"}," +
            "{label:\">=\", value:\"MFConditionTypeGreaterThanOrEqual\"}," +
            "{label:\"<=\", value:\"MFConditionTypeLessThanOrEqual\"}," +
            "{label:\"Contains\", value:\"MFConditionTypeContains\"}," +
            "{label:\"Does not contain\", value:\"MFConditionTypeDoesNotContain\"}," +
            "{label:\"Starts with\", value:\"MFConditionTypeStartsWith\"}," +
            "{label:\"Does not start with\", value:\"MFConditionTypeDoesNotStartWith\"}" +
            "]}";

        /// <summary>
        /// Only the six equality and ordering operators, for values where text matching does not
        /// apply.
        /// </summary>
        public const string NumericOperators = "{selectOptions:" +
            "[" +
            "{label:\"=\", value:\"MFConditionTypeEqual\"}," +
            "{label:\"!=\", value:\"MFConditionTypeNotEqual\"}," +
            "{label:\">\", value:\"MFConditionTypeGreaterThan\"}," +
            "{label:\"<\", value:\"MFConditionTypeLessThan\"}," +
            "{label:\">=\", value:\"MFConditionTypeGreaterThanOrEqual\"}," +
            "{label:\"<=\", value:\"MFConditionTypeLessThanOrEqual\"}," +
            "]}";

        /// <summary>
        /// Just equal and not equal, for values that can only be compared for equality.
        /// </summary>
        public const string BinaryOperators = "{selectOptions:" +
            "[" +
            "{label:\"=\", value:\"MFConditionTypeEqual\"}," +
            "{label:\"!=\", value:\"MFConditionTypeNotEqual\"}," +
            "]}";
    }

    /// <summary>
    /// The first five members keep the same numbers as EventTrigger, so values 0 to 4 mean the same
    /// event in both; Scheduled and RunOnce are added on top.
    /// </summary>
    public enum Trigger
    {
        ObjectCreated = 0,
        ObjectChanged = 1,
        ObjectChangedState = 2,
        ObjectEnteredState = 3,
        OnComment = 4,
        Scheduled = 5,
        RunOnce = 6
    }

    public enum UpdateOptions
    {
        Always = 0,
        OnlyWhenTargetEmpty = 1,
        OnlyWhenSourceNotEmpty = 2
    }

    public enum ValueFrom
    {
        Source = 0,
        VaultSearch = 1
    }

    public enum ValueType
    {
        Unspecified = 0,
        Text = 1,
        Integer = 2,
        Decimal = 3,
        Boolean = 4,
        Date = 5,
        Time = 6,
        Timestamp = 7
    }
}
