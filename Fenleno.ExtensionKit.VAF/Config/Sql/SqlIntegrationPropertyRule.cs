/*
 * Defines a trigger-based rule that adds SQL query settings and an optional target property to the
 * base rule's configuration. The Order values 10001 and 10002 fix the serialized order of these
 * two members.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.VAF.Config.Sql
{
    /// <summary>
    /// The configuration editor labels each rule entry by its Name member.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = nameof(Name))]
    public class SqlIntegrationPropertyRule : TriggerBasedRule
    {
        /// <summary>
        /// Query settings
        /// </summary>
        [DataMember(Name = nameof(SqlSettings), Order = 10001)]
        [JsonConfEditor(Label = "SQL settings", IsRequired = false, HelpText = "SQL settings.")]
        public SqlSettings SqlSettings { get; set; }

        /// <summary>
        /// Target properties
        /// </summary>
        /// <remarks>String to set.</remarks>
        [DataMember(Name = nameof(Property), Order = 10002)]
        [JsonConfEditor(Label = "Target property", HelpText = "Optionally save result of SQL query to selected property.")]
        [MFPropertyDef(Required = false, AllowEmpty = true)]
        public MFIdentifier Property { get; set; } = new MFIdentifier();
    }
}
