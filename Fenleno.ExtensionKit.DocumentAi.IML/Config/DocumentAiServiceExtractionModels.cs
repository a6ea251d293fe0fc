/*
 * Supplies editor options for the extraction model IDs of a named service in
 * DocumentAiImlService.DocAiServices. The Azure extraction configuration uses it for its
 * ExtractionModel drop-down, with the AzureDocumentIntelligenceService name.
 */
using System.Collections.Generic;
using MFiles.VAF.Configuration.JsonEditor;
using MFiles.VAF.Configuration.AdminConfigurations;
using Fenleno.ExtensionKit.Common.Config;
using System.Linq;
using Fenleno.ExtensionKit.DocumentAi.IML.Config;

namespace Fenleno.ExtensionKit.DocumentAi.IML.Config {
	public class DocumentAiServiceExtractionModels : IStableValueOptionsProvider {
		private readonly string _serviceName;

		public DocumentAiServiceExtractionModels(string serviceName) {
			_serviceName = serviceName;
		}

		public IEnumerable<ValueOption> GetOptions(IConfigurationRequestContext context) {
			// An unknown service name, or a service without extraction models, yields an empty
			// list instead of failing.
			if (!DocumentAiImlService.DocAiServices.TryGetValue(_serviceName, out var service) ||
				!service.Models.TryGetValue(Fenleno.DocumentAi.AiActionType.Extract, out var models)) {
				yield break;
			}
			// Null entries are skipped; the model ID is both label and stored value, so the
			// configuration keeps the plain model ID.
			foreach (var model in models.Where(model => model != null)) {
				yield return new ValueOption {
					Label = model.ModelId,
					Value = model.ModelId
				};
			}
		}
	}
}
