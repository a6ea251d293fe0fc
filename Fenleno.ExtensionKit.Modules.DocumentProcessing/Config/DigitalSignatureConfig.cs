/*
 * Serializable settings for a digital signature. The root class holds the certificate and its
 * password, where the signature goes and on which page, the signature metadata, and one appearance
 * block for each DigitalSignatureType member. The property initializers create the text block, the
 * HTML block and the metadata, while the image block, certificate, page location and placeholder
 * start out null. The metadata texts are expanded against an ObjVerEx through their three getters.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Common.Image;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config
{
    // Configuration of the "add digital signature" action, with the members its readers use
    // (Factories/DigitalSignature/DigitalSignatureFactory.cs, DocumentOverlays/DigitalSignature/*.cs).

    public enum DigitalSignatureType
    {
        /// <summary>
        /// The members have no explicit values, so Text is 0, HTML is 1 and Image is 2; the
        /// separate SignatureType enum in DocumentProcessingEnums gives Image the value 1, so the
        /// numbers of one enum do not line up with the other.
        /// </summary>
        Text,
        HTML,
        Image
    }

    [DataContract]
    public class DigitalSignatureConfig
    {
        /// <summary>
        /// Each Name fixes the stored key, so a property can be renamed in code without breaking
        /// saved configuration as long as its Name stays the same; Order sets the member order in
        /// serialized output.
        /// </summary>
        [DataMember(Order = 0, Name = "SignatureType")]
        public DigitalSignatureType SignatureType { get; set; } = DigitalSignatureType.Text;

        /// <summary>
        /// Where the certificate (PFX) file is read from.
        /// </summary>
        [DataMember(Order = 1, Name = "DigitalCertificate")]
        public ResourceConfig DigitalCertificate { get; set; }

        [DataMember(Order = 2, Name = "DigitalCertificatePassword")]
        public string DigitalCertificatePassword { get; set; }

        [DataMember(Order = 3, Name = "SignaturePlacement")]
        public SignaturePlacement SignaturePlacement { get; set; } = SignaturePlacement.Location;

        [DataMember(Order = 4, Name = "SignaturePageLocation")]
        public LocationConfig SignaturePageLocation { get; set; }

        [DataMember(Order = 5, Name = "SignaturePlaceholder")]
        public EkPlaceholderText SignaturePlaceholder { get; set; }

        [DataMember(Order = 6, Name = "SignaturePageSelector")]
        public PageSelector SignaturePageSelector { get; set; } = PageSelector.Last;

        /// <summary>
        /// Page number used when SignaturePageSelector is Specify.
        /// </summary>
        [DataMember(Order = 7, Name = "SignaturePageSpecify")]
        public int SignaturePageSpecify { get; set; } = 1;

        [DataMember(Order = 8, Name = "SignatureMetadata")]
        public DigitalSignatureMetadata SignatureMetadata { get; set; } = new DigitalSignatureMetadata();

        [DataMember(Order = 9, Name = "DigitalSignatureText")]
        public DigitalSignatureText DigitalSignatureText { get; set; } = new DigitalSignatureText();

        [DataMember(Order = 10, Name = "DigitalSignatureHtml")]
        public DigitalSignatureHtml DigitalSignatureHtml { get; set; } = new DigitalSignatureHtml();

        /// <summary>
        /// Unlike the text and HTML blocks this has no initializer, so a new instance starts with
        /// no image settings.
        /// </summary>
        [DataMember(Order = 11, Name = "DigitalSignatureImage")]
        public ImageConfig DigitalSignatureImage { get; set; }
    }

    /// <summary>
    /// Reason, location and contact written into the signature; each may hold placeholders of the signed object.
    /// </summary>
    [DataContract]
    public class DigitalSignatureMetadata
    {
        [DataMember(Order = 0, Name = "Reason")]
        public EkPlaceholderText Reason { get; set; }

        [DataMember(Order = 1, Name = "Location")]
        public EkPlaceholderText Location { get; set; }

        [DataMember(Order = 2, Name = "Contact")]
        public EkPlaceholderText Contact { get; set; }

        /// <summary>
        /// The null-conditional call returns null without calling ExpandTextSafe when Reason is not
        /// configured; the two getters below work the same way.
        /// </summary>
        public string GetReason(ObjVerEx obj) => Reason?.ExpandTextSafe(obj);

        public string GetLocation(ObjVerEx obj) => Location?.ExpandTextSafe(obj);

        public string GetContact(ObjVerEx obj) => Contact?.ExpandTextSafe(obj);
    }

    [DataContract]
    public class DigitalSignatureText
    {
        [DataMember(Order = 0, Name = "SignatureWidth")]
        public float SignatureWidth { get; set; } = 200;

        [DataMember(Order = 1, Name = "FontFamily")]
        public string FontFamily { get; set; } = "Arial";

        [DataMember(Order = 2, Name = "FontSize")]
        public int FontSize { get; set; } = 10;

        /// <summary>
        /// A .NET custom format: four-digit year, then two-digit month and day joined by dots, then
        /// 24-hour time with seconds.
        /// </summary>
        [DataMember(Order = 3, Name = "DateTimeFormat")]
        public string DateTimeFormat { get; set; } = "yyyy.MM.dd HH:mm:ss";

        [DataMember(Order = 4, Name = "DigitalSignedLabel")]
        public string DigitalSignedLabel { get; set; } = "Digitally signed by";

        [DataMember(Order = 5, Name = "DateLabel")]
        public string DateLabel { get; set; } = "Date:";

        /// <summary>
        /// The three Show flags default to false, so reason, location and contact are each off
        /// unless set.
        /// </summary>
        [DataMember(Order = 6, Name = "ShowReason")]
        public bool ShowReason { get; set; }

        [DataMember(Order = 7, Name = "ReasonLabel")]
        public string ReasonLabel { get; set; } = "Reason:";

        [DataMember(Order = 8, Name = "ShowLocation")]
        public bool ShowLocation { get; set; }

        [DataMember(Order = 9, Name = "LocationLabel")]
        public string LocationLabel { get; set; } = "Location:";

        [DataMember(Order = 10, Name = "ShowContactInfo")]
        public bool ShowContactInfo { get; set; }

        [DataMember(Order = 11, Name = "ContactInfoLabel")]
        public string ContactInfoLabel { get; set; } = "Contact:";
    }

    [DataContract]
    public class DigitalSignatureHtml
    {
        /// <summary>
        /// HTML rendered as the visible signature; may hold placeholders.
        /// </summary>
        [DataMember(Order = 0, Name = "HtmlContent")]
        public EkPlaceholderText HtmlContent { get; set; }

        /// <summary>
        /// Nullable, so a missing size stays distinct from zero.
        /// </summary>
        [DataMember(Order = 1, Name = "MaxWidth")]
        public int? MaxWidth { get; set; }

        [DataMember(Order = 2, Name = "MaxHeight")]
        public int? MaxHeight { get; set; }
    }
}
