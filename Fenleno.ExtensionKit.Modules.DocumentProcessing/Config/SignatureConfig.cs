/*
 * Describes one signature to stamp on a document: whether it is text or an image, an optional
 * border, and where it goes. Placement is either a fixed location on chosen pages or a placeholder
 * in the document. Editor rules show or hide fields from the values of SignatureType, BorderDraw
 * and SignaturePlacement. Every nested settings object starts as a new instance, so fields hidden
 * in the editor are still non-null at run time.
 */
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using System.Drawing;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Search;
using Fenleno.ExtensionKit.Common.Image;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config
{
    [DataContract]
    public class SignatureConfig
    {
        /// <summary>
        /// Defaults to Text, which drives the visibility of the image, text and border fields
        /// below.
        /// </summary>
        [DataMember(Order = 0, Name = "SignatureType")]
        [JsonConfEditor(Label = "Signature type", DefaultValue = SignatureType.Text, IsRequired = false)]
        public SignatureType SignatureType { get; set; } = SignatureType.Text;

        /// <summary>
        /// Serialized as SignatureImage and shown only when SignatureType is Image. A new
        /// ImageConfig is kept even for text signatures.
        /// </summary>
        [DataMember(Order = 1, Name = "SignatureImage")]
        [JsonConfEditor(Label = "Image", IsRequired = false, Hidden = true, ShowWhen = ".parent._children{.key == 'SignatureType' && .value == 'Image' }")]
        public ImageConfig Resource { get; set; } = new ImageConfig();

        /// <summary>
        /// Visible by default and hidden only for Image signatures. Text is therefore the active
        /// content whenever the type is not Image.
        /// </summary>
        [DataMember(Order = 2, Name = "SignatureText", IsRequired = false)]
        [JsonConfEditor(Label = "Text", IsRequired = false, Hidden = false, HideWhen = ".parent._children{.key == 'SignatureType' && .value == 'Image' }")]
        public TextConfig Text { get; set; } = new TextConfig();

        /// <summary>
        /// Border drawing applies to text signatures, so the toggle is hidden when the type is
        /// Image.
        /// </summary>
        [DataMember(Order = 10, Name = "BorderDraw")]
        [JsonConfEditor(Label = "Draw border", HelpText = "Enable drawing of border around the text signature.", IsRequired = false, DefaultValue = false, HideWhen = ".parent._children{.key == 'SignatureType' && .value == 'Image' }")]
        public bool BorderDraw { get; set; } = false;

        /// <summary>
        /// Shown only when BorderDraw is true, but it always holds a BorderConfig instance.
        /// </summary>
        [DataMember(Order = 11, Name = "SignatureBorder")]
        [JsonConfEditor(Label = "Border config", HelpText = "Configuration for the border around text signature.", IsRequired = false, Hidden = true, ShowWhen = ".parent._children{.key == 'BorderDraw' && .value == true}")]
        public BorderConfig SignatureBorder { get; set; } = new BorderConfig();

        /// <summary>
        /// Defaults to Location. Choosing Placeholder hides the location and page fields and shows
        /// the placeholder field.
        /// </summary>
        [DataMember(Order = 12, Name = "SignaturePlacement", IsRequired = false)]
        [JsonConfEditor(Label = "Signature placement", IsRequired = false, DefaultValue = SignaturePlacement.Location)]
        public SignaturePlacement Placement { get; set; } = SignaturePlacement.Location;

        /// <summary>
        /// Empty by default. It is used by the Placeholder placement and edited as placeholder
        /// text.
        /// </summary>
        [DataMember(Order = 13, Name = "SignaturePlaceholder", IsRequired = false)]
        [JsonConfEditor(Label = "Placeholder", IsRequired = false, TypeEditor = "placeholderText", Hidden = true, ShowWhen = ".parent._children{.key == 'SignaturePlacement' && .value == 'Placeholder' }")]
        public string Placeholder { get; set; } = "";

        /// <summary>
        /// Hidden when the placement is Placeholder, while still holding a default LocationConfig
        /// instance.
        /// </summary>
        [DataMember(Order = 14, Name = "SignatureLocationOnpage", IsRequired = false)]
        [JsonConfEditor(Label = "Location on page", DefaultValue = null, IsRequired = false, Hidden = false, HideWhen = ".parent._children{.key == 'SignaturePlacement' && .value == 'Placeholder' }")]
        public LocationConfig Location { get; set; } = new LocationConfig();

        /// <summary>
        /// Serialized as AddToPages. It defaults to the last page and is hidden for Placeholder
        /// placement.
        /// </summary>
        [DataMember(Order = 15, Name = "AddToPages", IsRequired = false)]
        [JsonConfEditor(Label = "Add to pages", DefaultValue = PageFilter.Last, IsRequired = false, Hidden = false, HideWhen = ".parent._children{.key == 'SignaturePlacement' && .value == 'Placeholder' }")]
        public PageFilter OnPages { get; set; } = PageFilter.Last;
    }
}
