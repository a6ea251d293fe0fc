/*
 * Supplies editor dropdown options listing the document type labels of the classify models
 * registered under one named service in DocumentAiModule.Services. Options are produced lazily
 * each time GetOptions is enumerated.
 */
using MFiles.VAF.Configuration.JsonEditor;
using MFiles.VAF.Configuration.AdminConfigurations;
using Fenleno.DocumentAi;
using System.Collections.Generic;
using Fenleno.DocumentAi.AzureDocumentIntelligence;
using System;
using System.Linq;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Modules.DocumentAi.Config
{
    public class DocumentAiServiceClassifierDocumentTypes : IStableValueOptionsProvider
    {
        private readonly string _serviceName;

        public DocumentAiServiceClassifierDocumentTypes(string serviceName)
        {
            this._serviceName = serviceName;
        }

        public IEnumerable<ValueOption> GetOptions(IConfigurationRequestContext context)
        {

            // If the service is unknown, has no classify entry, or holds a null list, no options
            // are yielded and no error is raised.
            if (!DocumentAiModule.Services.TryGetValue(this._serviceName, out AiService service))
                yield break;
            if (!service.Models.TryGetValue(AiActionType.Classify, out var modelList))
                yield break;

            if (modelList == null)
                yield break;

            // The comparison ignores case, so "Invoice" and "invoice" from two models give one
            // option, keeping the spelling seen first.
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var model in modelList.Where(m => m != null))
            {
                foreach (var label in model.DocumentTypes ?? Array.Empty<string>())
                {
                    if (string.IsNullOrEmpty(label)) continue;
                    if (!seen.Add(label)) continue;

                    // The label serves as both the display text and the stored value.
                    yield return new ValueOption { Label = label, Value = label };
                }
            }
        }
    }
}
