/*
 * Selects where translations persist; None leaves the translator without storage.
 */
namespace Fenleno.VaultTranslate.Framework
{
    public enum StorageType
    {
        None = 0,
        SqlServer = 1
    }
}
