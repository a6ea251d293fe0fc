using Fenleno.ExtensionKit.Modules.VaultToVaultSync.Config.Vault;

namespace Fenleno.ExtensionKit.Modules.VaultToVaultSync
{
    /// <summary>
    /// Enumerations the vault-to-vault mappings use (Config/PropertyMapping.cs, Config/ReadPropertyMapping.cs,
    /// Actions/VaultToVaultActionBase.cs).
    /// </summary>
    public enum MFilesPropertyType
    {
        Text,
        LinkText,
        ValueList,
        ObjectLookup
    }

    public enum ValueListLookupResultType
    {
        DisplayValue,
        Name,
        ID,
        DisplayID,
        GUID
    }

    public enum ObjectLookupResultType
    {
        ObjectID,
        Name,
        ID,
        DisplayID
    }

    /// <summary>
    /// Helpers the module calls (VaultToVaultSyncModule.cs, VaultToVaultSyncModule.TriggerBasedBase.cs).
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// The RPC protocol sequence string for MFilesServerApplication.Connect.
        /// </summary>
        public static string ProtocolSequenceToString(this ProtocolSequence protocol)
        {
            switch (protocol)
            {
                case ProtocolSequence.LocalProcedureCall: return "ncalrpc";
                case ProtocolSequence.Spx: return "ncacn_spx";
                case ProtocolSequence.Https: return "ncacn_http";
                default: return "ncacn_ip_tcp";
            }
        }

        /// <summary>
        /// Maps the file update behaviour of the action settings to the one the common file helper takes:
        /// Append replaces same-named files (AppendAndReplace), Replace replaces all files (Overwrite).
        /// </summary>
        public static Fenleno.ExtensionKit.Common.FileUpdateBehavior ToCommon(this Config.Actions.FileUpdateBehavior behavior)
        {
            switch (behavior)
            {
                case Config.Actions.FileUpdateBehavior.Append: return Fenleno.ExtensionKit.Common.FileUpdateBehavior.AppendAndReplace;
                case Config.Actions.FileUpdateBehavior.Replace: return Fenleno.ExtensionKit.Common.FileUpdateBehavior.Overwrite;
                default: return Fenleno.ExtensionKit.Common.FileUpdateBehavior.DoNotUpdate;
            }
        }
            /// <summary>
        /// Maps the mapping's property type to the one the common typed-value builder (Integrations.CreateTypedValues)
        /// takes: text and link text are simple values.
        /// </summary>
        public static Fenleno.ExtensionKit.Common.Config.Integrations.MFilesPropertyType ToCommon(this MFilesPropertyType type)
        {
            switch (type)
            {
                case MFilesPropertyType.ValueList: return Fenleno.ExtensionKit.Common.Config.Integrations.MFilesPropertyType.ValueListLookup;
                case MFilesPropertyType.ObjectLookup: return Fenleno.ExtensionKit.Common.Config.Integrations.MFilesPropertyType.ObjectLookup;
                default: return Fenleno.ExtensionKit.Common.Config.Integrations.MFilesPropertyType.SimpleValue;
            }
        }

        /// <summary>Value-list items are matched by name (display value), ID, display (external) ID or GUID.</summary>
        public static Fenleno.ExtensionKit.Common.Config.Integrations.ValueListLookupResultType ToCommon(this ValueListLookupResultType type)
        {
            switch (type)
            {
                case ValueListLookupResultType.ID: return Fenleno.ExtensionKit.Common.Config.Integrations.ValueListLookupResultType.ValueListItemID;
                case ValueListLookupResultType.DisplayID: return Fenleno.ExtensionKit.Common.Config.Integrations.ValueListLookupResultType.ExternalValueListItemID;
                case ValueListLookupResultType.GUID: return Fenleno.ExtensionKit.Common.Config.Integrations.ValueListLookupResultType.ValueListItemGUID;
                default: return Fenleno.ExtensionKit.Common.Config.Integrations.ValueListLookupResultType.ValueListItemName;
            }
        }

        /// <summary>Objects are matched by ID, name or display (external) ID.</summary>
        public static Fenleno.ExtensionKit.Common.Config.Integrations.ObjectLookupResultType ToCommon(this ObjectLookupResultType type)
        {
            switch (type)
            {
                case ObjectLookupResultType.Name: return Fenleno.ExtensionKit.Common.Config.Integrations.ObjectLookupResultType.ObjectName;
                case ObjectLookupResultType.DisplayID: return Fenleno.ExtensionKit.Common.Config.Integrations.ObjectLookupResultType.ExternalObjectID;
                default: return Fenleno.ExtensionKit.Common.Config.Integrations.ObjectLookupResultType.ObjectID;
            }
        }
    }
}
