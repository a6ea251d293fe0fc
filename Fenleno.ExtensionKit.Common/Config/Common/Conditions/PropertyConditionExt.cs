/*
 * Defines a configurable property condition on M-Files objects that can be evaluated directly or
 * turned into a search condition. The chosen operator is stored as a string from an editor
 * dropdown and parsed into an MFConditionTypeExt enum on each read, falling back to equal.
 * Matching reads the property from a target object, builds the expected TypedValue from a source
 * object, and passes both to an operator from OperatorsFactory. Search use maps the operator onto
 * an M-Files API condition type and wraps any failure in a PropertyConditionException.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Extensions;
using System;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions.Exceptions;
using Fenleno.ExtensionKit.Common.Operators;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Common.Config.Common.Conditions
{
    /// <summary>
    /// The editor shows each condition under its Property. Operator selection and typed-value
    /// creation are specialised here over PropertyConditionBase.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = nameof(Property))]
    public class PropertyConditionExt : PropertyConditionBase<MFConditionTypeExt>
    {
        /// <summary>
        /// Excluded from serialization, so the setting is not saved with this condition.
        /// </summary>
        [IgnoreDataMember]
        public override ValueFrom ConditionFor { get; set; }

        /// <summary>
        /// Holds the enum member name rather than the enum, which is the form the dropdown writes
        /// and the Operator property parses.
        /// </summary>
        private string _operatorDropdown = MFConditionTypeExt.MFConditionTypeEqual.ToString();

        /// <summary>
        /// Saved under the name "Operator". Each option's value is the text that Operator must
        /// parse, so a renamed enum member would silently become equal.
        /// </summary>
        [DataMember(Order = 2, Name = "Operator")]
        [JsonConfEditor(TypeEditor = "options", Options = "{selectOptions:[{label:\"=\", value:\"MFConditionTypeEqual\"},{label:\"!=\", value:\"MFConditionTypeNotEqual\"},{label:\">\", value:\"MFConditionTypeGreaterThan\"},{label:\"<\", value:\"MFConditionTypeLessThan\"},{label:\">=\", value:\"MFConditionTypeGreaterThanOrEqual\"},{label:\"<=\", value:\"MFConditionTypeLessThanOrEqual\"},{label:\"Contains\", value:\"MFConditionTypeContains\"},{label:\"Does not contain\", value:\"MFConditionTypeDoesNotContain\"},{label:\"Starts with\", value:\"MFConditionTypeStartsWith\"},{label:\"Does not start with\", value:\"MFConditionTypeDoesNotStartWith\"},{label:\"Matches regex\", value:\"MatchesRegex\"},{label:\"One of\", value:\"OneOf\"},{label:\"Not one of\", value:\"NotOneOf\"},{label:\"Is contained in\", value:\"IsContainedIn\"},{label:\"Is not contained in\", value:\"IsNotContainedIn\"}]}",
            DefaultValue = nameof(MFConditionTypeExt.MFConditionTypeEqual),
            HelpText = "Operator to apply in comparison of actual and expected property value")]
        public override string OperatorDropdown 
        {
            get
            {
                return _operatorDropdown;
            }
            set
            {
                _operatorDropdown = value;
            }
        }

        /// <summary>
        /// Parsing is redone on every read. For example, "MatchesRegex" yields MatchesRegex, while
        /// null or "Foo" fails TryParse and yields MFConditionTypeEqual.
        /// </summary>
        [IgnoreDataMember]
        public override MFConditionTypeExt Operator
            => Enum.TryParse(OperatorDropdown, out MFConditionTypeExt result) ? result : MFConditionTypeExt.MFConditionTypeEqual;

        /// <summary>
        /// Uses the same object as both the property holder and the source for placeholder
        /// expansion.
        /// </summary>
        public override bool Matches(MFiles.VAF.Common.ObjVerEx obj)
        {
            return Matches(obj, obj);
        }

        public override bool Matches(MFiles.VAF.Common.ObjVerEx targetObj, MFiles.VAF.Common.ObjVerEx sourceObj)
        {
            // A null target object or a missing property leaves targetPropValue null, and the
            // operator still receives it.
            var targetPropValue = targetObj?.GetProperty(Property)?.TypedValue;
            var expectedPropValue = CreateTypedValue(sourceObj);
            var @operator = OperatorsFactory.GetOperator(Operator);

            // An operator the factory cannot supply makes the condition not match instead of
            // throwing.
            if (@operator is null)
                return false;

            return @operator.Compare(targetPropValue, expectedPropValue);
        }

        public override MFilesAPI.TypedValue CreateTypedValue(MFiles.VAF.Common.ObjVerEx obj)
        {
            // A regex pattern is always built as plain text with no value list (-1), whatever the
            // property's own data type is.
            if(Operator == MFConditionTypeExt.MatchesRegex)
                return CreateTypedValue(obj, MFilesAPI.MFDataType.MFDatatypeText, -1);

            return base.CreateTypedValue(obj);
        }

        public override MFilesAPI.TypedValue CreateTypedValue(MFilesAPI.Vault vault)
        {
            if (Operator == MFConditionTypeExt.MatchesRegex)
                return CreateTypedValue(vault, MFilesAPI.MFDataType.MFDatatypeText, -1);

            return base.CreateTypedValue(vault);
        }

        /// <summary>
        /// Create a typed value for the condition.
        /// </summary>
        /// <param name="obj">The object that is being evaluated.</param>
        /// <param name="dataType">The data type for the value.</param>
        /// <param name="valueList">The value list to use, if it's a value list lookup.</param>
        /// <returns>The created value, or null if one cannot be created.</returns>
        protected override MFilesAPI.TypedValue CreateTypedValue(MFiles.VAF.Common.ObjVerEx obj, MFilesAPI.MFDataType dataType, int valueList)
        {
            // No value?
            if (Value is null)
                return null;

            // Depending on the type of value.
            switch (Value.Mode)
            {
                // None specified.
                case TypedValueSettingMode.Null:
                    // Null mode means no expected value is produced.
                    return null;

                // Empty.
                case TypedValueSettingMode.Empty:
                    // Empty mode yields an empty value of the requested type, so it can still be
                    // compared or searched.
                    return TypedValueCreate.CreateEmptyTypedValue(dataType);

                // Lookup custom.
                case TypedValueSettingMode.CalculatedValue:

                    // Expand the template.
                    var values = obj?.ExpandPlaceholders(Value.DynamicValue)?.GetExpandedValues<MFilesAPI.TypedValue>()?.ToList() ?? new System.Collections.Generic.List<MFilesAPI.TypedValue>();

                    // Should we upgrade the param to 'multi-select lookup'?
                    if (values.Count > 1 && dataType == MFilesAPI.MFDataType.MFDatatypeLookup)
                        dataType = MFilesAPI.MFDataType.MFDatatypeMultiSelectLookup;

                    // Calculated text -- transform to MultiLineText if the original value is longer than 100 characters // This avoids the error SQL Error: String or binary data would be truncated
                    if (dataType == MFilesAPI.MFDataType.MFDatatypeText && obj != null && obj.ExpandPlaceholderText(Value.DynamicValue).Length > 100)
                    {
                        // The threshold is strict: expanded text of exactly 100 characters stays
                        // Text, while 101 characters switches to MultiLineText.
                        dataType = MFilesAPI.MFDataType.MFDatatypeMultiLineText;
                    }

                    // Change the param to calculated value.
                    return Value.CreateDynamicTypedValue(obj, dataType, valueList);

                // Lookup normal.
                case TypedValueSettingMode.StaticValue:
                    // Static values ignore dataType and valueList and take the vault from obj,
                    // which is null when obj is null.
                    return Value.CreateStaticTypedValue(obj?.Vault, true);

                // Any mode not handled above produces no value.
                default:
                    return null;
            }
        }

        /// <summary>
        /// A condition with an unresolved, empty or missing property, or with no Value, adds
        /// nothing and raises no error. The typed value is built against obj, so placeholders
        /// expand from that object.
        /// </summary>
        public void AddToSearchConditions(MFilesAPI.SearchConditions conditions, MFiles.VAF.Common.ObjVerEx obj)
        {
            if (Property is null || Property.IsIDAvailable is false || Value is null || Property.IsEmpty)
            {
                return;
            }

            try
            {
                // Conversion sits inside the try block, so an operator with no search equivalent
                // is rethrown with the property and object named in the message.
                var mfConditionType = ConvertToMfConditionType(Operator);
                conditions.AddPropertyCondition(Property.ID,
                    mfConditionType,
                    CreateTypedValue(obj));
            }
            catch (Exception ex)
            {
                throw new PropertyConditionException($@"Error creating search condition for property {Property} referencing object {obj.TryGetObjVerString()}.", ex);
            }
        }

        /// <summary>
        /// Same as the object overload, but the value is built from the vault alone, so no
        /// per-object placeholder context is supplied.
        /// </summary>
        public void AddToSearchConditions(MFilesAPI.SearchConditions conditions, MFilesAPI.Vault vault)
        {
            if (Property is null || Property.IsIDAvailable is false || Value is null || Property.IsEmpty)
            {
                return;
            }

            try
            {
                MFilesAPI.MFConditionType mfConditionType = ConvertToMfConditionType(Operator);
                MFilesAPI.TypedValue propValue = CreateTypedValue(vault);
                conditions.AddPropertyCondition(Property?.ID ?? -1, mfConditionType, propValue);
            }
            catch (Exception ex)
            {
                throw new PropertyConditionException($@"Error creating search {Property} condition.", ex);
            }
        }

        /// <summary>
        /// Maps only equal, not equal, wildcard, starts-with and the four ordering comparisons. Any
        /// other value, such as MatchesRegex, reaches the default branch and throws, so those
        /// operators work in Matches but cannot be used for searching.
        /// </summary>
        public MFilesAPI.MFConditionType ConvertToMfConditionType(MFConditionTypeExt type)
        {
            switch (type)
            {
                case MFConditionTypeExt.MFConditionTypeEqual:
                    return MFilesAPI.MFConditionType.MFConditionTypeEqual;
                case MFConditionTypeExt.MFConditionTypeNotEqual:
                    return MFilesAPI.MFConditionType.MFConditionTypeNotEqual;
                case MFConditionTypeExt.MFConditionTypeMatchesWildcardPattern:
                    return MFilesAPI.MFConditionType.MFConditionTypeMatchesWildcardPattern;
                case MFConditionTypeExt.MFConditionTypeDoesNotMatchWildcardPattern:
                    return MFilesAPI.MFConditionType.MFConditionTypeDoesNotMatchWildcardPattern;
                case MFConditionTypeExt.MFConditionTypeStartsWith:
                    return MFilesAPI.MFConditionType.MFConditionTypeStartsWith;
                case MFConditionTypeExt.MFConditionTypeDoesNotStartWith:
                    return MFilesAPI.MFConditionType.MFConditionTypeDoesNotStartWith;
                case MFConditionTypeExt.MFConditionTypeGreaterThan:
                    return MFilesAPI.MFConditionType.MFConditionTypeGreaterThan;
                case MFConditionTypeExt.MFConditionTypeGreaterThanOrEqual:
                    return MFilesAPI.MFConditionType.MFConditionTypeGreaterThanOrEqual;
                case MFConditionTypeExt.MFConditionTypeLessThan:
                    return MFilesAPI.MFConditionType.MFConditionTypeLessThan;
                case MFConditionTypeExt.MFConditionTypeLessThanOrEqual:
                    return MFilesAPI.MFConditionType.MFConditionTypeLessThanOrEqual;
                // Called from AddToSearchConditions, this exception ends up as the inner exception
                // of the wrapper thrown there.
                default:
                    throw new PropertyConditionException("Unrecognized condition type operator!");
            }
        }
    }
}
