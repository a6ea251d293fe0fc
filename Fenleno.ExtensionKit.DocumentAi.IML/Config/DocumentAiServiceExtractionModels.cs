using System.Collections.Generic;
using MFiles.VAF.Configuration.JsonEditor;
using MFiles.VAF.Configuration.AdminConfigurations;
using Fenleno.ExtensionKit.Common.Config;
using System.Linq;
using Fenleno.ExtensionKit.DocumentAi.IML.Config;

namespace Fenleno.ExtensionKit.DocumentAi.IML.Config {
	/// <summary>
	/// Supplies the extraction model IDs of one named service as drop-down options, with the model
	/// ID used as both label and value.
	/// </summary>
	public class DocumentAiServiceExtractionModels : IStableValueOptionsProvider {
		private readonly string _serviceName;

		public DocumentAiServiceExtractionModels(string serviceName) {
			_serviceName = serviceName;
		}

		public IEnumerable<ValueOption> GetOptions(IConfigurationRequestContext context) {
			// An unknown service name yields an empty list instead of failing.
			if (!DocumentAiImlService.DocAiServices.TryGetValue(_serviceName, out var service)) {
				yield break;
			}
			var models = service.Models[Fenleno.DocumentAi.AiActionType.Extract];
			foreach (var model in models.Where(model => model != null)) {
				yield return new ValueOption {
					Label = model.ModelId,
					Value = model.ModelId
				};
			}
		}
	}
}
