/*
 * Languages that OcrConstants can map to Tesseract codes.
 */
namespace Fenleno.ExtensionKit.Common.Ocr
{
    public enum OcrLanguage
    {
        English,
        Croatian,
        German,
        French,
        Slovenian
    }
}
