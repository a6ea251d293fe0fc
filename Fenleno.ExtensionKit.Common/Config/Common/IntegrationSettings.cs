/*
 * Holds the configurable settings that describe how an integration value is resolved: whether
 * expressions come from the trigger source or a vault search, what kind of M-Files result the
 * value stands for, and how lookup results are searched for and optionally created. The
 * JsonConfEditor attributes drive the configuration editor. The ShowWhen expressions hide most
 * fields until sibling settings reach given values: Mode gates ValueFrom, and the result type
 * gates the object type, class, creation and timeout fields.
 */
using MFilesAPI;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common
{
    /// <summary>
    /// Only members marked DataMember are serialized. The Name values are the keys the ShowWhen
    /// paths match, so the property ResultType is referred to there as 'QueryResultType'.
    /// </summary>
    [DataContract]
    public class IntegrationSettings
    {
        #region Config
        [DataMember(Order = 0, Name = "Mode")]
        [JsonConfEditor(
            DefaultValue = ConfigurationMode.Simple,
            IsRequired = false)]
        public ConfigurationMode Mode { get; set; }

        /// <summary>
        /// Shown in the editor only when the sibling Mode key holds 'Advanced'.
        /// </summary>
        [DataMember(Order = 100, Name = "ValueFrom")]
        [JsonConfEditor(
            Label = "Value from",
            IsRequired = false,
            DefaultValue = ValueFrom.Source,
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'Mode' && .value == 'Advanced' } }",
            HelpText = "Whether to resolve placeholder expressions from trigger source or from vault search.")]
        public ValueFrom ValueFrom { get; set; }

        /// <summary>
        /// Declared virtual, like the two result-object settings, so a derived class can override
        /// them.
        /// </summary>
        [DataMember(Order = 101, Name = "QueryResultType")]
        [JsonConfEditor(
            IsRequired = false,
            DefaultValue = MFilesResultType.None,
            Label = "Result type",
            HelpText = "Specify what the result represents: simple value, object id, object name, value list item id, or its value.")]
        public virtual MFilesResultType ResultType { get; set; }

        [DataMember(Order = 102, Name = "QueryResultObjectType")]
        [MFObjType(Required = false, AllowEmpty = true)]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Object type of result",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'QueryResultType' && .value == 'ObjectName' }",
            HelpText = "Object type of results.")]
        public virtual MFIdentifier ResultObjectType { get; set; }

        /// <summary>
        /// FilterReferencePath narrows the selectable classes to those of the object type picked in
        /// QueryResultObjectType.
        /// </summary>
        [DataMember(Order = 103, Name = "QueryResultObjectClass")]
        [MFClass(Required = false, AllowEmpty = true)]
        [MFSubstructureReference(
            Label = "Object class of result",
            Hidden = true,
            FilterReferencePath = ".parent._children{.key == 'QueryResultObjectType' }",
            ShowWhen = ".parent._children{.key == 'QueryResultType' && .value == 'ObjectName' }",
            HelpText = "Object class of results.")]
        [JsonConfEditor(
            IsRequired = false)]
        public virtual MFIdentifier ResultObjectClass { get; set; }

        /// <summary>
        /// Offered only for the ValueListItemName and ObjectName result types, where a lookup
        /// target may be missing from the vault.
        /// </summary>
        [DataMember(Order = 104, Name = "CreateIfNotExists")]
        [JsonConfEditor(
            Label = "Create if doesn't exist",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'QueryResultType' && (.value == 'ValueListItemName' || .value == 'ObjectName') }",
            HelpText = "If property is lookup based, control whether specified object or value list item will be created if they don't exist in vault. For value lists, make sure that 'Allow users to add new values to this list' checkbox is enabled. Only objects without any required properties can be created this way, because only name and class properties will be set upon creation.",
            IsRequired = false,
            DefaultValue = false)]
        public bool CreateIfNotExists { get; set; } = false;

        /// <summary>
        /// The editor bounds this to 1 to 90 seconds, and the initializer keeps the same 60 default
        /// as the editor attribute.
        /// </summary>
        [DataMember(Order = 105, Name = "SearchTimeout")]
        [JsonConfIntegerEditor(
            Label = "Search timeout (sec)",
            DefaultValue = 60,
            Min = 1,
            Max = 90,
            IsRequired = false,
            HelpText = "Search timeout in seconds.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'QueryResultType' && .value == 'ObjectName' }")]
        public int SearchTimeout { get; set; } = 60;
        #endregion
    }
}
