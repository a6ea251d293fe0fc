/*
 * Supplies option lists for configuration editor dropdowns from the services in
 * DocumentAiModule.Services. There are three providers: one lists the services, one lists the
 * action types of a named service, and one lists the extraction model IDs of a named service. When
 * the named service or the requested entry cannot be found, a provider yields no options.
 */
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Configuration.AdminConfigurations.JsonConfigurations;
using MFiles.VAF.Configuration.JsonEditor;
using Fenleno.DocumentAi;
using Fenleno.ExtensionKit.Common.Config.Integrations.Ocr;
using Configuration = MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Modules.DocumentAi.Config
{
    public class DocumentAiServices : IStableValueOptionsProvider
    {
        /// <summary>
        /// The label is the service's display name and the stored value is its ServiceKey. A null
        /// Services collection gives an empty list.
        /// </summary>
        public IEnumerable<ValueOption> GetOptions(MFiles.VAF.Configuration.AdminConfigurations.IConfigurationRequestContext context)
        {
            var services = DocumentAiModule.Services;
            if (services == null)
                yield break;

            foreach (var service in services.Select(serviceKvp => serviceKvp.Value))
                yield return new ValueOption
                {
                    Label = service.ServiceName,
                    Value = service.ServiceKey
                };
        }
    }

    /// <summary>
    /// Lists the action types of one service, looked up by the name passed to the constructor.
    /// </summary>
    public class DocumentAiServiceActionTypes : IStableValueOptionsProvider
    {
        private readonly string _serviceName;

        public DocumentAiServiceActionTypes(string serviceName) => _serviceName = serviceName;

        public IEnumerable<ValueOption> GetOptions(MFiles.VAF.Configuration.AdminConfigurations.IConfigurationRequestContext context)
        {
            if (!DocumentAiModule.Services.TryGetValue(_serviceName, out var service))
                yield break;

            // The found service or its Models dictionary may be null, in which case no options are
            // produced.
            var translators = service?.Models?.Keys;

            // Each enum value's name is both the label and the stored value, so saved
            // configuration depends on the enum member names.
            foreach (var model in translators ?? Enumerable.Empty<AiActionType>())
                yield return new ValueOption
                {
                    Label = model.ToString(),
                    Value = model.ToString()
                };
        }
    }

    /// <summary>
    /// Lists the model IDs of one service's Extract models only.
    /// </summary>
    public class DocumentAiServiceExtractionModels : IStableValueOptionsProvider
    {
        private readonly string _serviceName;

        public DocumentAiServiceExtractionModels(string serviceName) => _serviceName = serviceName;

        public IEnumerable<ValueOption> GetOptions(MFiles.VAF.Configuration.AdminConfigurations.IConfigurationRequestContext context)
        {
            // A service without an Extract entry yields no options. There are no null checks on
            // Models or on the list it returns.
            if (!DocumentAiModule.Services.TryGetValue(_serviceName, out var service) ||
                !service.Models.TryGetValue(AiActionType.Extract, out var models))
                yield break;

            // Null entries are skipped; ModelId is both what the admin sees and what is saved.
            foreach (var model in models.Where(model => model != null))
                yield return new ValueOption
                {
                    Label = model.ModelId,
                    Value = model.ModelId
                };
        }
    }
}
