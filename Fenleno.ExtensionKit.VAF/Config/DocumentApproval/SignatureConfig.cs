/*
 * Describes one signature: whether it is text or an image, the settings for each, an optional
 * border around text, and where it goes. Placement either uses a placeholder string or an anchored
 * location on a filtered set of pages. Editor rules show image settings only for the Image type
 * and hide the text and border controls for it. Placeholder placement shows the placeholder field
 * and hides location and page filter, while any other placement does the reverse.
 */
using MFiles.VAF.Configuration;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Config.DocumentApproval
{
    /// <summary>
    /// Configuration for a signature.
    /// </summary>
    [DataContract]
    public class SignatureConfig
    {
        /// <summary>
        /// Type of the signature.
        /// </summary>
        [DataMember(Name = "SignatureType", Order = 0)]
        [JsonConfEditor(
            Label = "Signature type",
            DefaultValue = SignatureType.Text,
            IsRequired = false)]
        public SignatureType SignatureType { get; set; }

        /// <summary>
        /// Image signature.
        /// </summary>
        [DataMember(Name = "SignatureImage", Order = 1)]
        [JsonConfEditor(
            Label = "Image",
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'SignatureType' && .value == 'Image' }")]
        public ImageConfig Image { get; set; } = new ImageConfig();

        /// <summary>
        /// Text signature.
        /// </summary>
        [DataMember(Name = "SignatureText", Order = 2, IsRequired = false)]
        [JsonConfEditor(
            Label = "Text",
            IsRequired = false,
            Hidden = false,
            HideWhen = ".parent._children{.key == 'SignatureType' && .value == 'Image' }"
            )]
        public TextConfig Text { get; set; } = new TextConfig();

        /// <summary>
        /// Its value drives the ShowWhen check of SignatureBorder, which appears only when this is
        /// true; the field defaults to false.
        /// </summary>
        private bool drawBorder;

        /// <summary>
        /// Determines whether to draw the border around text signature.
        /// </summary>
        [DataMember(Order = 10, Name = "BorderDraw")]
        [JsonConfEditor(Label = "Draw border",
            HelpText = "Enable drawing of border around the text signature.",
            IsRequired = false,
            DefaultValue = false,
            HideWhen = ".parent._children{.key == 'SignatureType' && .value == 'Image' }")]
        public bool BorderDraw
        {
            get { return drawBorder; }
            set { drawBorder = value; }
        }

        /// <summary>
        /// Has no initializer, unlike Image, Text and Location, so SignatureBorder stays null
        /// unless assigned; code reading it cannot assume an instance even when BorderDraw is true.
        /// </summary>
        private BorderConfig border;

        /// <summary>
        /// Border around text signature.
        /// </summary>
        [DataMember(Name = "SignatureBorder", Order = 11)]
        [JsonConfEditor(Label = "Border config",
            HelpText = "Configuration for the border around text signature.",
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'BorderDraw' && .value == true}")]
        public BorderConfig SignatureBorder
        {
            get { return border; }
            set { border = value; }
        }

        /// <summary>
        /// Has no initializer, so an instance built in code holds the enum's default value of zero;
        /// the editor's DefaultValue of Location does not set this field.
        /// </summary>
        private SignaturePlacement placement;

        /// <summary>
        /// Placement of signature.
        /// </summary>
        [DataMember(Name = "SignaturePlacement", Order = 12, IsRequired = false)]
        [JsonConfEditor(
            Label = "Signature placement",
            IsRequired = false,
            DefaultValue = SignaturePlacement.Location
            )]
        public SignaturePlacement Placement
        {
            // Serialized as SignaturePlacement; its Placeholder value switches the editor between
            // the placeholder field and the location and page settings.
            get { return placement; }
            set { placement = value; }
        }

        /// <summary>
        /// Starts as an empty string, not null, so Placeholder can be read without a null check
        /// unless a null is assigned.
        /// </summary>
        private string placeholder = "";

        /// <summary>
        /// Placeholder for the signature.
        /// </summary>
        [DataMember(Name = "SignaturePlaceholder", Order = 13, IsRequired = false)]
        [JsonConfEditor(
            Label = "Placeholder",
            IsRequired = false,
            TypeEditor = "placeholderText",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'SignaturePlacement' && .value == 'Placeholder' }")]
        public string Placeholder
        {
            get { return placeholder; }
            set { placeholder = value; }
        }

        /// <summary>
        /// Starts with LocationConfig defaults: anchored BottomRight with a PointConfig offset of X
        /// 10 and Y 10 points.
        /// </summary>
        private LocationConfig location = new LocationConfig();

        /// <summary>
        /// Location of the signature on the pages.
        /// </summary>
        [DataMember(Name = "SignatureLocationOnpage", Order = 14, IsRequired = false)]
        [JsonConfEditor(
            Label = "Location on page",
            DefaultValue = null,
            IsRequired = false,
            Hidden = false,
            HideWhen = ".parent._children{.key == 'SignaturePlacement' && .value == 'Placeholder' }"
            )]
        public LocationConfig Location
        {
            get { return location; }
            set { location = value; }
        }

        /// <summary>
        /// The field default, Last, matches the editor's DefaultValue, so code-built and
        /// editor-created configurations select the same page filter by default.
        /// </summary>
        private PageFilter pageFilter = PageFilter.Last;

        /// <summary>
        /// Pages on the document where we add the signature.
        /// </summary>
        [DataMember(Name = "AddToPages", Order = 15, IsRequired = false)]
        [JsonConfEditor(
            Label = "Add to pages",
            DefaultValue = PageFilter.Last,
            IsRequired = false,
            Hidden = false,
            HideWhen = ".parent._children{.key == 'SignaturePlacement' && .value == 'Placeholder' }"
            )]
        public PageFilter OnPages
        {
            get { return pageFilter; }
            set { pageFilter = value; }
        }
    }
}
