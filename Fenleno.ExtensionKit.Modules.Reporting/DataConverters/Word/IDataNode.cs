/*
 * A Word content node placed at document start or a placeholder.
 */
using Aspose.Words;
namespace Fenleno.ExtensionKit.Modules.Reporting.DataConverters.Word
{
    public interface IDataNode
    {
        void AddToBeginning(bool advanced = false);
        void ReplacePlaceholder(string placeholder, bool advanced = false);
        Document GetDocument();
    }
}
