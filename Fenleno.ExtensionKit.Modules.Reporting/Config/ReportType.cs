/*
 * Report kinds: Simple or Advanced, two members only.
 */
namespace Fenleno.ExtensionKit.Modules.Reporting.Config
{
    public enum ReportType
    {
        Simple,
        Advanced
    }
}
