/*
 * Supplies the model deployment choices for an admin configuration dropdown by reading the model
 * IDs held by an already created Foundry service object.
 */
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonEditor;
using Fenleno.DocumentAi.MicrosoftFoundry;

namespace Fenleno.ExtensionKit.DocumentAi.IML.Config
{
	public class FoundryServiceModels : IStableValueOptionsProvider
	{
		private readonly string _serviceName;
		public FoundryServiceModels(string serviceName)
		{
			_serviceName = serviceName;
		}
		
		public IEnumerable<ValueOption> GetOptions(MFiles.VAF.Configuration.AdminConfigurations.IConfigurationRequestContext context)
		{
			// Tries the service registered under the constructor's name first. If that entry is
			// missing or is not a MicrosoftFoundryService, it falls back to the early instance,
			// and it yields no options when both are null.
			MicrosoftFoundryService foundryService = null;
			if (DocumentAiImlService.DocAiServices.TryGetValue(_serviceName, out var service))
				foundryService = service as MicrosoftFoundryService;

			if (foundryService == null)
				foundryService = DocumentAiImlService.EarlyFoundryService;

			if (foundryService == null)
				yield break;

			// A null AvailableModelIds also yields nothing. Each ID is used as both label and
			// stored value, so the saved setting is the raw deployment ID.
			foreach (var modelId in foundryService.AvailableModelIds ?? Enumerable.Empty<string>())
				yield return new ValueOption { Label = modelId, Value = modelId };
		}
	}
}
