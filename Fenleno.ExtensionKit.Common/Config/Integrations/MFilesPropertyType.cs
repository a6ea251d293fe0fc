/*
 * Enumerates target property kinds: none, simple value, value list lookup, or object lookup.
 */
namespace Fenleno.ExtensionKit.Common.Config.Integrations
{
    public enum MFilesPropertyType
    {
        None = 0,
        SimpleValue = 1,
        ValueListLookup = 2,
        ObjectLookup = 3
    }
}
