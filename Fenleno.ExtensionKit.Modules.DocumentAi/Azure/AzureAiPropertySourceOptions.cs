/*
 * Supplies the configuration editor with the choices for where a property's value comes from in a
 * given extraction model. The constructor takes a service name and a model id as positional
 * arguments, and any missing one becomes an empty string. GetOptions finds the service in
 * DocumentAiModule.Services, takes its Extract models and picks the one whose id matches exactly.
 * It then yields each supported property source as an option whose label and value are both its
 * string form.
 */
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFiles.VAF.Configuration.JsonEditor;
using System.Collections.Generic;
using System.Linq;
using Fenleno.DocumentAi;
using Fenleno.ExtensionKit.Common.Config;

namespace Fenleno.ExtensionKit.Modules.DocumentAi.Config.Azure
{
    public class AzureAiPropertySourceOptions : IStableValueOptionsProvider
    {
        private readonly string _serviceName;
        private readonly string _modelId;

        public AzureAiPropertySourceOptions(string[] args)
        {
            _serviceName = args.ElementAtOrDefault(0) ?? string.Empty;
            _modelId = args.ElementAtOrDefault(1) ?? string.Empty;
        }

        public IEnumerable<ValueOption> GetOptions(IConfigurationRequestContext context)
        {
            if (string.IsNullOrEmpty(_serviceName)
                || string.IsNullOrEmpty(_modelId))
            {
                yield break;
            }

            if (!DocumentAiModule.Services.TryGetValue(_serviceName, out var service))
            {
                yield break;
            }

            if (!service.Models.TryGetValue(AiActionType.Extract, out var extractionModels))
            {
                yield break;
            }

            // An unmatched id leaves model null, so the fallback below produces an empty array and
            // no options rather than an exception.
            var model = extractionModels?.FirstOrDefault(t => t.ModelId.Equals(_modelId));

            var sources = model?.SupportedPropertySources
                ?? new AiModelTermSource[0];

            foreach (var term in sources)
            {
                yield return new ValueOption
                {
                    Label = term.ToString(),
                    Value = term.ToString()
                };
            }
        }
    }
}
