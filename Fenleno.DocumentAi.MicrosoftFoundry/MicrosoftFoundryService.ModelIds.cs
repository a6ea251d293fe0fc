using System.Collections.Generic;
using System.Linq;

namespace Fenleno.DocumentAi.MicrosoftFoundry
{
    // AvailableModelIds, which the IML configuration's model dropdown (Fenleno.ExtensionKit.DocumentAi.IML FoundryServiceModels) reads.
    public partial class MicrosoftFoundryService
    {
        /// <summary>
        /// Ids of the models this service offers (each deployment is offered for every action), in
        /// listing order without repeats. Reading it lists the deployments on first use.
        /// </summary>
        public IEnumerable<string> AvailableModelIds =>
            Models?.Values.SelectMany(models => models).Select(model => model.ModelId).Distinct().ToList()
            ?? new List<string>();
    }
}
