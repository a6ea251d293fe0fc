/*
 * Defines one export column and how it turns a vault object into a text cell. Type picks one of
 * three sources: a status field, a property definition, or a placeholder expression; the matching
 * setting is shown in the editor only for that type. Name produces the column header and
 * TryGetValue produces the cell. Both go through private Get methods that switch on the same Type
 * values, and any exception is turned into null, so a badly configured column yields blank text
 * instead of stopping an export. CustomName, visible in Advanced mode, overrides the generated
 * header.
 */
using Fenleno.ExtensionKit.Common.Config.Common;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.DataExport
{
    [DataContract]
    [JsonConfEditor(NameMember = nameof(CustomName))]
    public class PropertyForExport
    {
        /// <summary>
        /// Only controls editor visibility: Advanced mode shows CustomName, and in the subclass it
        /// also shows the styling options.
        /// </summary>
        private ConfigurationMode mode;
        [DataMember(Order = 0, Name = "Mode")]
        [JsonConfEditor(DefaultValue = ConfigurationMode.Simple, IsRequired = false)]
        public ConfigurationMode Mode
        {
            get => mode;
            set => mode = value;
        }

        /// <summary>
        /// Nullable so an unset type can be told apart from a real one; GetName and GetValue throw
        /// on null, and their Try wrappers turn that into null.
        /// </summary>
        private PropertyForExportType? type;
        [DataMember(Order = 1, Name = "PropertyForExportType")]
        [JsonConfEditor(IsRequired = true, Label = "Type")]
        public PropertyForExportType? Type
        {
            get => type;
            set => type = value;
        }

        /// <summary>
        /// The ShowWhen expression shows this setting only when the sibling PropertyForExportType
        /// equals 'StatusField'; the other setters below use the same pattern.
        /// </summary>
        private StatusField statusField = null;
        [DataMember(Order = 2, Name = "StatusField")]
        [JsonConfEditor(IsRequired = false, Label = "Status field",
                Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'PropertyForExportType' && .value == 'StatusField' } }"
            )]
        public StatusField StatusField
        {
            get => statusField;
            set => statusField = value;
        }

        private MFIdentifier property = null;
        /// <summary>
        /// AllowEmpty lets the editor accept no property; GetName and GetValue then find no usable
        /// ID and return null.
        /// </summary>
        [MFPropertyDef(AllowEmpty = true)]
        [DataMember(Order = 3, Name = "Property")]
        [JsonConfEditor(IsRequired = false, Label = "Property",
                Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'PropertyForExportType' && .value == 'Property' } }"
            )]
        public MFIdentifier Property
        {
            get => property;
            set => property = value;
        }

        /// <summary>
        /// Holds placeholder text that GetValue expands against each exported object.
        /// </summary>
        private string dynamicValue = null;
        [DataMember(Order = 4, Name = "DynamicValue")]
        [JsonConfEditor(Label = "Dynamic value", IsRequired = false, TypeEditor = "placeholderText",
                Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'PropertyForExportType' && .value == 'DynamicValue' } }", 
                HelpText = "If a Custom name is not set for the dynamic value, it will be automatically incremented as 'DynamicValue' followed by a number (DynamicValue 1, DynamicValue 2, etc.). " +
                        "\nYou can set a Custom name by changing the Mode to Advanced."
            )]
        public string DynamicValue
        {
            get => dynamicValue;
            set => dynamicValue = value;
        }

        /// <summary>
        /// Whitespace-only values count as unset in Name.
        /// </summary>
        private string customName = null;
        [DataMember(Order = 6, Name = "CustomName")]
        [JsonConfEditor(IsRequired = false, Label = "Custom name", 
                Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'Mode' && .value == 'Advanced' } }"
            )]
        public string CustomName
        {
            get => customName;
            set => customName = value;
        }

        /// <summary>
        /// Only stored here; grouping itself happens in the export code.
        /// </summary>
        private bool groupBy = false;
        [DataMember(Order = 7, Name = "GroupBy")]
        [JsonConfEditor(Label = "Group by", IsRequired = false, HelpText = "Group data by this property",
                DefaultValue = false
            )]
        public bool GroupBy
        {
            get => groupBy;
            set => groupBy = value;
        }

        /// <summary>
        /// Defaults to true and appears only when GroupBy is true.
        /// </summary>
        private bool hideGroupByColumn = true;
        [DataMember(Order = 8, Name = "HideGroupByColumn")]
        [JsonConfEditor(Label = "Hide column", IsRequired = false, 
                DefaultValue = true,
                ShowWhen = ".parent._children{ .key == 'GroupBy' && .value == true }", 
                HelpText = "Hide this column from table. Values used in grouping will still be visible in merged group rows."
            )]
        public bool HideGroupByColumn
        {
            get => hideGroupByColumn;
            set => hideGroupByColumn = value;
        }

        /// <summary>
        /// For example, a DynamicValue column at index 2 with no custom name is named "DynamicValue
        /// 2", while a custom name of " " falls back the same way because it is whitespace.
        /// </summary>
        public string Name(Vault vault, int index) =>
                !string.IsNullOrWhiteSpace(CustomName) ? CustomName : TryGetName(vault, index);

        /// <summary>
        /// Catches every exception, including the ones GetName throws for a null or unknown Type,
        /// and returns null instead.
        /// </summary>
        private string TryGetName(Vault vault, int index)
        {
            try
            {
                return GetName(vault, index);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null rather than throwing whenever the property ID, the vault or the definition
        /// lookup is missing.
        /// </summary>
        private string GetName(Vault vault, int index)
        {
            switch (Type)
            {
                case PropertyForExportType.StatusField:

                    // Uses the enum member's text as the header, or null when no status field is
                    // set.
                    return StatusField?.ToString();

                case PropertyForExportType.Property:
                    if (Property == null || !Property.IsIDAvailable)
                    {
                        return null;
                    }

                    if (vault == null)
                    {
                        return null;
                    }

                    var propertyDefOps = vault.PropertyDefOperations;
                    if (propertyDefOps == null)
                    {
                        return null;
                    }

                    // Looks up the definition by ID on each call; an ID with no matching
                    // definition may throw, which TryGetName turns into null.
                    var propertyDef = propertyDefOps.GetPropertyDef(Property.ID);
                    if (propertyDef == null)
                    {
                        return null;
                    }

                    return propertyDef.Name;

                case PropertyForExportType.DynamicValue:

                    // Uses the caller's index as given, so the numbering (starting at 0 or 1)
                    // depends on the caller.
                    return $"DynamicValue {index}";
                case null:

                    throw new ArgumentNullException(nameof(Type), "Property for export type not set in config.");
                default:

                    // Covers enum values outside the three handled cases, for example an integer
                    // cast to the enum.
                    throw new ArgumentOutOfRangeException(nameof(Type), "Invalid property for export type set in config.");
            }
        }

        /// <summary>
        /// Every failure, including an unset Type or a failing vault call, becomes null, so the
        /// cell stays empty.
        /// </summary>
        public string TryGetValue(ObjVerEx obj)
        {
            try
            {
                return GetValue(obj);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private string GetValue(ObjVerEx obj)
        {
            switch (Type)
            {
                case PropertyForExportType.StatusField:
                    if (StatusField == null)
                    {
                        return null;
                    }

                    // Delegates to StatusField.GetValue and converts the result with ToString, so
                    // the text format depends on the type that call returns.
                    var value = StatusField.GetValue(obj);
                    if (value == null)
                    {
                        return null;
                    }

                    return value.ToString();
                case PropertyForExportType.Property:
                    if (Property == null || !Property.IsIDAvailable)
                    {
                        return null;
                    }

                    if (obj == null)
                    {
                        return null;
                    }

                    // GetPropertyText gives the property's display text rather than its typed
                    // value.
                    return obj.GetPropertyText(Property);
                case PropertyForExportType.DynamicValue:
                    // Has no null checks, unlike the other branches, so a failure here reaches
                    // TryGetValue's catch and becomes null.
                    return obj.ExpandPlaceholderText(DynamicValue, true, false);
                case null:

                    throw new ArgumentNullException(nameof(Type), "Property for export type not set in config.");
                default:

                    throw new ArgumentOutOfRangeException(nameof(Type), "Invalid property for export type set in config.");
            }
        }
    }
}
