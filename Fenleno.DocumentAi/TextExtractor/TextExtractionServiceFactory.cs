/*
 * Builds a service with the default extractor set; PDF is checked first and email formats last,
 * since the first matching extractor wins.
 */
namespace Fenleno.DocumentAi.TextExtractor
{
    public static class TextExtractionServiceFactory
    {
        public static TextExtractionService CreateDefault()
        {
            return new TextExtractionService(new TextExtractor[]
            {
                new PdfTextExtractor(),
                new WordTextExtractor(),
                new PlainTextExtractor(),
                new ImageTextExtractor(),
                new MsgTextExtractor(),
                new EmlTextExtractor()
            });
        }
    }
}
