/*
 * Content kinds under a paragraph: table or text paragraph.
 */
namespace Fenleno.ExtensionKit.Modules.Reporting.Config.FileFormat.Word
{
    public enum ParagraphContentType
    {
        Table,
        Paragraph
    }
}
