using Fenleno.DocumentAi.MicrosoftFoundry;

namespace Fenleno.ExtensionKit.DocumentAi.IML;

// EarlyFoundryService, the fallback that the Foundry model dropdown (Config/FoundryServiceModels) reads
// when DocAiServices holds no Foundry service under the configured name.
public partial class DocumentAiImlService
{
    /// <summary>
    /// A Foundry service made before the configuration is read; null until one is assigned.
    /// </summary>
    public static MicrosoftFoundryService EarlyFoundryService { get; set; }
}
