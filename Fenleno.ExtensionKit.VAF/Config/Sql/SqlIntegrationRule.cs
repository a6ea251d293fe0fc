/*
 * Defines one SQL integration rule, a trigger-based rule that adds SQL settings and an optional
 * target property for the query result. UpdateMetadataInFiles is hidden in the editor and defaults
 * to false. ExecutionMode is fixed to the event handler mode and is left out of serialization.
 */
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.Common.Rules;
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;

namespace Fenleno.ExtensionKit.VAF.Config.Sql
{
    [DataContract]
    [JsonConfEditor(NameMember = "Name")]
    public class SqlIntegrationRule : TriggerBasedRule
    {
        SqlSettings sqlSettings;

        [DataMember(Order = 10001, Name = "SqlSettings")]
        [JsonConfEditor(Label = "SQL settings", IsRequired = false, HelpText = "SQL settings.")]
        public SqlSettings SqlSettings { get => sqlSettings; set => sqlSettings = value; }

        /// <summary>
        /// Starts as a new identifier, and AllowEmpty permits leaving it unset when no result
        /// should be saved.
        /// </summary>
        MFIdentifier _property = new MFIdentifier();
        [DataMember(Order = 10002, Name = "Property")]
        [JsonConfEditor(Label = "Target property", HelpText = "Optionally save result of SQL query to selected property.")]
        [MFPropertyDef(Required = false, AllowEmpty = true)]
        public MFIdentifier Property { get => _property; set => _property = value; }
      
        bool _updateMetadataInFiles = false;
        [DataMember(Order = 10003, Name = "UpdateMetadataInFiles")]
        [JsonConfEditor(IsRequired = false, Label = "Update metadata in file", HelpText = "Update metadata in file.", Hidden = true, DefaultValue = false)]
        public override bool UpdateMetadataInFiles { get => _updateMetadataInFiles; set => _updateMetadataInFiles = value; }



        /// <summary>
        /// This is a computed value, so it is never read from or written to the saved
        /// configuration.
        /// </summary>
        [IgnoreDataMember]
        public override ExecutionMode ExecutionMode => ExecutionMode.EventHandler;
    }
}
