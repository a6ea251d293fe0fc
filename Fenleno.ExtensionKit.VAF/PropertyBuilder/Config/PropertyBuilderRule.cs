/*
 * Configures one property-building rule: a PropertyType, SQL by editor default, and optional
 * SqlSettings. Both members are optional in the editor and neither has an initializer, so a rule
 * made in code starts with the enum's zero value and null settings.
 */
using Fenleno.ExtensionKit.VAF.Common.Config;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.VAF.Integrations.Sql.Config;
using PropertyType = Fenleno.ExtensionKit.VAF.PropertyBuilder.Config.PropertyType;
using Fenleno.ExtensionKit.Common.Sql.Config;

namespace Fenleno.ExtensionKit.VAF.PropertyBuilder.Config
{
    [DataContract]
    [JsonConfEditor(NameMember = "Property")]
    public class PropertyBuilderRule : PropertyBasedRule
    {
        [DataMember(Order = 10, Name = "PropertyType")]
        [JsonConfEditor(Label = "Property type", DefaultValue = PropertyType.SQL, IsRequired = false)]
        public PropertyType PropertyType { get; set; }

        [DataMember(Order = 11, Name = "SqlSettings")]
        [JsonConfEditor(Label = "SQL settings", IsRequired = false)]
        public SqlSettings SqlSettings { get; set; }
    }
}
