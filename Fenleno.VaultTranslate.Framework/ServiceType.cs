/*
 * Names the translation services the factory can build; only one exists.
 */
namespace Fenleno.VaultTranslate.Framework
{
    public enum ServiceType
    {
        MicrosoftTranslator = 0
    }
}
