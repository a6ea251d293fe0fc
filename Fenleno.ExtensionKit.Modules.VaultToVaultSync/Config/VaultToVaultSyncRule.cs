/*
 * Configures one integration rule that acts on another vault. It names the vault connection, the
 * action to run there and the settings block for that action, and the editor shows only the block
 * that matches Action. Serialized config fields feed the IntegrationRule overrides, so
 * ExecutionMode and PropertyErrorHandlingBehaviour come from configuration. The rule-level
 * ErrorHandlingBehaviour is fixed to Continue, and UpdateMetadataInFiles starts as false.
 */
using MFiles.VAF.Configuration;
using System;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Modules.VaultToVaultSync.Config.Actions;
using Fenleno.ExtensionKit.Modules.VaultToVaultSync.Config.Vault;

namespace Fenleno.ExtensionKit.Modules.VaultToVaultSync.Config
{
    /// <summary>
    /// Rule entries are labelled in the editor by their Name value.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = nameof(Name))]
    public class VaultToVaultSyncRule : IntegrationRule
    {
        /// <summary>
        /// Each new instance gets a fresh GUID string that identifies this entry in the rule array.
        /// ClearOnCopy clears it when an entry is copied in the editor, EmitDefaultValue false
        /// leaves it out of the output when null, and Order 10999 places it after the other data
        /// members of this class.
        /// </summary>
        [DataMember(Name = "arrayElementGuid", EmitDefaultValue = false, Order = 10999)]
        [JsonConfEditor(TypeEditor = "guid", Hidden = true, IsRequired = true, ClearOnCopy = true)]
        public string ArrayElementGuid { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Vault action will be invoked in.
        /// </summary>
        [DataMember(Order= 100, Name = "Vault")]
        [JsonConfEditor(Label = "Vault", IsRequired = true, HelpText = "Vault action will be invoked in.")]
        public VaultConnection VaultConnection { get; set; }

        /// <summary>
        /// Action to invoke in another vault.
        /// </summary>
        [DataMember(Order = 110, Name = nameof(Action))]
        [JsonConfEditor(Label = "Action", IsRequired = true, HelpText = "Action to invoke in another vault.")]
        public VaultToVaultAction? Action { get; set; }

        /// <summary>
        /// Create object action configuration.
        /// </summary>
        [DataMember(Order = 111, Name = "CreateObject")]
        [JsonConfEditor(Label = "Create settings", IsRequired = false, HelpText = "Create object action settings.", Hidden = true, ShowWhen = ".parent._children{.key == 'Action' && .value == 'CreateObject' }")]
        public CreateObjectActionConfiguration CreateObjectAction { get; set; }

        /// <summary>
        /// Delete object action configuration.
        /// </summary>
        [DataMember(Order = 112, Name = "DeleteObject")]
        [JsonConfEditor(Label = "Delete settings", IsRequired = false, HelpText = "Delete object action settings.", Hidden = true, ShowWhen = ".parent._children{.key == 'Action' && .value == 'DeleteObject' }")]
        public DeleteObjectActionConfiguration DeleteObjectAction { get; set; }

        /// <summary>
        /// Update object action configuration.
        /// </summary>
        [DataMember(Order = 113, Name = "UpdateObject")]
        [JsonConfEditor(Label = "Update settings", IsRequired = false, HelpText = "Update object action settings.", Hidden = true, ShowWhen = ".parent._children{.key == 'Action' && .value == 'UpdateObject' }")]
        public UpdateObjectActionConfiguration UpdateObjectAction { get; set; }

        /// <summary>
        /// Read object action configuration.
        /// </summary>
        [DataMember(Order = 114, Name = "ReadObject")]
        [JsonConfEditor(Label = "Read settings", IsRequired = false, HelpText = "Read object action settings.", Hidden = true, ShowWhen = ".parent._children{.key == 'Action' && .value == 'ReadObject' }")]
        public ReadObjectActionConfiguration ReadObjectAction { get; set; }
        
        /// <summary>
        /// Stored under the key ExecutionMode. The C# property has a different name because
        /// ExecutionMode is taken by the override below, which reads this value.
        /// </summary>
        [DataMember(Order = 10004, Name ="ExecutionMode")]
        [JsonConfEditor(Label = "Execution mode", IsRequired = false, DefaultValue = ExecutionMode.EventHandler, HelpText = "Defines when rule is executed: \n- EventHandler: during object check in. \n- BackgroundTransaction: in background transaction, after object has been checked in.")]
        public ExecutionMode ExecutionModeConfig { get; set; }
        
        /// <summary>
        /// Exposes the configured mode to code that works with IntegrationRule. The editor's
        /// default is EventHandler.
        /// </summary>
        [IgnoreDataMember]
        public override ExecutionMode ExecutionMode => ExecutionModeConfig;

        /// <summary>
        /// Stored under the key PropertyErrorHandlingBehaviour and exposed through the override of
        /// that name further down. Per the help text, Stop cancels the sync on a mapping error, and
        /// Continue syncs the properties that mapped.
        /// </summary>
        [DataMember(Order = 10005, Name = "PropertyErrorHandlingBehaviour")]
        [JsonConfEditor(Label = "Property error handling behaviour", IsRequired = false, DefaultValue = ErrorHandlingBehaviour.Stop, HelpText = "Defines rule behaviour in case of mapping error: \n- Stop: Rule execution is canceled and new object is not synced to target vault. \n- Continue: New object is synced to target vault with all the properties that didn't fail at mapping.")]
        public ErrorHandlingBehaviour PropertyErrorHandlingBehaviourConfig { get; set; }
        

        /// <summary>
        /// Kept out of serialization, so it cannot be set from the editor. It starts false and only
        /// code can change it.
        /// </summary>
        [IgnoreDataMember]
        public override bool UpdateMetadataInFiles { get; set; } = false;
        
        /// <summary>
        /// Fixed to Continue whatever is configured; only the property-level behaviour can be
        /// configured for this rule.
        /// </summary>
        [IgnoreDataMember]
        public override ErrorHandlingBehaviour ErrorHandlingBehaviour => ErrorHandlingBehaviour.Continue;

        /// <summary>
        /// Passes through PropertyErrorHandlingBehaviourConfig, so the stored setting decides how
        /// mapping errors are handled.
        /// </summary>
        [IgnoreDataMember]
        public override ErrorHandlingBehaviour PropertyErrorHandlingBehaviour => PropertyErrorHandlingBehaviourConfig;
    }
}
