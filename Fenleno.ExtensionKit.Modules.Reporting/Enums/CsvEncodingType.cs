/*
 * Names the encodings offered for CSV export; Utf16 is first, so it is the default value.
 */
using System.Text;

namespace Fenleno.ExtensionKit.Modules.Reporting.Enums
{
    public enum CsvEncodingType
    {
        Utf16,
        Utf8,
        Utf32,
        Ascii,
        Windows1250
    }
}
