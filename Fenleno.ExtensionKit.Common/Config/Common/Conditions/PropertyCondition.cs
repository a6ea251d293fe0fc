/*
 * Defines a configurable condition that compares one property of an object against an expected
 * value, with a wider operator set that includes contains and starts-with tests. Matches reads the
 * actual value from the target object and builds the expected value from the source object. It
 * then asks OperatorsFactory for a comparer matching Operator. The same settings can instead be
 * added as a property condition to M-Files search conditions or to a search builder, either
 * relative to an object or with only a vault.
 */
using System;
using System.Runtime.Serialization;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Operators;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions.Exceptions;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Common.Config.Common.Conditions
{
    [DataContract]
    [JsonConfEditor(NameMember = nameof(PropertyCondition.Property))]
    public class PropertyCondition : PropertyConditionBase<MFConditionType>
    {
        /// <summary>
        /// Excluded from serialization, so it never appears in or loads from the stored
        /// configuration.
        /// </summary>
        [IgnoreDataMember]
        public override ValueFrom ConditionFor { get; set; }

        [DataMember(Order = 2, Name = "Operator")]
        [JsonConfEditor(
            TypeEditor = "options",
            Options = "{selectOptions:[" +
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
            "]}",
            DefaultValue = "MFConditionTypeEqual",
            HelpText = "Operator to apply in comparison of actual and expected property value")]
        public override string OperatorDropdown { get; set; } = "MFConditionTypeEqual";

        [IgnoreDataMember]
        public override MFConditionType Operator
        {
            get
            {
                // An unparseable or empty OperatorDropdown falls back to Equal, so Matches and the
                // search methods always get a defined operator.
                if (!Enum.TryParse(OperatorDropdown, out MFConditionType result))
                {
                    return MFConditionType.MFConditionTypeEqual;
                }

                return result;
            }
        }

        public override bool Matches(ObjVerEx obj)
        {
            return Matches(obj, obj);
        }

        public override bool Matches(ObjVerEx targetObj, ObjVerEx sourceObj)
        {
            // The actual value comes from targetObj, while the expected value below comes only
            // from sourceObj.
            var actualValue = targetObj?.GetProperty(Property)?.TypedValue;
            var expected = CreateTypedValue(sourceObj);
            // With no comparer for the selected operator, the condition reports no match instead
            // of throwing.
            var comparer = OperatorsFactory.GetOperator(Operator);
            if (comparer is null)
            {
                return false;
            }
            return comparer.Compare(actualValue, expected);
        }

        public void AddToSearchConditions(SearchConditions conditions, ObjVerEx obj)
        {
            // Returns without adding anything when the property is missing, has no ID or is empty,
            // or when no Value is set, so incomplete settings are silently skipped.
            if (!(Property is { } property && Value is { }
               && property.IsIDAvailable && !property.IsEmpty))
                return;

            try
            {
                conditions.AddPropertyCondition(property.ID, this.Operator, this.CreateTypedValue(obj));
            }
            catch (Exception ex)
            {
                // Wraps any failure with the property and the object version string, so the log
                // shows which condition and object caused it.
                throw new PropertyConditionException(
                    $"Error creating search condition for property {Property} referencing object {obj.TryGetObjVerString()}.",
                    ex);
            }
        }

        /// <summary>
        /// Same as the object overload, but builds the expected value with only the vault and no
        /// object.
        /// </summary>
        public void AddToSearchConditions(SearchConditions conditions, Vault vault)
        {
            if (!(Property is { } property && Value is { }
               && property.IsIDAvailable && !property.IsEmpty))
                return;

            try
            {
                conditions.AddPropertyCondition(property?.ID ?? -1, this.Operator, this.CreateTypedValue(vault));
            }
            catch (Exception ex)
            {
                throw new PropertyConditionException(
                    $"Error creating search {Property} condition.",
                    ex);
            }
        }

        /// <summary>
        /// Both builder overloads delegate to AddToSearchConditions using the builder's Conditions
        /// collection.
        /// </summary>
        public void AddToSearchBuilder(MFSearchBuilder builder, ObjVerEx obj)
            => this.AddToSearchConditions(builder?.Conditions, obj);

        public void AddToSearchBuilder(MFSearchBuilder builder, Vault vault)
            => this.AddToSearchConditions(builder?.Conditions, vault);
    }
}
