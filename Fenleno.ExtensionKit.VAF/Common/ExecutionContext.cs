// ReSharper disable once CheckNamespace

namespace Fenleno.ExtensionKit.VAF.Common
{
    /// <summary>
    /// Whether work runs inside the saving transaction or outside of it.
    /// </summary>
    public enum ExecutionContext
    {
        Transactional,
        NonTransactional
    }
}
