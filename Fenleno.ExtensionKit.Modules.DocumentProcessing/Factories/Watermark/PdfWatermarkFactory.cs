using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Factories.Watermark
{
    /// <summary>
    /// A base class for creating watermarks which are inserted to PDF documents.
    /// </summary>
    /// <typeparam name="D">A type of the document which is implementing a
    /// document format.</typeparam>
    /// <typeparam name="P">A type of the page which is used in a given
    /// implementation.</typeparam>
    /// <typeparam name="O">A type of the overlay which is used in a given
    /// implementation.</typeparam>
    public abstract class PdfWatermarkFactory<D, P, O> : WatermarkFactory<O> where D : class
                                                                            where P : class
                                                                            where O : PdfOverlay
    { }
}
