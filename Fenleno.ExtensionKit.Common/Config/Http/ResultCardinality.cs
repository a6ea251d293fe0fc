/*
 * Enumerates whether an HTTP result is taken as a single value or an array.
 */
namespace Fenleno.ExtensionKit.Common.Config.Http
{
    public enum ResultCardinality
    {
        Single = 0,
        Array = 1
    }
}
