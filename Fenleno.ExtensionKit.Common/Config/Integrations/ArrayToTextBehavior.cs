/*
 * Enumerates ways an array becomes text: concatenated, first item, last item, or JSON.
 */
namespace Fenleno.ExtensionKit.Common.Config.Integrations
{
    public enum ArrayToTextBehavior
    {
        Concatenate = 0,
        TakeFirst = 1,
        TakeLast = 2,
        Json = 3
    }
}
