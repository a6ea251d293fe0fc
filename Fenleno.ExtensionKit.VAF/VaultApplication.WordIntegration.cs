/*
 * Connects the word integration module to the vault application. Setup registers a startup
 * callback through Enrich, configuration updates and validation run inside TryEnrich with an error
 * message, and vault events are forwarded to the module's handler.
 */
using System;
using System.Collections.Generic;
using System.
                    Threading.Tasks;
using MFiles.VAF;
using MFiles.VAF.Configuration;
using MFiles.VAF.Common;
using MFiles.VAF.Extensions;
using MFilesAPI;
using NLog;
using Fenleno.ExtensionKit.VAF.Core.ExtensionMethods;
using Fenleno.ExtensionKit.VAF.Config;
using Fenleno.ExtensionKit.Common.ScheduledRules;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Orchestrator;
using Fenleno.ExtensionKit.Modules.WordIntegration;

//WordIntegration
namespace Fenleno.ExtensionKit.VAF
{
    partial class VaultApplication
    {
        public void InitializeWordIntegrationModule()
        {
            // No value is passed for the first argument; WordIntegrationModule_Startup is the
            // callback handed over.
            Enrich<WordIntegrationModule>(null, WordIntegrationModule_Startup);
        }

        public void UpdateWordIntegrationModule(Config.Configuration old, Config.Configuration @new)
        {
            // The old configuration may be null, so its section is read with a null-conditional,
            // while @new and its environments are read directly.
            TryEnrich(WordIntegrationModule, 
                () => 
                    WordIntegrationModule.OnConfigUpdate(PermanentVault,
                        old?.WordIntegration,
                        @new.WordIntegration, @new.Environments) ,
                "There was an error updating module configuration.");
        }

        public IEnumerable<ValidationFinding> ValidateWordIntegrationModule(Config.Configuration config)
        {
            return TryEnrich(WordIntegrationModule, 
                () => 
                    WordIntegrationModule.Validate(config.WordIntegration),
                "There was an error validating module configuration.");
        }

        private void WordIntegrationEventHandler(EventHandlerEnvironment env)
        {
            // Only events with an object version that React accepts reach the module.
            if (env?.ObjVerEx is null || !React(env))
                return;

            // Copied into a local so that the null check and the call use the same instance.
            var wordIntegrationModule = WordIntegrationModule;
            
            if (wordIntegrationModule is null)
                return;
            
            // The transaction is passed as its display value, along with the current configuration
            // section, which may be null.
            wordIntegrationModule.EventHandler(
                PermanentVault, 
                Configuration?.WordIntegration, 
                env.ObjVerEx, 
                env.CurrentUserID, 
                env.CurrentTransactionID.DisplayValue, 
                env.EventType);
        }        
    }
}
