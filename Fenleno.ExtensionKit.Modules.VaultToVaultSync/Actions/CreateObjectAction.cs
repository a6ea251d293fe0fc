/*
 * Creates an object in the target vault for a source object and, when the rule names a property on
 * the source, writes the new object's ID back into that property. Execute checks that a
 * configuration and a source exist and resolves the configured identifiers against both vaults
 * before creating. It then calls UpdateSourceObject, which wraps the save in a checkout that is
 * undone if the save fails.
 */
namespace Fenleno.ExtensionKit.Modules.VaultToVaultSync.Actions
{
    using MFiles.VAF.Configuration;
    using MFiles.VAF.Common;
    using MFilesAPI;

    using System;

    using Fenleno.VAF.Helpers.Extensions;
    using Config.Actions;
    using NLog;
    using Fenleno.VAF.Helpers.Core;
    using Config;

    public class CreateObjectAction : VaultToVaultActionBase<CreateObjectActionConfiguration>
    {
        #region constructor

        public CreateObjectAction(Vault vault, VaultToVaultSyncRule rule) : 
            base(vault, rule, rule?.CreateObjectAction)
        {
        }

        #endregion constructor

        public override void Execute(ObjVerEx source, VaultToVaultSyncRule rule)
        {
            // Both guards throw before any vault work, so a rule without a create configuration
            // stops here.
            var config = Configuration ?? throw new ArgumentNullException(nameof(Configuration), "Action not configured.");
            var sourceCopy = source ?? throw new ArgumentNullException(nameof(source), "Source object not set.");

            //resolve ids
            config.Resolve(source.Vault, Vault);

            //create
            var createdObjID = CreateObject(source, rule);

            //update 
            if(rule.CreateObjectAction.PropertyOnSource != null)
            {
                // The write-back happens only after creation has returned, and the created
                // object's ID is the value stored.
                UpdateSourceObject(source, rule.CreateObjectAction.PropertyOnSource, createdObjID);
            }

            _logger.Info("Created new object {TargetObject} in vault {TargetVault}.", "(" + Configuration?.ResolvedObjType?.ID + "-" + createdObjID + ")", Vault?.Name);
        }

        private static readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();

        public void UpdateSourceObject(ObjVerEx source, MFIdentifier sourceProperty, int createdObjID)
        {
            // The returned flag is passed to EndRequireCheckedOut, and on failure it decides
            // whether the checkout is undone.
            var forceCheckIn = source.StartRequireCheckedOut();
            try
            {
                PropertyDef sourcePropertyDef = source.Vault.PropertyDefOperations.GetPropertyDef(sourceProperty.ID);
                // The data type is read from the property definition so that SaveProperty receives
                // the type of the source property.
                source.SaveProperty(sourceProperty, sourcePropertyDef.DataType, createdObjID);
                source.EndRequireCheckedOut(forceCheckIn);
            }
            catch(Exception)
            {
                // The exception is rethrown after any rollback, so the caller still sees the
                // failure.
                if(forceCheckIn)
                {
                    source.ForceUndoCheckout();
                }
                throw;
            }
        }
    }
}
