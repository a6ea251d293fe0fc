using Aspose.Pdf;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base;

using MFiles.VAF.Common;
using MFilesAPI;
using NLog;
using Fenleno.ExtensionKit.Common.Factories;
using Fenleno.ExtensionKit.Modules.DocumentProcessing.Config;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Factories.Signature
{
    /// <summary>
    /// A basic class for overlay factories used for PDF documents.
    /// </summary>
    /// <typeparam name="D">A type of the document which is implementing a
    /// document format.</typeparam>
    /// <typeparam name="P">A type of the page which is used in a given
    /// implementation.</typeparam>
    /// <typeparam name="O">A type of the overlay which is used in a given
    /// implementation.</typeparam>
    public abstract class PdfSignatureFactory<D, P, O> : SignatureFactory<O> where D : class
                                                                              where P : class
                                                                              where O : PdfOverlay
    { }
}
