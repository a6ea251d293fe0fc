/*
 * Defines the property builder module configuration, whose rule groups hold
 * AutoPropertyBuilderRule entries. It also defines that rule type, which adds a property value
 * type and SQL settings to the inherited automatic property rule. Both are data contracts edited
 * through the VAF JSON configuration editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;
using Fenleno.ExtensionKit.VAF.Config.Common.Modules;
using Fenleno.ExtensionKit.VAF.Config.Common;
using MFiles.VAF.Configuration.JsonEditor;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.VAF.Config.PropertyBuilder
{
    [DataContract]
    public class Configuration : PropertyBasedModuleConfig<AutoPropertyBuilderRule, AdvancedModuleSettings>
    {
        /// <summary>
        /// This override keeps its own backing field and never calls the base accessors, so values
        /// set here live only in this field.
        /// </summary>
        private IEnumerable<PropertyGroup<AutoPropertyBuilderRule>> ruleGroups;
        [DataMember (Order = 10, Name = "RuleGroups")]
        [JsonConfEditor(IsRequired = false, Label = "Rule groups", ChildName = "Group")]
        public override IEnumerable<PropertyGroup<AutoPropertyBuilderRule>> RuleGroups
        {
            get
            {
                return ruleGroups;
            }
            set
            {
                ruleGroups = value;
            }
        }
    }

    [DataContract]
    [JsonConfEditor(NameMember = "Name")]
    public class AutoPropertyBuilderRule : AutomaticPropertyRule
    {
        /// <summary>
        /// The editor default is SQL, but a rule constructed in code starts with
        /// default(PropertyType) until it is set or deserialized.
        /// </summary>
        private PropertyType propertyType;
        /// <summary>
        /// Holds the SQL subquery settings used to calculate the property value; it stays null
        /// until it is assigned.
        /// </summary>
        private Fenleno.ExtensionKit.VAF.Config.Sql.SqlSettings sqlSettings;

        /// <summary>
        /// Type of property value.
        /// </summary>
        [DataMember (Order = 100, Name = "PropertyType")]
        [JsonConfEditor (Label = "Property type", DefaultValue = PropertyType.SQL, IsRequired = false)]
        public PropertyType PropertyType
        {
            get
            {
                return propertyType;
            }
            set
            {
                propertyType = value;
            }
        }

        /// <summary>
        /// Rule for propterty value calculation from SQL subquery.
        /// </summary>
        [DataMember (Order = 101, Name = "SqlSettings")]
        [JsonConfEditor (Label = "SQL settings", IsRequired = false)]
        public Fenleno.ExtensionKit.VAF.Config.Sql.SqlSettings SqlSettings
        {
            get
            {
                return sqlSettings;
            }
            set
            {
                sqlSettings = value;
            }
        }
    }
}
