using Fenleno.ExtensionKit.Modules.DocumentProcessing.DocumentOverlays.Base;

// Interfaces the overlay factories declare. Nothing calls through them, so they carry no members.
namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Factories
{
    /// <summary>A factory that builds overlays of type O.</summary>
    public interface IFactory<O> where O : Overlay { }
}

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Factories.Watermark
{
    /// <summary>A factory that builds watermark overlays of type O.</summary>
    public interface IWatermarkFactory<O> where O : Overlay { }
}

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Factories.Barcode
{
    /// <summary>A factory that builds barcode overlays of type O.</summary>
    public interface IBarcodeFactory<O> where O : Overlay { }
}

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Factories.Signature
{
    /// <summary>A factory that builds signature overlays of type O.</summary>
    public interface ISignatureFactory<O> where O : Overlay { }
}

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Factories.DigitalSignature
{
    /// <summary>A factory that builds digital signature overlays of type O.</summary>
    public interface IDigitalSignatureFactory<O> { }
}
