/*
 * Names four object operations, create, update, delete and read, as a plain enumeration.
 */
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Logging;
using Fenleno.ExtensionKit.Common.Utils;
using MFiles.VAF.Core;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Modules.VaultToVaultSync.Actions;
using MFiles.VAF.Common;
using System.Security;
using NLog.Targets;
using Fenleno.ExtensionKit.Modules.VaultToVaultSync.Config.Vault;

namespace Fenleno.ExtensionKit.Modules.VaultToVaultSync.Config
{
    public enum VaultToVaultAction
    {
        /// <summary>
        /// Values are implicit, so CreateObject is 0 and ReadObject is 3; inserting a member
        /// earlier shifts the numbers of later ones.
        /// </summary>
        CreateObject, UpdateObject, DeleteObject, ReadObject
    }
}
