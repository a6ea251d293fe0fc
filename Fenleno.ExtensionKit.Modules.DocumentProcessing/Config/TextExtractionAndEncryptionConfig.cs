using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Placeholders;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config
{
    // Configuration types of the encrypt, decrypt and optical text extraction actions, with the members their
    // readers use (DocumentModifications/*/EncryptFileModification.cs, DecryptFileModification.cs,
    // StateActions/OpticalTextExtractionStateAction.cs).

    [DataContract]
    public class EncryptionConfig
    {
        [DataMember(Order = 0, Name = "Password")]
        public string Password { get; set; }

        /// <summary>
        /// Used for PDF files only.
        /// </summary>
        [DataMember(Order = 1, Name = "CryptoAlgorithm")]
        public Aspose.Pdf.CryptoAlgorithm CryptoAlgorithm { get; set; }
    }

    [DataContract]
    public class DecryptionConfig
    {
        [DataMember(Order = 0, Name = "Password")]
        public string Password { get; set; }
    }

    public enum ExtractionTextLocationType
    {
        Location,
        AnchorText
    }

    /// <summary>
    /// An area of a page, in points: X and Y of one corner plus width and height.
    /// </summary>
    [DataContract]
    public class TextAreaConfig
    {
        [DataMember(Order = 0, Name = "X")]
        public double X { get; set; }

        [DataMember(Order = 1, Name = "Y")]
        public double Y { get; set; }

        [DataMember(Order = 2, Name = "Width")]
        public double Width { get; set; }

        [DataMember(Order = 3, Name = "Height")]
        public double Height { get; set; }
    }

    [DataContract]
    public class OpticalTextExtractionConfig
    {
        [DataMember(Order = 0, Name = "Property")]
        [MFPropertyDef]
        public MFIdentifier Property { get; set; }

        [DataMember(Order = 1, Name = "ExtractionTextLocationType")]
        public ExtractionTextLocationType ExtractionTextLocationType { get; set; }

        [DataMember(Order = 2, Name = "ExtractFromPages")]
        public PageFilter ExtractFromPages { get; set; } = PageFilter.All;

        [DataMember(Order = 3, Name = "Location")]
        public TextAreaConfig Location { get; set; }

        [DataMember(Order = 4, Name = "AnchorText")]
        public EkPlaceholderText AnchorText { get; set; }
    }
}
