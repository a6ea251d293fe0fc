/*
 * Holds one column's style name and whether its header name is shown, and shown bold.
 */
namespace Fenleno.ExtensionKit.Modules.Reporting;

[System.Serializable]
public class ColumnSettings
{
    public string Style { get; set; }

    public bool ShowName { get; set; }

    public bool NameBold { get; set; }
}
