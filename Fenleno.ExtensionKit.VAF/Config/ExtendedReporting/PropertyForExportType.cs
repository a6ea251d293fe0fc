/*
 * Whether an exported column comes from a status field or a property.
 */
namespace Fenleno.ExtensionKit.VAF.Config.ExtendedReporting
{
    public enum PropertyForExportType
    {
        StatusField = 0,
        Property = 1
    }
}
