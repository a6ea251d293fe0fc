/*
 * Builds the term dropdown options for Azure smart lookup settings by listing the output terms of
 * every extraction model on the registered Azure Document Intelligence service, with each label
 * prefixed by the service and model ID.
 */
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonEditor;
using Fenleno.DocumentAi;

namespace Fenleno.ExtensionKit.DocumentAi.IML.Config.Services
{
	public class AzureImlTermOptions : IStableValueOptionsProvider
	{
		public AzureImlTermOptions(string[] args = null)
		{
		}

		public IEnumerable<ValueOption> GetOptions(MFiles.VAF.Configuration.AdminConfigurations.IConfigurationRequestContext context)
		{
			// Yields nothing when the service is not registered or has no Extract models.
			if (!DocumentAiImlService.DocAiServices.TryGetValue("AzureDocumentIntelligenceService", out var service))
				yield break;

			if (!service.Models.TryGetValue(AiActionType.Extract, out var models))
				yield break;

			var seen = new HashSet<string>();

			foreach (var model in models ?? Enumerable.Empty<IAiModel>())
			{
				foreach (var term in model.OutputTerms ?? Enumerable.Empty<string>())
				{
					// Terms starting with "__FILE__" are left out of the list.
					if (term.StartsWith("__FILE__"))
						continue;

					var title = $"[AzureDocumentIntelligenceService {model.ModelId}] {term}";
					// The label is also the stored value. The seen set drops repeats, such as a
					// term listed twice by the same model.
					if (!seen.Add(title))
						continue;

					yield return new ValueOption { Label = title, Value = title };
				}
			}
		}
	}
}
