/*
 * Input type for the Excel rule server extension method, with every member inherited.
 */
using Fenleno.ExtensionKit.Module;

namespace Fenleno.ExtensionKit.Modules.ExcelIntegration
{
    public class ExcelIntegrationModuleExtMethodInput: RuleBasedModuleExtMethodInput
    {
        public ExcelIntegrationModuleExtMethodInput(): base() { }
    }
}
