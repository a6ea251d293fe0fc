/*
 * Defines the abstract base for approval actions: each holds a configuration and a log, and a
 * subclass implements ExecuteAction to act on one vault object and return an object version.
 */
using Fenleno.ExtensionKit.VAF.DocumentApproval.Config;
using Fenleno.ExtensionKit.VAF.Logging;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Actions
{
    public abstract class Action
    {
        public Log Log { get; private set; }

        public Configuration Config { get; private set; }

        /// <summary>
        /// Both arguments are required; null for either throws ArgumentNullException, so subclasses
        /// can use Config and Log without null checks.
        /// </summary>
        protected Action(Configuration config, Log log) {
            this.Config = config ?? throw new System.ArgumentNullException(nameof(config));
            this.Log = log ?? throw new System.ArgumentNullException(nameof(log));
        }

        public abstract MFilesAPI.ObjVer ExecuteAction(MFilesAPI.ObjID objID, MFilesAPI.Vault vault);
    }
}
