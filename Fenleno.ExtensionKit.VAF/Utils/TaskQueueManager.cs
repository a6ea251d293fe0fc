/*
 * Holds a vault set by Initialize and uses it to clear and destroy every task queue whose ID
 * starts with "Fenleno.ExtensionKit". Initialize must run first; with no vault the destroy call
 * does nothing.
 */
using MFilesAPI;
using System;
using NLog;
using Fenleno.ExtensionKit.VAF.Utils.Exceptions;

namespace Fenleno.ExtensionKit.VAF.Utils
{
    /// <summary>
    /// Manages task queues within the context of an M-Files vault.
    /// </summary>
    public static class TaskQueueManager
    {
        private static readonly NLog.Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Static and shared by all callers, so the last Initialize call wins.
        /// </summary>
        private static Vault _vault;

        /// <summary>
        /// Initializes the TaskQueueManager with the specified M-Files vault.
        /// </summary>
        /// <param name="vault">The M-Files vault instance.</param>
        public static void Initialize(Vault vault)
        {
            _vault = vault;
        }

        /// <summary>
        /// Attempts to destroy all task queues created by the application.
        /// </summary>
        public static void TryDestroyAllTaskQueues()
        {
            if (_vault == null)
            {
                return;
            }

            bool taskQueueException = false;

            try
            {
                var taskQueues = _vault.ApplicationTaskOperations.GetTaskQueues();

                foreach (string taskQueueID in taskQueues)
                {
                    // A failure on one queue is logged and the loop moves on to the next.
                    try
                    {
                        if (taskQueueID.StartsWith("Fenleno.ExtensionKit"))
                        {
                            _vault.ApplicationTaskOperations.ClearAndDestroyTaskQueue(taskQueueID);
                            Log.Info("Tasks in queue {QueueID} were destroyed.", taskQueueID);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warn("Failed to destroy task queue {QueueID}: {Message}", taskQueueID.ToString(), ex.Message);
                    }
                }

                // Reaching this point means the queue list was read and the loop finished, even if
                // some queues failed; the flag and this throw send control to the catch below.
                taskQueueException = true;
                throw new TaskQueueException();
            }
            catch (Exception ex)
            {
                // With the flag set, a TaskQueueException carrying the restart message is thrown
                // to the caller, so a run that finishes the loop always ends in that exception;
                // errors before the loop ends are only logged.
                if (taskQueueException)
                {
                    throw new TaskQueueException("All task queues were successfully destroyed. Please manually restart the vault to apply the changes.");
                }
                else
                {
                    Log.Warn("Error destroying task queue." + ex.Message);
                }
            }
        }
    }
}
