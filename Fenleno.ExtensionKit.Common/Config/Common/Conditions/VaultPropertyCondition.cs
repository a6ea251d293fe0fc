/*
 * Holds one configured property condition (a vault property, an operator name and an expected
 * value) and turns it into a property search condition. The operator is stored as a string so the
 * configuration editor's dropdown can hold it, and it is parsed each time it is read. Each
 * AddToSearchConditions overload resolves the property against a vault and returns without adding
 * anything when that fails. Otherwise it builds the value through a virtual Create method: the
 * dynamic one evaluates Value against a source object, and the static one converts Value as
 * literal text.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using System;
using System.Runtime.Serialization;
using static Fenleno.VAF.Helpers.Extensions.MFUtilsExtensions;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Common.Config.Common.Conditions
{
    [DataContract]
    public class VaultPropertyCondition
    {
        private VaultStructureItem _property;

        [DataMember(Name = "Property", Order = 1)]
        [MFPropertyDef]
        public VaultStructureItem Property
        {
            get { return _property; }
            set { _property = value; }
        }

        private string _operatorDropdown = nameof(MFConditionType.MFConditionTypeEqual);

        [DataMember(Name = "Operator", Order = 2)]
        [JsonConfEditor(
            TypeEditor = "options",
            Options =
                "{" +
                "selectOptions:[" +
                "{label:\"=\", value:\"MFConditionTypeEqual\"}," +
                "{label:\"!=\", value:\"MFConditionTypeNotEqual\"}," +
                "{label:\">\", value:\"MFConditionTypeGreaterThan\"}," +
                "{label:\"<\", value:\"MFConditionTypeLessThan\"}," +
                "{label:\">=\", value:\"MFConditionTypeGreaterThanOrEqual\"},"+
                "{label:\"<=\", value:\"MFConditionTypeLessThanOrEqual\"},"+
                "{label:\"Contains\", value:\"MFConditionTypeContains\"}," +
                "{label:\"Does not contain\", value:\"MFConditionTypeDoesNotContain\"}," +
                "{label:\"Starts with\", value:\"MFConditionTypeStartsWith\"}," +
                "{label:\"Does not start with\", value:\"MFConditionTypeDoesNotStartWith\"}]" +
                "}",
            DefaultValue = nameof(MFConditionType.MFConditionTypeEqual),
            HelpText = "Operator to apply in comparison of actual and expected property value"
            )]
        public string OperatorDropdown
        {
            get { return _operatorDropdown; }
            set { _operatorDropdown = value; }
        }

        [IgnoreDataMember]
        public MFConditionType Operator
        {
            get
            {
                MFConditionType mfOperator;
                // Parsing is by enum member name, and a null or unmatched name falls back to
                // equality. For example, "MFConditionTypeContains" yields Contains, while "Bogus"
                // yields Equal instead of an error.
                return Enum.TryParse(OperatorDropdown, out mfOperator) ? mfOperator : MFConditionType.MFConditionTypeEqual;
            }
        }

        private string _value;

        [DataMember(Name = "Value", Order = 3)]
        [JsonConfEditor(TypeEditor = "placeholderText", IsRequired = true,
            HelpText = "Expected property value. Can be static value, or dynamic expression.")]
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public void AddToSearchConditions(SearchConditions conditions, ObjVerEx obj)
        {
            try
            {
                // When Property is unset or resolves to null, the method returns without adding a
                // condition, whereas CreateDynamicTypedValue throws in the same case.
                PropertyDef propertyDef = Property?.ResolveProperty(obj?.Vault);

                if (propertyDef == null || Property == null)
                    return;

                SearchConditionsExtender.AddPropertyCondition(conditions, propertyDef.ID, Operator,
                    CreateDynamicTypedValue(obj));
            }
            catch (Exception ex)
            {
                // The original exception stays as InnerException, and the message adds the
                // property and the object it was evaluated for.
                throw new Exception(
                    $"Error creating search condition for property {Property} referencing object " +
                    $"{obj.TryGetObjVerString()}.", ex);
            }
        }

        public void AddToSearchConditions(SearchConditions conditions, Vault vault, int searchTimeout)
        {
            try
            {
                PropertyDef propertyDef = Property?.ResolveProperty(vault);

                if (propertyDef == null || Property == null)
                    return;

                // No source object exists here, so Value is converted literally rather than
                // evaluated, and searchTimeout is handed on to that conversion.
                TypedValue value =
                    CreateStaticTypedValue(vault, searchTimeout);

                SearchConditionsExtender.AddPropertyCondition(conditions, propertyDef.ID, Operator,
                    value);
            }
            catch (Exception ex)
            {
                throw new Exception(
                    $"Error creating search {Property} condition.", ex);
            }
        }

        /// <summary>
        /// Because this method is virtual, an override changes the value used by the object-based
        /// AddToSearchConditions overload.
        /// </summary>
        public virtual TypedValue CreateDynamicTypedValue(ObjVerEx sourceObject)
        {
            PropertyDef def = Property?.ResolveProperty(sourceObject?.Vault);
            if (Property == null || def == null)
                throw new Exception($"Unrecognized property: {Property}.");

            TypedValue tv = new TypedValue();
            // A null source object or a blank Value gives a typed NULL of the property's data
            // type, so a condition is still added and compares against empty.
            if (sourceObject == null || string.IsNullOrWhiteSpace(Value))
                tv.SetValueToNULL(def.DataType);
            else
                tv = TypedValueCreate.CreateDynamicTypedValue(sourceObject, Value, def.DataType, def.ValueList, true);

            return tv;
        }

        /// <summary>
        /// The vault-based overload uses this method. A blank Value again gives a typed NULL, and
        /// any other text is converted using the property's data type and value list.
        /// </summary>
        public virtual TypedValue CreateStaticTypedValue(Vault vault, int searchTimeout)
        {
            PropertyDef def = Property?.ResolveProperty(vault);
            if (Property == null || def == null)
                throw new Exception($"Unrecognized property: {Property}.");

            TypedValue tv = new TypedValue();
            if (string.IsNullOrWhiteSpace(Value))
                tv.SetValueToNULL(def.DataType);
            else
                tv = ConvertFromNetType.ConvertTo(Value, def.DataType, vault, true, def.ValueList,
                    -1, false, searchTimeout, -1, -1, ";", null);

            return tv;
        }
    }
}
