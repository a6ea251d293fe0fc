/*
 * Chooses whether an XML operation extracts (0) or writes (1).
 */
namespace Fenleno.ExtensionKit.Common.Config.Common.Enums
{
    public enum XmlOperationMode
    {
        Extract = 0,
        Write = 1
    }
}
