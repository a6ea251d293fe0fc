/*
 * Two source choices for a report: NewFile or FromTrigger.
 */
namespace Fenleno.ExtensionKit.Modules.Reporting.Config.Source
{
    public enum SourceFileType
    {
        NewFile,
        FromTrigger
    }
}
