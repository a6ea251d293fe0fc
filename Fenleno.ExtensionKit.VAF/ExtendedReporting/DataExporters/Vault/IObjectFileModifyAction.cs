/*
 * One change to a vault object's files, applied by calling Modify.
 */
namespace Fenleno.ExtensionKit.VAF.ExtendedReporting.DataExporters.Vault
{
    public interface IObjectFileModifyAction
    {
        void Modify();
    }
}
