/*
 * Word export choices: data written as a table or as text, inserted at the document start or at a
 * placeholder.
 */
namespace Fenleno.ExtensionKit.VAF.Config.ExtendedReporting.FileFormat.Word
{
    #region Enums
    public enum Format
    {
        Table = 0,
        Text = 1
    }

    public enum Location
    {
        DocumentStart = 0,
        Placeholder = 1
    }
    #endregion Enums
}
