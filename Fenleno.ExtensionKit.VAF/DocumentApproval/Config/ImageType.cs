/*
 * Whether an image is taken from a path or from an object.
 */
namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Config
{
    public enum ImageType
    {
        FromPath,
        FromObject        
    }
}
