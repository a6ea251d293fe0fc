/*
 * Report data that can be inserted at the start of a Word document or in place of a placeholder
 * paragraph.
 */
namespace Fenleno.ExtensionKit.VAF.ExtendedReporting.DataConverters.Word
{
    public interface IDataNode
    {
        void AddToBeginning();

        void ReplacePlaceholder(string placeholderParagraph);

        Aspose.Words.Document GetDocument();
    }
}
