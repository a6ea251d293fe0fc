namespace Fenleno.ExtensionKit.Common.Config.Common
{
    /// <summary>
    /// Represents how the rule will be executed on an event.
    /// </summary>
    public enum ExecutionMode
    {
        /// <summary>
        /// Rule is synchronous, will run on the user event.
        /// </summary>
        EventHandler = 0,

        /// <summary>
        /// Asynchronous execution, will commit the update after the checkout is complete.
        /// </summary>
        BackgroundTransaction = 1,

        /// <summary>
        /// Asynchronous execution, will use currently checked out (circumvents checkout).
        /// </summary>
        Background = 2
    }

    /// <summary>
    /// Represents how the rule will be executed in the background.
    /// </summary>
    public enum BackgroundExecutionMode
    {
        /// <summary>
        /// Asynchronous execution, will commit the update after the checkout is complete.
        /// </summary>
        BackgroundTransaction = 1,

        /// <summary>
        /// Asynchronous execution, will use currently checked out (circumvents checkout).
        /// </summary>
        Background = 2
    }

    /// <summary>
    /// Represents how the rule will be triggered.
    /// </summary>
    public enum Trigger
    {
        /// <summary>
        /// Rule will be triggered on object creation.
        /// </summary>
        ObjectCreated = 0,

        /// <summary>
        /// Rule will be triggered on object changed.
        /// </summary>
        ObjectChanged = 1,

        /// <summary>
        /// Rule will be triggered on object meta data changed.
        /// </summary>
        ObjectMetadataChanged = 11,

        /// <summary>
        /// Rule will be triggered on object state change.
        /// </summary>
        ObjectChangedState = 2,

        /// <summary>
        /// Object enters workflow state.
        /// </summary>
        ObjectEnteredState = 3,

        /// <summary>
        /// Object leaves workflow state.
        /// </summary>
        ObjectLeftState = 9,

        /// <summary>
        /// On comment added.
        /// </summary>
        OnComment = 4,

        /// <summary>
        /// On delete (soft-delete or permanent destroy)
        /// </summary>
        ObjectDeleted = 8,

        /// <summary>
        /// Rule will be triggered on object destroyed.
        /// </summary>
        ObjectDestroyed = 10,

        /// <summary>
        /// Rule will work on a configured schedule.
        /// </summary>
        Scheduled = 5,

        /// <summary>
        /// Rule will run once after scheduled time, then will be disabled.
        /// </summary>
        RunOnce = 6,

        /// <summary>
        /// Rule will be triggered on other event (Used when trigger is false to prevent error).
        /// </summary>
        Orchestrated = 7
    }

    /// <summary>
    /// Represents how the trigger object is matched.
    /// </summary>
    public enum TriggerMatchType
    {
        /// <summary>
        /// No match.
        /// </summary>
        None = 0,

        /// <summary>
        /// Match on source object.
        /// </summary>
        Source = 1,

        /// <summary>
        /// Match on target object.
        /// </summary>
        Target = 2,

        /// <summary>
        /// Match on parent object.
        /// </summary>
        Parent = 3,

        /// <summary>
        /// Match on child object.
        /// </summary>
        Child = 4,

        /// <summary>
        /// Match on single object.
        /// </summary>
        Single = 5
    }

    /// <summary>
    /// Unspecified is 0, so a missing serialized value maps to it.
    /// </summary>
    public enum ValueType
    {
        /// <summary>
        /// Value type not specified.
        /// </summary>
        Unspecified = 0,

        /// <summary>
        /// Property value type is text.
        /// </summary>
        Text = 1,

        /// <summary>
        /// Property value type is integer.
        /// </summary>
        Integer = 2,

        /// <summary>
        /// Property value type is decimal.
        /// </summary>
        Decimal = 3,

        /// <summary>
        /// Property value type is boolean.
        /// </summary>
        Boolean = 4,

        /// <summary>
        /// Property value type is date.
        /// </summary>
        Date = 5,

        /// <summary>
        /// Property value type is time.
        /// </summary>
        Time = 6,

        /// <summary>
        /// Property value type is timestamp.
        /// </summary>
        Timestamp = 7,
    }

    /// <summary>
    /// Represent the source of value - source object or search.
    /// </summary>
    public enum ValueFrom
    {
        /// <summary>
        /// The value is from source object.
        /// </summary>
        Source = 0,

        /// <summary>
        /// The value is set via a search.
        /// </summary>
        VaultSearch = 1
    }

    /// <summary>
    /// Represent the source of value - source object or search.
    /// </summary>
    public enum ValueFromExtended
    {
        /// <summary>
        /// The value is from source object.
        /// </summary>
        Source = 0,

        /// <summary>
        /// The value is set via a search.
        /// </summary>
        VaultSearch = 1,

        /// <summary>
        /// The value is from source object.
        /// </summary>
        ParagraphObject = 2
    }

    /// <summary>
    /// Represent the source of value - source object, search or specify.
    /// </summary>
    public enum ValueFromExt
    {
        /// <summary>
        /// The value is from source object.
        /// </summary>
        Source = 0,

        /// <summary>
        /// The value is set via a vault search.
        /// </summary>
        VaultSearch = 1,

        /// <summary>
        /// The value is for new object.
        /// </summary>
        Specify = 2
    }

    /// <summary>
    /// Represents how the rule will be executed on event.
    /// </summary>
    public enum ExecuteOn
    {
        /// <summary>
        /// Condition will be executed on the trigger object.
        /// </summary>
        TriggerObject = 0,

        /// <summary>
        /// Condition will be executed on the vault search result.
        /// </summary>
        VaultSearch = 1
    }

    /// <summary>
    /// Represents how the rule will be executed on event.
    /// </summary>
    public enum ExecuteOnExt
    {
        /// <summary>
        /// Rule will be executed on the trigger object.
        /// </summary>
        TriggerObject = 0,

        /// <summary>
        /// Rule will be executed on vault search result.
        /// </summary>
        VaultSearch = 1,

        /// <summary>
        /// Rule will be executed on new object.
        /// </summary>
        Specify = 2
    }

    /// <summary>
    /// The numeric values are persisted in configuration and must not be reordered.
    /// </summary>
    public enum StatusFieldType
    {
        /// <summary>
        /// ID status field.
        /// </summary>
        ID = 0,

        /// <summary>
        /// External ID status field.
        /// </summary>
        ExternalID = 1,

        /// <summary>
        /// Type status field.
        /// </summary>
        Type = 2,

        /// <summary>
        /// Version status field.
        /// </summary>
        Version = 3,

        /// <summary>
        /// Deleted status field.
        /// </summary>
        Deleted = 4
    }

    /// <summary>
    /// Property lets a status field be identified by a property value instead of by ID.
    /// </summary>
    public enum StatusFieldTypeExt
    {
        ID = 0,
        ExternalID = 1,
        Property = 2,
        Version = 3,
        None = 4
    }

    /// <summary>
    /// Controls when a target value is overwritten. Always is the zero default.
    /// </summary>
    public enum UpdateOptions
    {
        Always = 0,
        OnlyWhenTargetEmpty = 1,
        OnlyWhenSourceNotEmpty = 2
    }

    public enum MultiSelectLookupAndTextBehaviour
    {
        /// <summary>
        /// Will overwrite any existing items
        /// (so, select whatever you need, the selection will fully replace the existing contents).
        /// </summary>
        Overwrite = 0,
        /// <summary>
        /// Will only add selected items to available lookups (will not remove any lookups)
        /// </summary>
        Append = 1,
        /// <summary>
        /// While the selection is not drawn yet as we say we are not looking into the interface options...
        /// (i.e. property set-up on vault), the configuration must cater for interaction between
        /// the selection and existing lookup which is selected and will remove those items which
        /// are being selected
        /// </summary>
        Remove = 2,
    }

    /// <summary>
    /// Represents the possible workflows to filter per state.
    /// </summary>
    public enum WorkflowFilter
    {
        /// <summary>
        /// Selected workflows.
        /// </summary>
        SelectedWorkflows = 0,
    }

    /// <summary>
    /// No explicit values are given, so inserting a member in the middle changes the persisted
    /// numbers.
    /// </summary>
    public enum ConfigurationMode
    {
        /// <summary>
        /// Simple configuration mode.
        /// </summary>
        Simple,
        /// <summary>
        /// Advanced configuration mode.
        /// </summary>
        Advanced,
    }

    /// <summary>
    /// AllObjVersions searches the object's history as well as its latest version.
    /// </summary>
    public enum LookIn
    {
        /// <summary>
        /// Get property value from latest object version.
        /// </summary>
        LatestObjVersion = 0,
        /// <summary>
        /// Get property value from all object versions.
        /// </summary>
        AllObjVersions = 1,
    }

    /// <summary>
    /// Unspecified is 0, so it acts as the default when no value is set.
    /// </summary>
    public enum VaultStructureItemType
    {
        /// <summary>
        /// Value type not specified.
        /// </summary>
        Unspecified = 0,
        /// <summary>
        /// Property value type is simple value.
        /// </summary>
        SimpleValue = 1,
        /// <summary>
        /// Property value type is multiselect lookup.
        /// </summary>
        ValueListLookup = 2,
        /// <summary>
        /// Property value type is single lookup.
        /// </summary>
        ObjectLookup = 3,
    }

    /// <summary>
    /// None is 0, so standard impersonation is used unless another value is configured.
    /// </summary>
    public enum ImpersonationType
    {
        /// <summary>
        /// Uses the standard impersonation.
        /// </summary>
        None = 0,
        /// <summary>
        /// Impersonates last modifier.
        /// </summary>
        LastModified = 1,
        /// <summary>
        /// Impersonates last actual user that modified the object.
        /// </summary>
        LastActualUserModified = 2,
    }
}
