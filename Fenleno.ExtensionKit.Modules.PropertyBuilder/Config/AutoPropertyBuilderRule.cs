/*
 * Holds one property builder rule: the inherited automatic-property settings, a value source type,
 * the SQL settings that produce the value, and a hidden element identifier.
 */
using System;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Sql.Config;

namespace Fenleno.ExtensionKit.Modules.PropertyBuilder.Config
{
    [DataContract]
    [JsonConfEditor(NameMember = "Name")]
    public class AutoPropertyBuilderRule : AutomaticPropertyRule
    {
        /// <summary>
        /// The editor defaults this to SQL, the enum's only member.
        /// </summary>
        [DataMember(Order = 100, Name = nameof(PropertyType))]
        [JsonConfEditor(Label = "Property type", DefaultValue = PropertyType.SQL, IsRequired = false)]
        public PropertyType PropertyType { get; set; }

        [DataMember(Order = 101, Name = nameof(SqlSettings))]
        [JsonConfEditor(Label = "SQL settings", IsRequired = false)]
        public AutoPropertiesSqlSettings SqlSettings { get; set; }

        /// <summary>
        /// Each new instance gets a fresh GUID string, which the editor hides and clears when a
        /// rule is copied.
        /// </summary>
        [DataMember(Name = "arrayElementGuid", EmitDefaultValue = false, Order = 10999)]
        [JsonConfEditor(TypeEditor = "guid", Hidden = true, IsRequired = true, ClearOnCopy = true)]
        public string ArrayElementGuid { get; set; } = Guid.NewGuid().ToString();
    }
}
