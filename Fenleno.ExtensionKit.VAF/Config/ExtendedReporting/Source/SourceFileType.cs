/*
 * Whether a report starts from a new file or from the triggering object's file.
 */
namespace Fenleno.ExtensionKit.VAF.Config.ExtendedReporting.Source
{
    #region Enums

    public enum SourceFileType
    {
        NewFile = 0,
        FromTrigger = 1
    }
    #endregion Enums
}
