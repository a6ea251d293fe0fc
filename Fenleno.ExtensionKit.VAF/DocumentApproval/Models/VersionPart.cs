/*
 * Version part to target: major, minor, patch or the smallest existing part.
 */
namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Models
{
    public enum VersionPart
    {
        Major,
        Minor,
        Patch,
        SmallestExisting
    }
}
