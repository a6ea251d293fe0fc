namespace Fenleno.ExtensionKit.Common.Config
{
    /// <summary>
    /// Enum represent user source.
    /// </summary>
    public enum UserSource
    {
        /// <summary>
        /// Uses dynamic user (that executes a rule).
        /// </summary>
        Dynamic = 0,
        /// <summary>
        /// Uses user from selection.
        /// </summary>
        User = 1,
        /// <summary>
        /// Uses user from a group.
        /// </summary>
        Group = 2,
    }
}

namespace Fenleno.ExtensionKit.Common
{
    /// <summary>
    /// Enum represent user type.
    /// </summary>
    public enum UserType
    {
        /// <summary>
        /// Represents Alpha user type.
        /// </summary>
        Alpha = 100,
        /// <summary>
        /// Represents Beta user type.
        /// </summary>
        Beta = 50,
        /// <summary>
        /// Represents Regular user type.
        /// </summary>
        Regular = 0
    }

    /// <summary>
    /// Tells whether code runs inside an event handler or inside a task.
    /// </summary>
    public enum ExecutionContext
    {
        EventHandler,
        Task,
        // Also used by the Modules.* framework of Fenleno.ExtensionKit.Module.
        MFiles, FromEvent, Internal, External
    }

    /// <summary>
    /// Values are persisted in configuration, so the numbers must stay stable.
    /// </summary>
    public enum FileUpdateBehavior
    {
        /// <summary>
        /// Do not update the file is it already exists.
        /// </summary>
        DoNotUpdate = 0,

        /// <summary>
        /// Append to the exitsting file.
        /// </summary>
        Append = 1,

        /// <summary>
        /// Append to the existing file and replace existing result if the report is the same.
        /// </summary>
        AppendAndReplace = 2,

        /// <summary>
        /// Overwrite the existing file using the new data.
        /// </summary>
        Overwrite = 3
    }
}

namespace Fenleno.ExtensionKit.Common.Config
{
    /// <summary>
    /// Tells whether a setting is read from the rule itself or from environment configuration.
    /// </summary>
    public enum SettingSource
    {
        FromRule = 0,
        FromEnvironment = 1,
    }
}

namespace Fenleno.ExtensionKit.Common
{
    /// <summary>
    /// Values 1 to 17 use the same names and numbers as the M-Files API condition types, so they
    /// can be cast directly. Values from 100 up are extensions that the API has no equivalent for.
    /// </summary>
    public enum MFConditionTypeExt
    {
        MFConditionTypeEqual = 1,
        MFConditionTypeNotEqual = 2,
        MFConditionTypeGreaterThan = 3,
        MFConditionTypeLessThan = 4,
        MFConditionTypeGreaterThanOrEqual = 5,
        MFConditionTypeLessThanOrEqual = 6,
        MFConditionTypeContains = 7,
        MFConditionTypeDoesNotContain = 8,
        MFConditionTypeStartsWith = 9,
        MFConditionTypeDoesNotStartWith = 10,
        MFConditionTypeMatchesWildcardPattern = 11,
        MFConditionTypeDoesNotMatchWildcardPattern = 12,
        MFConditionTypeIsMissing = 13,
        MFConditionTypeIsNotMissing = 14,
        MFConditionTypeStartsWithAtWordBoundary = 15,
        MFConditionTypeContainsAnyBitwise = 16,
        MFConditionTypeDoesNotContainAnyBitwise = 17,
        /// <summary>
        /// Extension values start at 100 so they never collide with numbers the API might add
        /// later.
        /// </summary>
        MatchesRegex = 100,
        OneOf = 101,
        NotOneOf = 102,
        IsContainedIn = 103,
        IsNotContainedIn = 104
    }
}
