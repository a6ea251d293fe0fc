/*
 * Single static lock that OcrEngine holds around every OCR run.
 */
namespace Fenleno.ExtensionKit.Common.Ocr
{
    public static class OcrSynchronization
    {
        public static readonly object Lock = new object();
    }
}
