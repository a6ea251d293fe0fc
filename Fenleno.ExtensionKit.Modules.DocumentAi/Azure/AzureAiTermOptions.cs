/*
 * Supplies the configuration editor with selectable output terms of an extraction model. Up to
 * four positional arguments are captured at construction: service name, model id, prefix and
 * subterm, with any missing one stored as an empty string. GetOptions resolves the model through
 * DocumentAiModule.Services and the service's Extract models, the same way the property source
 * options do. GetTermsByType then narrows the model's OutputTerms by prefix and subterm, and each
 * remaining term becomes an option with a sanitized label and the raw term as its value.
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
    public class AzureAiTermOptions : IStableValueOptionsProvider
    {
        private readonly string _serviceName;
        private readonly string _modelId;
        private readonly string _prefix;
        private readonly string _subterm;

        public AzureAiTermOptions(string[] args)
        {
            _serviceName = args.ElementAtOrDefault(0) ?? string.Empty;
            _modelId = args.ElementAtOrDefault(1) ?? string.Empty;
            _prefix = args.ElementAtOrDefault(2) ?? string.Empty;
            _subterm = args.ElementAtOrDefault(3) ?? string.Empty;
        }

        public IEnumerable<ValueOption> GetOptions(IConfigurationRequestContext context)
        {
            // With no service name nothing is yielded. An unknown service, a missing Extract entry
            // or an unmatched model id also yields nothing.
            if (!string.IsNullOrEmpty(_serviceName))
            {
                if (string.IsNullOrEmpty(_modelId))
                {
                    yield break;
                }

                if(!DocumentAiModule.Services.TryGetValue(_serviceName, out var service))
                {
                    yield break;
                }

                if(!service.Models.TryGetValue(AiActionType.Extract, out var extractionModels))
                {
                    yield break;
                }

                var model = extractionModels?.FirstOrDefault(t => t.ModelId.Equals(_modelId));

                var fields = GetTermsByType(model);

                foreach (var term in fields ?? new string[0])
                {
                    yield return new ValueOption
                    {
                        Label = AiSuggestion.SanitizeLabel(term),
                        Value = term
                    };
                }
            }
        }

        /// <summary>
        /// Returns null when the model or its OutputTerms is null. With a prefix only, it keeps
        /// terms that start with the prefix and contain no dot. With prefix "P" and subterm "S",
        /// "__FILE__" terms drop, "X", "PS" and "PS.Y" stay and "Q.Z" drops, and "PS" and "PS.Y"
        /// are ordered ahead of "X". Without a prefix every output term is returned.
        /// </summary>
        private IEnumerable<string> GetTermsByType(IAiModel model)
        {
            if (!string.IsNullOrEmpty(_prefix) 
                && string.IsNullOrEmpty(_subterm))
            {
                return model?
                    .OutputTerms?
                    .Where(t => t.StartsWith(_prefix) 
                        && !t.Contains("."));
            }
            else if (!string.IsNullOrEmpty(_prefix) 
                && !string.IsNullOrEmpty(_subterm))
            {
                return model?
                    .OutputTerms?
                    .Where(t => !t.StartsWith("__FILE__"))
                    .Where(t => !t.Contains(".") 
                        || t.Equals(_prefix + _subterm) 
                        || t.StartsWith(_prefix + _subterm + "."))
                    .OrderByDescending(t => t.StartsWith(_prefix + _subterm));
            } 
            else
            {
                return model?.OutputTerms;
            }
        }
    }
}
