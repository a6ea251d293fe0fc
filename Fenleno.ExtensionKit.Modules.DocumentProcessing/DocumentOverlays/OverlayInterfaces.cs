// Marker interfaces the overlays declare. Nothing calls through them, so they carry no members.
namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Barcode
{
    /// <summary>A barcode overlay.</summary>
    public interface IBarcode { }

    /// <summary>A barcode overlay drawn as an image.</summary>
    public interface IBarcodeImage : IBarcode { }
}

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Signature
{
    /// <summary>A signature overlay.</summary>
    public interface ISignature { }

    /// <summary>A signature overlay drawn as text.</summary>
    public interface ISignatureText : ISignature { }

    /// <summary>A signature overlay drawn as an image.</summary>
    public interface ISignatureImage : ISignature { }
}
