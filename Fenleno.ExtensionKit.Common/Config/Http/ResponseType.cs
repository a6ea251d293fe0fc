/*
 * Declares an enum naming three response kinds: Json, Binary and Multipart.
 */
namespace Fenleno.ExtensionKit.Common.Config.Http
{
    /// <summary>
    /// Members take the implicit values 0, 1 and 2, so reordering them changes their numeric
    /// values.
    /// </summary>
    public enum ResponseType
    {
        Json,
        Binary,
        Multipart,
    }
}
