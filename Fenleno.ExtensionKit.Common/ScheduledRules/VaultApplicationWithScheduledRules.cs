using System;
using System.Threading.Tasks;
using MFiles.VAF;
using MFiles.VAF.Configuration;
using MFiles.VAF.Extensions;
using MFiles.VAF.AppTasks;
using Fenleno.VAF.Helpers;
using MFiles.VAF.CustomConfigurationMapping;
using NLog;
using Fenleno.ExtensionKit.ConfigurationMapper;


namespace Fenleno.ExtensionKit.Common.ScheduledRules
{
    /// <summary>
    /// Вспомогательный класс для разрешения конфликтов имен базовых классов
    /// </summary>
    public class VaultApplicationWithScheduledRules<TSecureConfiguration> 
        : ConfigurableVaultApplicationBase<TSecureConfiguration>
        where TSecureConfiguration : class, new()
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Configuration manager for the vault application.
        /// </summary>
        public ScheduledRulesConfigurationManager<TSecureConfiguration> ScheduledRulesConfigurationManager { get; private set; }

        /// <summary>
        /// Updates external components with the configuration.
        /// </summary>
        /// <param name="updateExternals">If <c>true</c> then external components will also be updated.</param>
        protected override void OnConfigurationUpdated(TSecureConfiguration oldConfiguration, bool isValid, bool updateExternals)
        {
            base.OnConfigurationUpdated(oldConfiguration, isValid, updateExternals);
            // Passes false on a configuration change, where StartOperations passes true; the null
            // check covers updates that arrive before StartApplication has created the manager.
            this.ScheduledRulesConfigurationManager?.PopulateFromConfiguration(false);
        }

        /// <summary>
        /// Makes sure that the contents of the configuration are synced with the recurring operations.
        /// </summary>
        /// <param name="vaultPersistent">Persistent vault connection</param>
        public override void StartOperations(MFilesAPI.Vault vaultPersistent)
        {
            _logger.Trace("StartOperations called");

            // The base call runs first, so the task manager exists before the configuration is
            // mapped onto recurring operations.
            base.StartOperations(vaultPersistent);

            // A mapping failure is logged as a warning and swallowed, so one bad rule does not
            // stop the application from starting.
            try
            {
                this.ScheduledRulesConfigurationManager?.PopulateFromConfiguration(true);
            }
            catch (Exception e)
            {
                _logger.Warn(e, "Error mapping configuration to recurring operations.");
            }

            _logger.Trace("StartOperations finished");
        }

        /// <summary>
        /// Custom event run when the application is ready.
        /// </summary>
        protected override void StartApplication()
        {
            _logger.Trace("StartApplication called");

            // The manager is created before base.StartApplication so it is already set when the
            // base startup runs and the hooks that rely on it can use it.
            this.ScheduledRulesConfigurationManager = new ScheduledRulesConfigurationManager<TSecureConfiguration>(this);
            _logger.Trace("Initialized scheduled rules configuration manager");

            base.StartApplication();

            _logger.Trace("StartApplication finished");
        }

        /// <summary>
        /// Initializes the task manager.
        /// </summary>
        protected override void InitializeTaskManager()
        {
            base.InitializeTaskManager();

            _logger.Trace("Initialized scheduled rules task manager");
        }

        /// <summary>
        /// Supplies the scheduled-rules task manager in place of the default one, using the
        /// application's namespace, permanent vault and transaction runner.
        /// </summary>
        protected override TaskManager CreateTaskManager()
            => new ScheduledRulesTaskManagerEx<TSecureConfiguration>(this, this.GetType().Namespace, this.PermanentVault, this.GetTransactionRunner());


        /// <summary>
        /// Task queue resolver to use in the current application.
        /// </summary>
        internal new TaskQueueResolver TaskQueueResolver
        {
            // Re-exposes the base resolver as internal so other types in this assembly can read
            // and replace it.
            get => base.TaskQueueResolver;
            set => base.TaskQueueResolver = value;
        }

        /// <summary>
        /// Configuration of the current application instance.
        /// </summary>
        internal new TSecureConfiguration Configuration { get => base.Configuration; set => base.Configuration = value; }
    }
}
