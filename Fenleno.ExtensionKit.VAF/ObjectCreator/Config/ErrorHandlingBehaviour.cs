/*
 * On error, either continue or suspend the transaction.
 */
namespace Fenleno.ExtensionKit.VAF.ObjectCreator.Config
{
    public enum ErrorHandlingBehaviour
    {
        Continue,
        SuspendTransaction
    }
}
