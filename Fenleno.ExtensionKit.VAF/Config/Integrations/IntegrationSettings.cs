/*
 * Holds the settings for how an integration result is interpreted in M-Files. They cover whether
 * placeholders resolve from the trigger source or a vault search, what kind of value the result
 * is, which object type and class it refers to, whether missing items are created, and how long
 * searches may run. Most members are hidden in the editor and revealed by ShowWhen expressions
 * that test sibling keys, so the form changes with Mode and QueryResultType. Those expressions
 * match the serialized DataMember names, not the C# property names, so renaming a DataMember Name
 * means updating every expression that refers to it.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Config.Common;

namespace Fenleno.ExtensionKit.VAF.Config.Integrations
{
    [DataContract]
    public class IntegrationSettings
    {
        private ConfigurationMode _mode;
        private ValueFrom _valueFrom;
        private MFilesResultType _resultType;
        private MFIdentifier _resultObjectType;
        private MFIdentifier _resultObjectClass;
        private bool _createIfNotExists;
        /// <summary>
        /// Initialized to 60, matching the DefaultValue in the editor attribute on SearchTimeout.
        /// </summary>
        private int _searchTimeout = 60;

        /// <summary>
        /// Order 0 places Mode first, and its Advanced value is what reveals the ValueFrom field.
        /// </summary>
        [DataMember(Order = 0, Name = "Mode")]
        [JsonConfEditor(DefaultValue = ConfigurationMode.Simple, IsRequired = false)]
        public ConfigurationMode Mode
        {
            get
            {
                return _mode;
            }

            set
            {
                _mode = value;
            }
        }

        /// <summary>
        /// Hidden unless the sibling Mode key equals Advanced, so the editor does not show it in
        /// Simple mode.
        /// </summary>
        [DataMember(Order = 100, Name = "ValueFrom")]
        [JsonConfEditor(Label = "Value from",
            IsRequired = false,
            DefaultValue = ValueFrom.Source,
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'Mode' && .value == 'Advanced' } }",
            HelpText = "Whether to resolve placeholder expressions from trigger source or from vault search.")]
        public ValueFrom ValueFrom
        {
            get
            {
                return _valueFrom;
            }

            set
            {
                _valueFrom = value;
            }
        }

        /// <summary>
        /// Its value drives visibility. ObjectName shows the object type, class and search timeout
        /// fields, while ValueListItemName or ObjectName shows CreateIfNotExists. It is virtual so
        /// derived settings can override it.
        /// </summary>
        [DataMember(Order = 101, Name = "QueryResultType")]
        [JsonConfEditor(IsRequired = false,
            DefaultValue = MFilesResultType.None,
            Label = "Result type",
            HelpText = "Specify what the result represents: simple value, object id, object name, value list item id, or its value.")]
        public virtual MFilesResultType ResultType
        {
            get
            {
                return _resultType;
            }

            set
            {
                _resultType = value;
            }
        }

        [DataMember(Order = 102, Name = "QueryResultObjectType")]
        [MFObjType(Required = false, AllowEmpty = true)]
        [JsonConfEditor(IsRequired = false,
            Label = "Object type of result",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'QueryResultType' && .value == 'ObjectName' }",
            HelpText = "Object type of results.")]
        public virtual MFIdentifier ResultObjectType
        {
            get
            {
                return _resultObjectType;
            }

            set
            {
                _resultObjectType = value;
            }
        }

        /// <summary>
        /// FilterReferencePath points at the sibling QueryResultObjectType, narrowing the class
        /// choices to the selected object type.
        /// </summary>
        [DataMember(Order = 103, Name = "QueryResultObjectClass")]
        [MFClass(Required = false, AllowEmpty = true)]
        [MFSubstructureReference(
            Label = "Object class of result",
            Hidden = true,
            FilterReferencePath = ".parent._children{.key == 'QueryResultObjectType' }",
            ShowWhen = ".parent._children{.key == 'QueryResultType' && .value == 'ObjectName' }",
            HelpText = "Object class of results.")]
        [JsonConfEditor(IsRequired = false)]
        public virtual MFIdentifier ResultObjectClass
        {
            get
            {
                return _resultObjectClass;
            }

            set
            {
                _resultObjectClass = value;
            }
        }

        /// <summary>
        /// When propertyValue is lookup, control whether object is created if it does not exist in vault.
        /// </summary>
        [DataMember(Order = 104, Name = "CreateIfNotExists")]
        [JsonConfEditor(
            Label = "Create if doesn't exist",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'QueryResultType' && (.value == 'ValueListItemName' || .value == 'ObjectName') }",
            HelpText = "If property is lookup based, control whether specified object or value list item will be created if they don't exist in vault. For value lists, make sure that 'Allow users to add new values to this list' checkbox is enabled. Only objects without any required properties can be created this way, because only name and class properties will be set upon creation.",
            IsRequired = false,
            DefaultValue = false)]
        public bool CreateIfNotExists
        {
            get
            {
                return _createIfNotExists;
            }

            set
            {
                _createIfNotExists = value;
            }
        }

        /// <summary>
        /// The editor declares a range of 1 to 90 seconds, and the setter itself stores any value
        /// it is given.
        /// </summary>
        [DataMember(Name = "SearchTimeout", Order = 105)]
        [JsonConfIntegerEditor(
            Label = "Search timeout (sec)",
            DefaultValue = 60, Min = 1, Max = 90,
            IsRequired = false,
            HelpText = "Search timeout in seconds.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'QueryResultType' && .value == 'ObjectName' }")]
        public int SearchTimeout
        {
            get
            {
                return _searchTimeout;
            }

            set
            {
                _searchTimeout = value;
            }
        }
    }
}
