/*
 * Maps each CsvEncodingType to a System.Text.Encoding for writing CSV output; Utf16 and any value
 * not matched by a case, such as an integer cast to the enum, fall through to the default.
 */
using System.Text;
using Fenleno.ExtensionKit.Modules.Reporting.Enums;

namespace Fenleno.ExtensionKit.Modules.Reporting.Config.FileFormat.Csv
{
    public static class CsvEncodingTypeExtensions
    {
        public static Encoding ToEncoding(this CsvEncodingType encodingType)
        {
            switch (encodingType)
            {
                case CsvEncodingType.Utf8:
                    // Passing true makes GetPreamble return the UTF-8 byte order mark, so writers
                    // that emit the preamble start the file with it.
                    return new UTF8Encoding(true);

                case CsvEncodingType.Utf32:
                    return Encoding.UTF32;

                case CsvEncodingType.Ascii:
                    return Encoding.ASCII;

                case CsvEncodingType.Windows1250:
                    // On .NET Core and later, code page 1250 only resolves after
                    // CodePagesEncodingProvider is registered; otherwise GetEncoding throws.
                    return Encoding.GetEncoding(1250);

                case CsvEncodingType.Utf16:
                default:
                    // Encoding.Unicode is little-endian UTF-16 with a byte order mark preamble.
                    return Encoding.Unicode;
            }
        }
    }
}
