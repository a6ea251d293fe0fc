/*
 * One action, run by calling Modify with no arguments or result.
 */
namespace Fenleno.ExtensionKit.Modules.Reporting.DataExporters.Vault
{
    public interface IObjectFileModifyAction
    {
        void Modify();
    }
}
