/*
 * Describes one search condition on an object status field (ID, version, external ID, object type
 * or deleted flag) as configuration for the VAF JSON editor, and turns it into an M-Files search
 * condition. The inherited MFField decides which operator property, which static value property
 * and which MF data type are used, and the ShowWhen rules show only the matching inputs. GetValue
 * picks the comparison value by ValueType: the stored static value, the same status read from a
 * given object, or a placeholder expression expanded on that object. AddToSearchConditions
 * combines field, parsed operator, data type and value into one status condition, either relative
 * to an object or with no object.
 */
using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Core;
using MFiles.VAF.Extensions;
using MFilesAPI;
using System;
using System.Runtime.Serialization;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Common.Config.Common.Conditions
{
    [DataContract]
    [JsonConfEditor(NameMember = nameof(Field))]
    public class StatusFieldCondition : StatusField
    {
        /// <summary>
        /// Operator for the ID, ExternalID and Version fields. The stored strings must match
        /// MFConditionType member names, because MFOperator parses them with Enum.TryParse; an
        /// unparsable value leaves the condition out.
        /// </summary>
        [DataMember(Order = 2, Name = "SimpleValueOperator")]
        [JsonConfEditor(TypeEditor = "options", Options = "{selectOptions:[" +
                "{label:\"=\", value:\"MFConditionTypeEqual\"}," +
                "{label:\"!=\", value:\"MFConditionTypeNotEqual\"}," +
                "{label:\">\", value:\"MFConditionTypeGreaterThan\"}," +
                "{label:\"<\", value:\"MFConditionTypeLessThan\"}," +
                "{label:\">=\", value:\"MFConditionTypeGreaterThanOrEqual\"}," +
                "{label:\"<=\", value:\"MFConditionTypeLessThanOrEqual\"},]}",
            DefaultValue = "MFConditionTypeEqual",
            Label = "Operator",
            Hidden = true,
            ShowWhen = ".parent{ ._children{.key == 'Field' && ( .value == 'ID' || .value == 'ExternalID' || .value == 'Version')} }",
            HelpText = "Operator to apply in comparison of actual and expected property value")]

        public string SimpleValueOperator { get; set; } = "MFConditionTypeEqual";

        /// <summary>
        /// Serialized as ObjTypeOperator but used for both the object type and deleted fields,
        /// which offer only equal and not equal. Changing the data member name would stop saved
        /// configuration from loading into this property.
        /// </summary>
        [DataMember(Order = 2, Name = "ObjTypeOperator")]
        [JsonConfEditor(TypeEditor = "options", Options = "{selectOptions:[" +
                "{label:\"=\", value:\"MFConditionTypeEqual\"}," +
                "{label:\"!=\", value:\"MFConditionTypeNotEqual\"}," +
                "]}",
            DefaultValue = "MFConditionTypeEqual",
            Label = "Operator",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'Field' && (.value == 'Type' || .value == 'Deleted') }",
            HelpText = "Operator to apply in comparison of actual and expected property value")]
        public string BooleanOperator { get; set; } = "MFConditionTypeEqual";

        /// <summary>
        /// Nullable so an unset choice can be detected; GetValue throws ArgumentNullException while
        /// it is still null.
        /// </summary>
        [DataMember(Order = 3, Name = "ValueType")]
        [JsonConfEditor(IsRequired = true, Label = "Value type", HelpText = "Value type.")]
        public StatusFieldConditionValueType? ValueType { get; set; }

        /// <summary>
        /// Only the ID of this identifier is used, by StaticValue for the object type field.
        /// </summary>
        [DataMember(Order = 4, Name = "ObjectTypeValue")]
        [MFObjType(AllowEmpty = true, Required = false)]
        [JsonConfEditor(Label = "Value", IsRequired = false, HelpText = "Object type value.",
            Hidden = true, ShowWhen = ".parent{ ._children{.key == 'Field' && .value == 'Type' } && ._children{.key == 'ValueType' && .value == 'Static' }}")]
        public MFIdentifier ObjTypeValue { get; set; }

        [DataMember(Order = 4, Name = "BooleanSimpleValue")]
        [JsonConfEditor(Label = "Value", IsRequired = false, DefaultValue = false, HelpText = "Status field value.",
            Hidden = true, ShowWhen = ".parent{ ._children{.key == 'Field' && .value == 'Deleted' } && ._children{.key == 'ValueType' && .value == 'Static' }}")]
        public bool BooleanSimpleValue { get; set; } = false;

        /// <summary>
        /// Serialized as SimpleValue; it is the static value for every field that StaticValue does
        /// not handle by name, such as object ID and version.
        /// </summary>
        [DataMember(Order = 4, Name = "SimpleValue")]
        [JsonConfIntegerEditor(Label = "Value", IsRequired = false, HelpText = "Status field value.",
            Hidden = true, ShowWhen = ".parent{ ._children{.key == 'Field' && ( .value == 'ID'  || .value == 'Version') } && ._children{.key == 'ValueType' && .value == 'Static' }}")]
        public int IntegerSimpleValue { get; set; }

        [DataMember(Order = 4, Name = "SimpleStringValue")]
        [JsonConfEditor(Label = "Value", IsRequired = false, HelpText = "Status field value.",
            Hidden = true, ShowWhen = ".parent{ ._children{.key == 'Field' && .value == 'ExternalID' } && ._children{.key == 'ValueType' && .value == 'Static' }}")]
        public string StringSimpleValue { get; set; }

        /// <summary>
        /// Shown for any field once ValueType is Dynamic. It is expanded against the object in
        /// GetValueExpression, so it yields a string whatever the field's data type.
        /// </summary>
        [DataMember(Order = 4, Name = "DynamicValue")]
        [JsonConfEditor(Label = "Value", IsRequired = false, TypeEditor = "placeholderText", HelpText = "Status field value expression evaluated on source object.",
            Hidden = true, ShowWhen = ".parent{ ._children{.key == 'ValueType' && .value == 'Dynamic' }}")]
        public string DynamicValue { get; set; }

        /// <summary>
        /// Resolves the comparison value. With a null object, FromSource and Dynamic both yield
        /// null, so only Static gives a real value.
        /// </summary>
        public override object GetValue(ObjVerEx obj)
        {
            switch (ValueType ?? throw new ArgumentNullException(nameof(ValueType), "Value type not configured."))
            {
                case StatusFieldConditionValueType.Static:
                    return StaticValue;
                case StatusFieldConditionValueType.FromSource:
                    return GetValueFromObject(obj);
                case StatusFieldConditionValueType.Dynamic:
                    return GetValueExpression(obj, DynamicValue);
                default:
                    throw new ArgumentOutOfRangeException(nameof(ValueType), "Invalid value type configured.");
            }
        }
        /// <summary>
        /// Picks the stored value property that matches MFField; any other field, including a null
        /// one, falls back to IntegerSimpleValue.
        /// </summary>
        [IgnoreDataMember()]
        private object StaticValue
        {
            get
            {
                switch (MFField)
                {
                    case MFStatusType.MFStatusTypeDeleted:
                        return BooleanSimpleValue;
                    case MFStatusType.MFStatusTypeObjectTypeID:
                        return ObjTypeValue.ID;
                    case MFStatusType.MFStatusTypeExtID:
                        return StringSimpleValue;
                }
                return IntegerSimpleValue;
            }
        }
        /// <summary>
        /// Object type and deleted use the two-option operator; all other fields use
        /// SimpleValueOperator.
        /// </summary>
        [IgnoreDataMember()]
        public string Operator
        {
            get
            {
                switch (MFField)
                {
                    case MFStatusType.MFStatusTypeObjectTypeID:
                    case MFStatusType.MFStatusTypeDeleted:
                        return BooleanOperator;
                }
                return SimpleValueOperator;
            }
        }
        /// <summary>
        /// Data type handed to the search condition; for example, an external ID field gives text
        /// and an object ID field falls through to integer.
        /// </summary>
        [IgnoreDataMember()]
        public MFDataType MFDataType
        {
            get
            {
                switch (MFField)
                {
                    case MFStatusType.MFStatusTypeExtID:
                        return MFDataType.MFDatatypeText;
                    case MFStatusType.MFStatusTypeDeleted:
                        return MFDataType.MFDatatypeBoolean;
                    case MFStatusType.MFStatusTypeObjectTypeID:
                        return MFDataType.MFDatatypeLookup;
                }
                return MFDataType.MFDatatypeInteger;
            }
        }
        /// <summary>
        /// For example, "MFConditionTypeNotEqual" parses to NotEqual, while an empty or unknown
        /// string gives null.
        /// </summary>
        [IgnoreDataMember()]
        public MFConditionType? MFOperator
        {
            get
            {
                if (Enum.TryParse(Operator, out MFConditionType t))
                {
                    return t;
                }
                return null;
            }
        }
        /// <summary>
        /// When MFField or MFOperator is null, nothing is added and no error is raised. A null
        /// conditions collection skips the whole call, GetValue included, because ?. short-circuits
        /// argument evaluation. Example: MFField ObjectID, ValueType Static, IntegerSimpleValue 42
        /// and operator MFConditionTypeGreaterThan give AddStatusCondition(ObjectID, GreaterThan,
        /// Integer, 42).
        /// </summary>
        public override void AddToSearchConditions(SearchConditions conditions, ObjVerEx obj)
        {
            if (MFField != null && MFOperator != null)
            {
                try
                {
                    conditions?.AddStatusCondition((MFStatusType)MFField, (MFConditionType)MFOperator, MFDataType, GetValue(obj));
                }
                catch (Exception ex)
                {
                    // Wraps any failure, such as an unset ValueType or an unknown source field,
                    // with the field name and the object version text; the original exception
                    // stays as the inner exception.
                    throw new Exception($"Error creating search {Field} condition referencing object {obj.TryGetObjVerString()}.", ex);
                }
            }
        }
        /// <summary>
        /// Variant with no object: GetValue receives null, so only a Static value type produces a
        /// non-null value.
        /// </summary>
        public void AddToSearchConditions(SearchConditions conditions, Vault vault)
        {
            if (MFField != null && MFOperator != null)
            {
                try
                {
                    conditions?.AddStatusCondition((MFStatusType)MFField, (MFConditionType)MFOperator, MFDataType, GetValue(null));
                }
                catch (Exception ex)
                {
                    throw new Exception($"Error creating search {Field} condition.", ex);
                }
            }
        }

        private string GetValueExpression(ObjVerEx obj, string expression)
        {
            // A missing object or expression gives null instead of an expansion.
            if (obj == null || expression == null) return null;

            return obj.ExpandPlaceholderText(expression, true, false);
        }

        private object GetValueFromObject(ObjVerEx obj)
        {
            // Without an object there is nothing to read, so the value is null rather than an
            // error.
            if (obj == null) return null;

            switch (MFField)
            {
                case MFStatusType.MFStatusTypeObjectID:
                    return obj.ID;
                case MFStatusType.MFStatusTypeObjectVersionID:
                    return obj.Version;
                case MFStatusType.MFStatusTypeExtID:
                    // The external ID is read as the display ID from the object's info.
                    return obj.Info.DisplayID;
                case MFStatusType.MFStatusTypeObjectTypeID:
                    return obj.Type;
                case MFStatusType.MFStatusTypeDeleted:
                    return obj.IsDeleted;
            }
            // Any field without a case above ends here, and the AddToSearchConditions overloads
            // wrap this exception with context.
            throw new ArgumentOutOfRangeException("Field", "Invalid status field.");
        }
    }
}
