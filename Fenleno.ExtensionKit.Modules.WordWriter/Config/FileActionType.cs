/*
 * Lists the four kinds of Word-writing action, each with a fixed integer value.
 */
namespace Fenleno.ExtensionKit.Modules.WordWriter.Config
{
    public enum FileActionType
    {
        InsertImage = 0,
        InsertExcelObject = 1,
        InsertMFilesValues = 2,
        InsertTable = 3
    }
}
