/*
 * Supplies editor options listing the document types of the classifier model that a named service
 * reports as selected, looked up in DocumentAiImlService.DocAiServices on each call. If any step
 * is missing, from the service to its selected model to that model's document types, no options
 * are yielded.
 */
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Configuration.JsonEditor;
using MFiles.VAF.Configuration.AdminConfigurations;
using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.DocumentAi.IML.Config;

namespace Fenleno.ExtensionKit.DocumentAi.IML.Config {
	public class DocumentAiModelClassifiers : IStableValueOptionsProvider {
		private readonly string _serviceName;

		public DocumentAiModelClassifiers(string serviceName) {
			_serviceName = serviceName;
		}

		public IEnumerable<ValueOption> GetOptions(IConfigurationRequestContext context) {
			if (!DocumentAiImlService.DocAiServices.TryGetValue(_serviceName, out var service)) {
				yield break;
			}
			// Only the service's selected classifier model is offered, not every classification
			// model it has.
			string selectedModel = service.SelectedClassifierModel;
			if (string.IsNullOrEmpty(selectedModel)) {
				yield break;
			}
			if (service.Models == null || !service.Models.TryGetValue(Fenleno.DocumentAi.AiActionType.Classify, out var classificationModels)) {
				yield break;
			}
			var selected = classificationModels?.FirstOrDefault(m => m?.ModelId == selectedModel);
			if (selected?.DocumentTypes == null) {
				yield break;
			}
			// Empty document type names are skipped; each remaining name is both label and value.
			foreach (var documentType in selected.DocumentTypes.Where(dt => !string.IsNullOrEmpty(dt))) {
				yield return new ValueOption {
					Label = documentType,
					Value = documentType
				};
			}
		}
	}
}
