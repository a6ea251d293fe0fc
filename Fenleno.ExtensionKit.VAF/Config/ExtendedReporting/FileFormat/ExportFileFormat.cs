/*
 * File formats an extended report can be exported to.
 */
namespace Fenleno.ExtensionKit.VAF.Config.ExtendedReporting.FileFormat
{
    #region Enums
    public enum ExportFileFormat
    {
        Word = 0,
        Excel = 1,
        Csv = 2,
        Html = 3
    }
    #endregion Enums
}
