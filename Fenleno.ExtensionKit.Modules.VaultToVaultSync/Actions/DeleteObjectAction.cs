/*
 * Deletes every target-vault object that Find matches for a source object and keeps going past
 * individual failures. Execute validates its inputs, resolves the configured identifiers against
 * both vaults, and returns early when nothing matches. Otherwise it passes the list to Delete,
 * which counts successes and collects one wrapped exception per failed object. After the total is
 * logged, any collected errors are thrown together as an AggregateException.
 */
namespace Fenleno.ExtensionKit.Modules.VaultToVaultSync.Actions
{
    using NLog;

    using System;
    using System.Collections.Generic;
    using System.Linq;

    using MFiles.VAF.Common;
    using Fenleno.VAF.Helpers.Extensions;
    using Config;
    using Config.Actions;

    public class DeleteObjectAction : VaultToVaultActionBase<DeleteObjectActionConfiguration>
    {

        #region constructor

        public DeleteObjectAction(MFilesAPI.Vault vault, VaultToVaultSyncRule rule) : 
            base(vault, rule, rule?.DeleteObjectAction)
        {
        }

        #endregion constructor

        public override void Execute(ObjVerEx source, VaultToVaultSyncRule rule)
        {
            var config = Configuration ?? throw new ArgumentNullException(nameof(Configuration), "Action not configured.");
            var sourceCopy = source ?? throw new ArgumentNullException(nameof(source), "Source object not set.");

            //resolve ids
            config.Resolve(source.Vault, Vault);

            //find and delete the objects
            var objects = Find(source) ?? new List<ObjVerEx>();
            // A null result from Find was replaced with an empty list, so the count logged here
            // and the check below never see null.
            _logger.Trace("Found {TargetObjectsCnt} objects to delete in vault {TargetVault}.", objects.Count, Vault?.Name);

            // When nothing matches, the method returns without an exception and without a deletion
            // log entry.
            if (!objects.Any())
            {
                return;
            }

            //delete all objects
            var result = Delete(objects);
            // The success count is logged; collected errors are rethrown together so failed
            // deletions are reported to the caller.
            _logger.Info("Deleted total {TargetObjectsCnt} objects in vault {TargetVault}.", result.deleted, Vault?.Name);
            if (result.errors.Any())
            {
                throw new AggregateException("One or more objects could not be deleted.", result.errors);
            }
        }

        /// <summary>
        /// Null entries are skipped and count as neither a success nor an error. For example, three
        /// objects where one delete throws give deleted 2 and one error.
        /// </summary>
        private (int deleted, IEnumerable<Exception> errors) Delete(IEnumerable<ObjVerEx> objects)
        {
            List<Exception> errors = new List<Exception>();
            int deleted = 0;
            foreach (var obj in objects ?? new ObjVerEx[0])
            {
                if (obj == null)
                {
                    continue; 
                }

                // The ID string is captured before the delete call, so both the success log and
                // the error message can use it.
                var objIDString = obj.TryGetObjIDString();
                try
                {
                    obj.Delete();
                    deleted++;
                    _logger.Info("Deleted object {TargetObject} in vault {TargetVault}.", objIDString, Vault?.Name);
                }
                catch (Exception ex)
                {
                    // Each failure keeps the original exception as its inner exception, labelled
                    // with the object's ID, and the loop moves on to the next object.
                    errors.Add(new Exception($"Error deleting object {objIDString}.", ex));
                    continue;
                }
            }

            return (deleted, errors);
        }

        private static readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();
    }
}
