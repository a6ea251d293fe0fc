/*
 * Holds one configured property comparison and turns it into an M-Files search condition. The
 * operator is stored as the name of an MFConditionType member, chosen from the editor options, and
 * ConditionType parses it back to the enum. Both AddToSearchConditions overloads skip incomplete
 * configuration and add one property condition using CreateTypedValue from the base class. They
 * differ only in whether the value is built with an object or a vault. Any failure is rethrown
 * with context, keeping the original as the inner exception.
 */
using System;
using System.Runtime.Serialization;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.Config.Common.Search
{
    [DataContract]
    [JsonConfEditor(NameMember = "Property")]
    public class PropertyCondition : PropertyConditionBase
    {
        /// <summary>
        /// The default must match an MFConditionType member name exactly so that ConditionType can
        /// parse it.
        /// </summary>
        private string _operator = "MFConditionTypeEqual";

        [DataMember(Order = 2, IsRequired = false, Name = "Operator")]
        [JsonConfEditor(TypeEditor = "options",
        Options = @"{selectOptions:[{label:""="", value:""MFConditionTypeEqual""},{label:""!="", value:""MFConditionTypeNotEqual""},{label:"">"", value:""MFConditionTypeGreaterThan""},{label:""<"", value:""MFConditionTypeLessThan""},{label:"">="", value:""MFConditionTypeGreaterThanOrEqual""},{label:""<="", value:""MFConditionTypeLessThanOrEqual""},{label:""Contains"", value:""MFConditionTypeContains""},{label:""Does not contain"", value:""MFConditionTypeDoesNotContain""},{label:""Starts with"", value:""MFConditionTypeStartsWith""},{label:""Does not start with"", value:""MFConditionTypeDoesNotStartWith""}]}",
        DefaultValue = "MFConditionTypeEqual",
        HelpText = "Operator to apply in comparison of actual and expected property value")]
        public override string Operator
        {
            get { return _operator; }
            set { _operator = value; }
        }

        [IgnoreDataMember]
        public MFConditionType ConditionType
        {
            get
            {
                // An operator string that does not parse, such as an empty or misspelled name,
                // falls back to Equal instead of raising an error. The condition is then still
                // added, just as an equality test.
                return Enum.TryParse(Operator, out MFConditionType conditionType) ? conditionType : MFConditionType.MFConditionTypeEqual;
            }
        }

        /// <summary>Adds the condition for object search</summary>
        /// <param name="conditions">Conditions to which to add the condition</param>
        /// <param name="obj">The object being searched</param>
        public void AddToSearchConditions(SearchConditions conditions, ObjVerEx obj)
        {
            // Returns without touching conditions when there is no property, no value, or no
            // resolved non-empty property ID.
            if (null == Property || null == Value || !Property.IsIDAvailable || Property.IsEmpty) return;

            try
            {
                conditions.AddPropertyCondition(Property.ID, ConditionType, CreateTypedValue(obj));
            }
            catch (Exception ex)
            {
                // The message names the property and the object's ID so the failing configuration
                // can be found.
                throw new Exception($"Error creating search condition for property {Property} referencing object {obj.UniqueObjectID()}.", ex);
            }
        }

        /// <summary>
        /// Same as the object overload, except that the typed value is created against the vault
        /// alone, so the error message carries no object reference.
        /// </summary>
        public void AddToSearchConditions(SearchConditions conditions, Vault vault)
        {
            if (null == Property || null == Value || !Property.IsIDAvailable || Property.IsEmpty) return;

            try
            {
                conditions.AddPropertyCondition(Property.ID, ConditionType, CreateTypedValue(vault));
            }
            catch (Exception ex)
            {
                throw new Exception($"Error creating search {Property} condition.", ex);
            }
        }
    }
}
