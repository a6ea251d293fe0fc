/*
 * Turns configured property conditions into M-Files vault searches and tests objects against them.
 * The extension methods build an MFSearchBuilder from a list of conditions, taking each expected
 * value from a source object, and run it against the latest object versions. Other extension
 * methods test an object against conditions: any one condition matching is enough, or for grouped
 * filters, every condition in any one group must match. The abstract generic base holds the
 * configured property and its value setter. It resolves the comparison operator through
 * OperatorsFactory and creates the expected TypedValue according to the setter's mode, from either
 * an object or a bare vault.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonEditor;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions.Exceptions;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters.ValueSetter;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.Operators;
using Fenleno.VAF.Helpers;
using Fenleno.VAF.Helpers.Core;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Common.Config.Common.Conditions
{
    public static class PropertyConditionsExtensions
    {
        /// <summary>
        /// Returns an empty set when conditions is null; otherwise search hits are copied into a
        /// HashSet, with searchTimeoutInSeconds passed through unchanged to ExecuteSearch.
        /// </summary>
        public static HashSet<ObjVerEx> Find(this IEnumerable<PropertyCondition> conditions, ObjVerEx source, int searchTimeoutInSeconds = 0)
        {
            var result = new HashSet<ObjVerEx>();

            if (conditions != null)
            {
                // PropertyConditionException from building the search propagates to the caller,
                // and a null search result is treated as no hits.
                var resultSearch = Helpers.SearchHelpers.ExecuteSearch(conditions.ConstructSearchBuilder(source), LookIn.LatestObjVersion, searchTimeoutInSeconds);

                foreach (var item in resultSearch ?? new List<ObjVerEx>())
                {
                    result.Add(item);
                }
            }

            return result;
        }

        /// <summary>
        /// source must be non-null because its Vault is read before conditions are checked; with
        /// null conditions the builder comes back with nothing added.
        /// </summary>
        public static MFSearchBuilder ConstructSearchBuilder(this IEnumerable<PropertyCondition> conditions, ObjVerEx source)
        {
            MFSearchBuilder sb = new MFSearchBuilder(source.Vault);
            if (conditions != null)
            {
                //Populate with static conditions
                var scList = conditions?.ToList();
                if (scList != null)
                {
                    AddConditionsToSearchBuilder(source, sb, scList);
                }
            }

            return sb;
        }

        /// <summary>
        /// Conditions are added in list order, and conditionCounter is the zero-based position used
        /// in error messages, so a third entry with no property reports index 2.
        /// </summary>
        private static void AddConditionsToSearchBuilder(ObjVerEx source, MFSearchBuilder sb,
            List<PropertyCondition> dynamicConditions)
        {
            int conditionCounter = -1;
            foreach (var condition in dynamicConditions)
            {
                ++conditionCounter;
                // A null entry or unset property throws instead of being skipped, so no builder is
                // returned for the whole list.
                if (condition?.Property == null || condition.Property.IsEmpty)
                {
                    throw new PropertyConditionException(
                        $"Property condition at index {conditionCounter} will not be used. Property not set.");
                }

                if (!condition.Property.IsIDAvailable)
                {
                    throw new PropertyConditionException(
                        $"Property condition at index {conditionCounter} will not be used. Invalid property: {condition.Property}.");
                }

                //Null checks need no configured value
                switch (condition.Operator)
                {
                    // Null checks take the data type from the property definition and pass a null
                    // value, so the configured Value and its mode are ignored here.
                    case MFConditionType.MFConditionTypeIsNull:
                    case MFConditionType.MFConditionTypeIsNotNull:
                        sb.Conditions.AddPropertyCondition(condition.Property.ID, condition.Operator,
                            source.Vault.PropertyDefOperations.GetPropertyDef(condition.Property.ID).DataType, null);
                        continue;
                }

                // Any failure while creating or adding the value is wrapped in
                // PropertyConditionException with the original as inner exception.
                try
                {
                    var valueCond = condition.CreateTypedValue(source);
                    //We do not support lookup conditions based on our functionality
                    if (valueCond == null || valueCond.DataType == MFDataType.MFDatatypeLookup ||
                        valueCond.DataType == MFDataType.MFDatatypeMultiSelectLookup)
                    {
                        continue;
                    }

                    var props = sb.Conditions;
                    if (props == null)
                    {
                        continue;
                    }

                    props.AddPropertyCondition(
                        condition.Property.ID,
                        condition.Operator,
                        valueCond);
                }
                catch (Exception e)
                {
                    throw new PropertyConditionException(
                        $"Error creating search {condition.Property} condition.", e);
                }
            }
        }

        /// <summary>
        /// A null or empty list imposes no restriction and returns true. Otherwise the first
        /// non-null condition that matches ends the loop, so [null, failing, matching] yields true
        /// on the third entry.
        /// </summary>
        public static bool MatchesAnyCondition(this ObjVerEx obj, IEnumerable<PropertyCondition> conditions,
            ObjVerEx sourceObj)
        {
            var dynamicSearchConditions = conditions?.ToList();
            // conditions is tested before dynamicSearchConditions.Any(), so a null list never
            // reaches the Any call.
            if (conditions == null || !dynamicSearchConditions.Any())
            {
                return true;
            }

            foreach (var condition in dynamicSearchConditions)
            {
                if (condition?.Matches(obj, sourceObj) == true)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each group passes only when all its non-null conditions match, and any passing group
        /// returns true. For groups [A, B] and [C], with A passing and B failing, the first group
        /// fails; if C passes, the result is true.
        /// </summary>
        public static bool MatchesAllConditions(this ObjVerEx obj, IEnumerable<DynamicSearchConditions> dynamicSearchFilters, ObjVerEx sourceObj)
        {
            var filters = dynamicSearchFilters?.ToList();
            if (dynamicSearchFilters == null || !filters.Any())
            {
                return true;
            }
            
            foreach (var variant in filters)
            {
                var conditions = variant.DynamicVaultSearchConditions?.ToList();
                // A group with a null or empty condition list can never make the result true, so
                // input made only of such groups returns false, while null or empty input returns
                // true.
                if (conditions != null && conditions.Any())
                {
                    var searchResult = true;
                    foreach (var dynamicVaultSearchCondition in conditions)
                    {
                        if (dynamicVaultSearchCondition != null && !dynamicVaultSearchCondition.Matches(obj, sourceObj))
                        {
                            searchResult = false;
                            break;
                        }
                    }
                    if(searchResult)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// T is the operator type handed to OperatorsFactory; the editor labels each entry by its
    /// Property member.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = "Property")]
    public abstract class PropertyConditionBase<T> where T : struct
    {
        private MFIdentifier _property = null;
        private TypedValueSetter _value = null;

        /// <summary>
        /// Property for which condition is based on.
        /// </summary>
        [DataMember( Order = 1, Name = "Property" )]
        [MFPropertyDef( Required = true )]
        [JsonConfEditor( HelpText = "Property whose value will be checked." )]
        public MFIdentifier Property
        {
            get { return _property; }
            set { _property = value; }
        }

        public abstract ValueFrom ConditionFor { get; set; }

        /// <summary>
        /// Value stays hidden until a property is picked, and its reference path points at the
        /// sibling Property so the setter knows which property definition it serves.
        /// </summary>
        [DataMember( Order = 3, Name = "Value" )]
        [ValueSetter( 
             Hidden = true,
             IsRequired=true,
             AllowedModes = new[] { TypedValueSettingMode.Empty, TypedValueSettingMode.Dynamic, TypedValueSettingMode.Static },
             PropertyDefReferencePath = ".parent._children{.key == 'Property' }",
             ShowWhen = ".parent._children{.key == 'Property' && .value != '' }",
             HelpText = "Expected property value. Can be static or dynamic.")]

        public virtual TypedValueSetter Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public abstract string OperatorDropdown { get; set; }

        /// <summary>
        /// Operator selection (what to compare value with).
        /// </summary>
        public abstract T Operator { get; }

        /// <summary>
        /// ConditionFor decides whether the source object or the search result is the one this
        /// condition reads.
        /// </summary>
        public ObjVerEx GetConditionSource(ObjVerEx source, ObjVerEx vaultSearchResult)
        {
            return ConditionFor.GetObject(source, vaultSearchResult);
        }

        /// <summary>
        /// The operator is looked up on every call; when the factory returns none, the condition
        /// reports no match instead of throwing.
        /// </summary>
        public bool Matches(TypedValue actualValue, TypedValue calculatedValue)
        {
            var op = OperatorsFactory.GetOperator(Operator);
            if (op== null)
            {
                return false;
            }
            return op.Compare(actualValue, calculatedValue);
        }

        public abstract bool Matches(ObjVerEx obj);
        public abstract bool Matches(ObjVerEx targetObj, ObjVerEx sourceObj);

        
        /// <summary>
        /// Returns null when the vault, the property or its ID is unavailable, or no definition is
        /// found. Otherwise the definition's data type and value list feed the mode-specific
        /// overload.
        /// </summary>
        public virtual TypedValue CreateTypedValue(ObjVerEx obj)
        {
            var propertyDefOperations = obj?.Vault?.PropertyDefOperations;

            if (propertyDefOperations == null || Property == null || !Property.IsIDAvailable)
            {
                return null;
            }

            //Get full property definition to get datatype
            var pd = obj.Vault.PropertyDefOperations.GetPropertyDef(Property.ID);

            if (pd == null)
            {
                return null;
            }

            return CreateTypedValue(obj, pd.DataType, pd.ValueList);
        }

        public virtual TypedValue CreateTypedValue(Vault vault)
        {
            var propertyDefOperations = vault?.PropertyDefOperations;

            if (propertyDefOperations == null || Property == null || !Property.IsIDAvailable)
            {
                return null;
            }

            //Get full property definition to get datatype
            var pd = vault.PropertyDefOperations.GetPropertyDef(Property.ID);

            if (pd == null)
            {
                return null;
            }

            return CreateTypedValue(vault, pd.DataType, pd.ValueList);
        }
        
        /// <summary>
        /// Empty gives an empty value of the property's data type, Dynamic computes the value from
        /// obj, and Static reads the configured value using obj's vault. A null Value or any other
        /// mode returns null.
        /// </summary>
        protected virtual TypedValue CreateTypedValue(ObjVerEx obj, MFDataType dataType, int valueList)
        {
            var setter = Value?.Mode;
            switch (setter)
            {
                case TypedValueSettingMode.Empty:
                    return TypedValueCreate.CreateEmptyTypedValue(dataType);
                case TypedValueSettingMode.Dynamic:
                    return Value.CreateDynamicTypedValue(obj, dataType, valueList, true);
                case TypedValueSettingMode.Static:
                    return Value.CreateStaticTypedValue(obj?.Vault, true);
            }
            return null;            
        }
        
        /// <summary>
        /// Without an object to compute from, Dynamic mode is handled like Static through
        /// CreateStaticTypedValue. Unlike the object overload, this one is not virtual.
        /// </summary>
        protected TypedValue CreateTypedValue(Vault vault, MFDataType dataType, int valueList)
        {
            var setter = Value?.Mode;
            switch (setter)
            {
                case TypedValueSettingMode.Empty:
                    return TypedValueCreate.CreateEmptyTypedValue(dataType);
                case TypedValueSettingMode.Dynamic:
                case TypedValueSettingMode.Static:
                    return Value.CreateStaticTypedValue(vault, true);
            }
            return null;
        }
    }

}
