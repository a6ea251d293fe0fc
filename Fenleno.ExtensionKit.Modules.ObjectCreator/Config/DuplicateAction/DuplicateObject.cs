/*
 * Holds the settings for one duplicate-object action. It is serialized as a data contract and
 * edited through the VAF JSON configuration editor. TemplateType decides which of TemplateObject,
 * TemplateProperty or SearchForObject the editor shows, and IteratorType likewise decides which
 * iterator source and iterator item property are shown. The ShowWhen and HideWhen expressions only
 * control what the editor displays; every member marked DataMember is serialized whether it is
 * visible or not. Where a DataMember Name is built with nameof, renaming the C# property changes
 * the stored key, so existing configurations would no longer bind to it.
 */
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Enums;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;

namespace Fenleno.ExtensionKit.Modules.ObjectCreator.Config.DuplicateAction
{
    [DataContract]
    public class DuplicateObject
    {
        /// <summary>
        /// The ShowWhen expressions on the three template members compare this value against the
        /// enum member names 'StaticObject', 'ReferenceOnSource' and 'SearchResult'. Renaming those
        /// enum members would therefore leave the template fields permanently hidden.
        /// </summary>
        [DataMember(Order = 1, Name = nameof(TemplateType))]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Template",
            DefaultValue = TemplateType.StaticObject,
            HelpText = "Controls how template object is found: \n" +
            "statically, by reference on source object, or by search. \n" +
            "Note that template can be any arbitrary object, it does not need to be marked as template in M-Files in order to be used as object creator template.")]
        public TemplateType TemplateType { get; set; }

        /// <summary>
        /// TemplateObject, TemplateProperty and SearchForObject all share Order 2. The ShowWhen
        /// rules make only one of them visible at a time.
        /// </summary>
        [DataMember(Order = 2, Name = nameof(TemplateObject))]
        [JsonConfEditor(IsRequired = false,
            Label = "Template object",
            HelpText = "Static template object selector.",
            Hidden = true,
            ShowWhen = ".parent{._children{ (.key == 'TemplateType' && .value == 'StaticObject') } }")]
        public ObjectPicker TemplateObject { get; set; }

        /// <summary>
        /// Defaults to null, and AllowEmpty lets the property selector be left blank.
        /// </summary>
        [DataMember(Order = 2, Name = nameof(TemplateProperty))]
        [MFPropertyDef(Required = false, AllowEmpty = true)]
        [JsonConfEditor(
            Label = "Template property",
            HelpText =
            "Template reference on source object. " +
            "\nIf multiple objects are referenced, each will be used as template for new duplicate of the object.",
            Hidden = true,
            ShowWhen = ".parent{._children{ (.key == 'TemplateType' && .value == 'ReferenceOnSource') } }")]
        public MFIdentifier TemplateProperty { get; set; } = null;

        /// <summary>
        /// The serialized key is the literal "TemplateSearch", not the property name. The C#
        /// property can be renamed freely, but changing this string breaks stored configurations.
        /// </summary>
        [DataMember(Order = 2, Name = "TemplateSearch")]
        [JsonConfEditor(IsRequired = false,
            Label = "Search conditions",
            HelpText = "Conditions for finding template object." +
            " \nIf multiple objects are found, each will be used as template for new duplicate of the object.",
            Hidden = true,
            ShowWhen = ".parent{._children{ (.key == 'TemplateType' && .value == 'SearchResult') } }")]
        public Filter SearchForObject { get; set; }

        /// <summary>
        /// Both the initializer and the editor DefaultValue set true, so a new instance and a new
        /// editor entry agree. Keep the two in step if the default changes.
        /// </summary>
        [DataMember(Order = 3, Name = nameof(RenameFiles))]
        [JsonConfEditor(
        IsRequired = false,
        DefaultValue = true,
        Label = "Rename template files",
        HelpText = "Rename those template files whose name is equal to template's title to new duplicated object's title.")]
        public bool RenameFiles { get; set; } = true;

        /// <summary>
        /// Again both the initializer and the editor default are true, and they should be changed
        /// together.
        /// </summary>
        [DataMember(Order = 4, Name = nameof(SingleFile))]
        [JsonConfEditor(IsRequired = false,
            Label = "Single file",
            DefaultValue = true,
            HelpText = "Whether document type objects will be created as single or multi file objects.")]
        public bool SingleFile { get; set; } = true;

        /// <summary>
        /// There is no initializer, so an instance created in code starts at the enum's zero value,
        /// while the editor offers LookupProperty. The iterator members below match against the
        /// names 'LookupProperty', 'IntegerProperty', 'Static' and 'Interval'.
        /// </summary>
        [DataMember(Order = 5, Name = nameof(IteratorType))]
        [JsonConfEditor(IsRequired = false,
            Label = "Iterator type",
            DefaultValue = IteratorType.LookupProperty,
            HelpText = "Choose iterator type. " +
            "\nLookupProperty - Number of duplicates for each item from a multilookup property. " +
            "\nIntegerProperty - Number of duplicates based on an integer property. " +
            "\nStatic - Number of duplicates based on your static input. " +
            "\nInterval - Number of duplicates based on a cron expression and Start and End dates.")]
        public IteratorType IteratorType { get; set; }

        /// <summary>
        /// This uses HideWhen rather than ShowWhen, so it stays visible for LookupProperty and for
        /// any IteratorType value the expression does not list. Selection is restricted to
        /// multi-select lookup properties.
        /// </summary>
        [DataMember(Order = 6, Name = nameof(LookupIteratorProperty))]
        [MFPropertyDef(
                Required = false,
                AllowEmpty = true,
                Datatypes = new MFilesAPI.MFDataType[] {
                    MFilesAPI.MFDataType.MFDatatypeMultiSelectLookup
                }
            )]
        [JsonConfEditor(IsRequired = false,
            Label = "Iterator property",
            HelpText = "Define iterator property.",
            Hidden = false,
            HideWhen = ".parent{._children{ .key == 'IteratorType' && (.value == 'Static' || .value == 'Interval' || .value == 'IntegerProperty') } }"
            )]
        public MFIdentifier LookupIteratorProperty { get; set; }

        /// <summary>
        /// Only integer and 64-bit integer properties can be chosen, and the field is shown only
        /// when IteratorType is IntegerProperty.
        /// </summary>
        [DataMember(Order = 6, Name = nameof(IntegerIteratorProperty))]
        [MFPropertyDef(
                Required = false,
                AllowEmpty = true,
                Datatypes = new MFilesAPI.MFDataType[] {
                    MFilesAPI.MFDataType.MFDatatypeInteger,
                    MFilesAPI.MFDataType.MFDatatypeInteger64
                }
            )]
        [JsonConfEditor(IsRequired = false,
            Label = "Iterator property",
            HelpText = "Define iterator property.",
            Hidden = true,
            ShowWhen = ".parent{._children{ .key == 'IteratorType' && .value == 'IntegerProperty' } }"
            )]
        public MFIdentifier IntegerIteratorProperty { get; set; }

        /// <summary>
        /// The editor enforces a minimum of 1, but the initializer leaves 0 when the value is never
        /// set through the editor.
        /// </summary>
        [DataMember(Order = 6, Name = nameof(StaticIterator))]
        [JsonConfIntegerEditor(
            Label = "Static value",
            IsRequired = false,
            Min = 1,
            Hidden = true,
            ShowWhen = ".parent{._children{ .key == 'IteratorType' && .value == 'Static' }}",
            HelpText = "Static value needs to be defined as integer value.")]
        public int StaticIterator { get; set; } = 0;

        /// <summary>
        /// Shown only for the Interval iterator type; holds the date range and cron expression that
        /// drive the duplicates.
        /// </summary>
        [DataMember(Order = 6, Name = nameof(IntervalSettings))]
        [JsonConfEditor(IsRequired = false, Label = "Interval settings",
            Hidden = true,
            ShowWhen = ".parent{._children{ .key == 'IteratorType' && .value == 'Interval' }}",
            HelpText = "Use cron expressions to define intervals and create all required object duplicates within a specified date range at once. \nFor example: You can define a monthly interval with a cron expression and set start and end dates. \nDuplicated objects will be created for every month between the start and end date.")]
        public IntervalSettings IntervalSettings { get; set; }

        /// <summary>
        /// There is no initializer, so this is null when nothing is configured. Code reading it
        /// must allow for null as well as an empty list.
        /// </summary>
        [DataMember(Order = 7, Name = nameof(PropertiesToAdd))]
        [JsonConfEditor(ChildName = "PropertyValue", Label = "Properties to add", HelpText = "Properties that will be set on duplicated object.")]
        public List<PropertySetterWithValueFrom> PropertiesToAdd { get; set; }

        /// <summary>
        /// Stored under the key "PropertiesToRemoval", which differs from the property name.
        /// AllowEmpty lets individual entries stay blank.
        /// </summary>
        [DataMember(Order = 8, Name = "PropertiesToRemoval")]
        [MFPropertyDef(
                AllowEmpty = true
            )]
        [JsonConfEditor(ChildName = "Property", Label = "Properties to remove", HelpText = "Template object properties that will be removed from duplicated object.")]
        public List<MFIdentifier> RemoveTemplateProperties { get; set; }

        /// <summary>
        /// A read-only alias that returns the same list instance as RemoveTemplateProperties.
        /// IgnoreDataMember keeps it from being written to the configuration a second time.
        /// </summary>
        [IgnoreDataMember]
        public List<MFIdentifier> PropertiesForRemoval => RemoveTemplateProperties;

        /// <summary>
        /// Stored under the key "NewObjectReferenceOnSearchResult". It has no ShowWhen rule, so it
        /// is visible for every template type.
        /// </summary>
        [DataMember(Order = 13, Name = "NewObjectReferenceOnSearchResult")]
        [JsonConfEditor(IsRequired = false, Label = "Add new object reference on search result",
            HelpText = "Add new object as property on search result object.")]
        public Reference NewObjectRefOnSearchResult { get; set; }

        /// <summary>
        /// Accepts single or multi-select lookup properties. It uses the same HideWhen expression
        /// as LookupIteratorProperty, so the two always appear and disappear together.
        /// </summary>
        [DataMember(Order = 14, Name = nameof(LookupIteratorItemProperty))]
        [MFPropertyDef(
                AllowEmpty = true,
                Required = false,
                Datatypes = new MFilesAPI.MFDataType[] {
                    MFilesAPI.MFDataType.MFDatatypeMultiSelectLookup,
                    MFilesAPI.MFDataType.MFDatatypeLookup
                }
            )]
        [JsonConfEditor(
            HelpText = "Property on new object that will store current iterator item.",
            Label = "Iterator item property",
            Hidden = false,
            HideWhen = ".parent{ ._children{ .key == 'IteratorType' && (.value == 'Static' || .value == 'Interval' || .value == 'IntegerProperty') } }")]
        public MFIdentifier LookupIteratorItemProperty { get; set; }

        /// <summary>
        /// Shown for both IntegerProperty and Static, so a static count can also write the current
        /// iterator value to an integer property.
        /// </summary>
        [DataMember(Order = 14, Name = nameof(IntegerIteratorItemProperty))]
        [MFPropertyDef(
                AllowEmpty = true,
                Required = false,
                Datatypes = new MFilesAPI.MFDataType[] {
                    MFilesAPI.MFDataType.MFDatatypeInteger,
                    MFilesAPI.MFDataType.MFDatatypeInteger64
                }
            )]
        [JsonConfEditor(
            HelpText = "Property on new object that will store current iterator item.",
            Label = "Iterator item property",
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'IteratorType' && (.value == 'IntegerProperty' || .value == 'Static') } }")]
        public MFIdentifier IntegerIteratorItemProperty { get; set; }

        /// <summary>
        /// Restricted to date properties and shown only for Interval, where each iterator item is a
        /// date.
        /// </summary>
        [DataMember(Order = 14, Name = nameof(DateIteratorItemProperty))]
        [MFPropertyDef(
                AllowEmpty = true,
                Required = false,
                Datatypes = new MFilesAPI.MFDataType[] {
                    MFilesAPI.MFDataType.MFDatatypeDate
                }
            )]
        [JsonConfEditor(
            HelpText = "Property on new object that will store current iterator item.",
            Label = "Iterator item property",
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'IteratorType' && .value == 'Interval' } }")]
        public MFIdentifier DateIteratorItemProperty { get; set; }

        /// <summary>
        /// HideWhen hides this for Static and IntegerProperty, so it is shown for LookupProperty
        /// and Interval. That differs from IntegerIteratorItemProperty, which is shown exactly for
        /// Static and IntegerProperty.
        /// </summary>
        [DataMember(Order = 15, Name = nameof(IteratorIndexProperty))]
        [MFPropertyDef(
                AllowEmpty = true,
                Required = false,
                Datatypes = new MFilesAPI.MFDataType[] {
                    MFilesAPI.MFDataType.MFDatatypeInteger,
                    MFilesAPI.MFDataType.MFDatatypeInteger64
                }
            )]
        [JsonConfEditor(
            HelpText = "Property on new object that will store index of current iterator item. Index numbering starts at 1.",
            Label = "Iterator index property",
            Hidden = false,
            HideWhen = ".parent{ ._children{ .key == 'IteratorType' && (.value == 'Static' || .value == 'IntegerProperty') } }")]
        public MFIdentifier IteratorIndexProperty { get; set; }
    }
}
