/*
 * Configures a condition on an object status field for searches. It keeps two operator/value
 * pairs: an object-type pair that the editor shows only when Field is 'Type', and an integer pair
 * shown otherwise. Value, Operator and MFDataType each pick the pair that matches MFField, so the
 * data type sent to the search always agrees with the kind of value. Both AddToSearchConditions
 * overloads pass these to AddStatusCondition and skip when the field or operator cannot be
 * resolved.
 */
using System;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.Config.Common.Search
{
    [DataContract]
    [JsonConfEditor(NameMember = "Field")]
    public class StatusFieldCondition : StatusField
    {
        // For simple value comparison
        private string _simpleValueOperator = "MFConditionTypeEqual";
        // For object type comparison
        private string _objTypeOperator = "MFConditionTypeEqual";

        [DataMember(Order = 2, IsRequired = false, Name = "SimpleValueOperator")]
        [JsonConfEditor(TypeEditor = "options",
        Options = @"{selectOptions:[{label:""="", value:""MFConditionTypeEqual""},{label:""!="", value:""MFConditionTypeNotEqual""},{label:"">"", value:""MFConditionTypeGreaterThan""},{label:""<"", value:""MFConditionTypeLessThan""},{label:"">="", value:""MFConditionTypeGreaterThanOrEqual""},{label:""<="", value:""MFConditionTypeLessThanOrEqual""},]}",
        DefaultValue = "MFConditionTypeEqual",
        Label = "Operator",
        Hidden = false,
        HideWhen = ".parent._children{.key == 'Field' && .value == 'Type' }",
        HelpText = "Operator to apply in comparison of actual and expected property value")]
        public string SimpleValueOperator
        {
            get { return _simpleValueOperator; }
            set { _simpleValueOperator = value; }
        }

        /// <summary>
        /// This shares Order 2 with SimpleValueOperator. The ShowWhen/HideWhen rules make only one
        /// of the two editable for a given Field, but both are still serialized.
        /// </summary>
        [DataMember(Order = 2, IsRequired = false, Name = "ObjTypeOperator")]
        [JsonConfEditor(TypeEditor = "options",
        Options = @"{selectOptions:[{label:""="", value:""MFConditionTypeEqual""},{label:""!="", value:""MFConditionTypeNotEqual""},]}",
        DefaultValue = "MFConditionTypeEqual",
        Label = "Operator",
        Hidden = true,
        ShowWhen = ".parent._children{.key == 'Field' && .value == 'Type' }",
        HelpText = "Operator to apply in comparison of actual and expected property value")]
        public string ObjTypeOperator
        {
            get { return _objTypeOperator; }
            set { _objTypeOperator = value; }
        }

        private MFIdentifier _objTypeValue;
        private int _simpleValue;

        [DataMember(Order = 3, Name = "ObjectTypeValue")]
        [MFObjType(AllowEmpty = true, Required = false)]
        [JsonConfEditor(Label = "Value", IsRequired = false, HelpText = "Object type value.",
        Hidden = true, 
        ShowWhen = ".parent._children{.key == 'Field' && .value == 'Type' }")]
        public MFIdentifier ObjTypeValue
        {
            get { return _objTypeValue; }
            set { _objTypeValue = value; }
        }

        [DataMember(Order = 3, Name = "SimpleValue")]
        [JsonConfIntegerEditor(Label = "Value", IsRequired = false, HelpText = "Status field value.",
        Hidden = false,
        HideWhen = ".parent._children{.key == 'Field' && .value == 'Type' }")]
        public int SimpleValue
        {
            get { return _simpleValue; }
            set { _simpleValue = value; }
        }

        [IgnoreDataMember]
        public object Value
        {
            get
            {
                // For the object-type field, the ID comes out as a nullable int that is null when
                // ObjTypeValue is unset. For any other field, the boxed SimpleValue is returned,
                // which is 0 when it was never configured.
                return (MFField == MFStatusType.MFStatusTypeObjectType) ? (int?)ObjTypeValue?.ID : SimpleValue;
            }
        }

        [IgnoreDataMember]
        public string Operator
        {
            get
            {
                if (MFField == MFStatusType.MFStatusTypeObjectType)
                    return ObjTypeOperator;
                else
                    return SimpleValueOperator;
            }
        }

        [IgnoreDataMember]
        public MFDataType MFDataType
        {
            get
            {
                // An object type is compared as a lookup and every other status field as an
                // integer, matching the value that Value returns.
                return (MFField == MFStatusType.MFStatusTypeObjectType) ? MFDataType.MFDatatypeLookup : MFDataType.MFDatatypeInteger;
            }
        }

        [IgnoreDataMember]
        public MFConditionType? MFOperator
        {
            get
            {
                // Unlike PropertyCondition, an operator that cannot be parsed gives null rather
                // than Equal. AddToSearchConditions then adds no condition at all.
                return (Enum.TryParse(Operator, out MFConditionType conditionType)) ? conditionType : (MFConditionType?)null;
            }
        }

        public override void AddToSearchConditions(SearchConditions conditions, ObjVerEx obj)
        {
            // Both the field and the operator must resolve. Otherwise no condition is added and no
            // error is raised.
            if (!MFField.HasValue || !MFOperator.HasValue) return;

            try
            {
                // A null conditions collection is skipped through the null-conditional call
                // instead of throwing.
                conditions?.AddStatusCondition(MFField.Value, MFOperator.Value, MFDataType, this.Value);
            }
            catch (Exception ex)
            {
                // The object ID is included in the message so the failing rule can be traced to
                // the object being processed.
                throw new Exception($"Error creating search {Field} condition referencing object {obj.TryGetObjIDString()}.", ex);
            }
        }

        /// <summary>
        /// Same logic as the object overload, but the error message identifies only the field.
        /// </summary>
        public void AddToSearchConditions(SearchConditions conditions, Vault vault)
        {
            if (!MFField.HasValue || !MFOperator.HasValue) return;

            try
            {
                conditions?.AddStatusCondition(MFField.Value, MFOperator.Value, MFDataType, this.Value);
            }
            catch (Exception ex)
            {
                throw new Exception($"Error creating search {Field} condition.", ex);
            }
        }
    }
}
