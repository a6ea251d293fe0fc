/*
 * Fills the service drop-downs with one option per entry in the static
 * DocumentAiImlService.DocAiServices dictionary, labelled with ServiceName and storing ServiceKey.
 * If that dictionary is null, the list is empty.
 */
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFiles.VAF.Configuration.JsonEditor;

namespace Fenleno.ExtensionKit.DocumentAi.IML.Config;

public class DocumentAiServices : IStableValueOptionsProvider
{
  public IEnumerable<ValueOption> GetOptions(IConfigurationRequestContext context)
  {
    var aiServices = DocumentAiImlService.DocAiServices;
    if (aiServices == null)
    {
      yield break;
    }

    foreach (var service in aiServices.Select(serviceKvp => serviceKvp.Value))
    {
      yield return new ValueOption() 
      {
        Label = service.ServiceName,
        Value = service.ServiceKey
      };
    }
  }
}
