/*
 * Holds the settings for generating a barcode image and placing it on document pages, stored as a
 * data contract and edited through the M-Files configuration editor attributes. Visibility in the
 * editor is driven by ShowWhen and HideWhen expressions that read sibling values by their
 * serialized names. Alignment and font mode appear only when the barcode text sits Above or Below,
 * Size appears only under manual font mode, and BorderConfig appears only when DrawBorder is true.
 * Choosing Placeholder placement reveals Placeholder and hides Location and OnPages.
 */
using Aspose.BarCode;
using Aspose.BarCode.Generation;
using MFiles.VAF.Configuration;
using System.Drawing;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config
{
    /// <summary>
    /// Order runs 0 to 10 for image settings and 20 to 24 for placement, which sets member order in
    /// serialized data and in the editor.
    /// </summary>
    [DataContract]
    public class BarcodeConfig
    {
        /// <summary>
        /// The serialized name "SimbologyType" is the key stored configurations use, so it must
        /// stay as written even if the property is renamed.
        /// </summary>
        [DataMember(Order = 0, Name = "SimbologyType")]
        [JsonConfEditor(Label = "Simbology type", DefaultValue = SimbologyType.QR, IsRequired = false)]
        public SimbologyType SimbologyType { get; set; } = SimbologyType.QR;

        /// <summary>
        /// Has no initializer, so it stays null unless configured.
        /// </summary>
        [DataMember(Order = 1, Name = "BarcodeText")]
        [JsonConfEditor(TypeEditor = "placeholderText", Label = "Barcode text", IsRequired = false)]
        public string BarcodeText { get; set; }

        [DataMember(Order = 2, Name = "CodeTextLocation")]
        [JsonConfEditor(Label = "Barcode text location", IsRequired = false, HelpText = "Set barcode text location. \n- None - barcode text is not visible. \n- Above - above the barcode image. \n- Below - below the barcode image.", DefaultValue = CodeLocation.None)]
        public CodeLocation CodeTextLocation { get; set; } = CodeLocation.None;

        /// <summary>
        /// The ShowWhen expression matches the sibling key 'CodeTextLocation', so this is hidden
        /// while the location is None, the default.
        /// </summary>
        [DataMember(Order = 3, Name = "CodeTextAlignment")]
        [JsonConfEditor(
            Label = "Barcode text alignment",
            IsRequired = false,
            HelpText = "Set barcode text alignment.",
            DefaultValue = TextAlignment.Center,
            Hidden = true,
            ShowWhen = ".parent{._children{.key == 'CodeTextLocation' && .value == 'Above' } || ._children{.key == 'CodeTextLocation' && .value == 'Below' }}"
        )]
        public TextAlignment CodeTextAlignment { get; set; } = TextAlignment.Center;

        /// <summary>
        /// Visible under the same Above or Below condition as the alignment; choosing Manual
        /// reveals Size.
        /// </summary>
        [DataMember(Order = 4, Name = "FontMode")]
        [JsonConfEditor(
            Label = "Barcode font size mode",
            IsRequired = false,
            HelpText = "Auto - Automatically calculate Font size based on barcode size. \nManual - User defined Font size.",
            DefaultValue = FontMode.Auto,
            Hidden = true,
            ShowWhen = ".parent{._children{.key == 'CodeTextLocation' && .value == 'Above' } || ._children{.key == 'CodeTextLocation' && .value == 'Below' }}"
        )]
        public FontMode FontMode { get; set; } = FontMode.Auto;

        /// <summary>
        /// Minimum 1, in points; the editor hides it unless FontMode is 'Manual', so under Auto it
        /// keeps whatever value it had.
        /// </summary>
        [DataMember(Order = 5, Name = "Size")]
        [JsonConfIntegerEditor(
            Min = 1,
            DefaultValue = 12,
            IsRequired = false,
            HelpText = "Font size, expressed in points.",
            Hidden = true,
            ShowWhen = ".parent{._children{.key == 'FontMode' && .value == 'Manual' } }"
        )]
        public int Size { get; set; } = 12;

        /// <summary>
        /// Width and Height both have a minimum and default of 1 point in the editor.
        /// </summary>
        [DataMember(Order = 6, Name = "Width", IsRequired = false)]
        [JsonConfIntegerEditor(Label = "Width (in points)", Min = 1, DefaultValue = 1, ClearOnCopy = false)]
        public int Width { get; set; } = 1;

        [DataMember(Order = 7, Name = "Height", IsRequired = false)]
        [JsonConfIntegerEditor(Label = "Height (in points)", Min = 1, DefaultValue = 1, ClearOnCopy = false)]
        public int Height { get; set; } = 1;

        /// <summary>
        /// The editor limits XDimension to 1 through 10 points.
        /// </summary>
        [DataMember(Order = 8, Name = "XDimension", IsRequired = false)]
        [JsonConfIntegerEditor(Label = "XDimension (in points)", HelpText = "X-dimension is the smallest width of the unit of barcode bars or spaces. \nIncrease this will increase the whole barcode image width.", Min = 1, DefaultValue = 1, Max = 10, ClearOnCopy = false)]
        public int XDimension { get; set; } = 1;

        [DataMember(Order = 9, Name = "DrawBorder", IsRequired = false)]
        [JsonConfEditor(Label = "Draw border", HelpText = "Enable drawing of border around the barcode image.", DefaultValue = false)]
        public bool DrawBorder { get; set; } = false;

        /// <summary>
        /// Defaults to null and is not created when DrawBorder is switched on, so it can be null
        /// even with DrawBorder true.
        /// </summary>
        [DataMember(Order = 10, Name = "BorderConfig", IsRequired = false)]
        [JsonConfEditor(
            Label = "Border configuration",
            HelpText = "Configuration for the border around barcode image.",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'DrawBorder' && .value == true }"
        )]
        public BarcodeBorderConfig BorderConfig { get; set; } = null;

        // Code placement

        [DataMember(Order = 20, Name = "BarcodePlacement", IsRequired = false)]
        [JsonConfEditor(Label = "Code placement", IsRequired = false, DefaultValue = SignaturePlacement.Location)]
        public SignaturePlacement Placement { get; set; } = SignaturePlacement.Location;

        /// <summary>
        /// ShowWhen matches the serialized key 'BarcodePlacement', not the property name Placement,
        /// so renaming that DataMember would break this condition.
        /// </summary>
        [DataMember(Order = 21, Name = "BarcodePlaceholder", IsRequired = false)]
        [JsonConfEditor(
            Label = "Placeholder",
            IsRequired = false,
            TypeEditor = "placeholderText",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'BarcodePlacement' && .value == 'Placeholder' }"
        )]
        public string Placeholder { get; set; } = "";

        /// <summary>
        /// Starts as a new LocationConfig although the editor's DefaultValue is null.
        /// </summary>
        [DataMember(Order = 22, Name = "BarcodeLocationOnpage", IsRequired = false)]
        [JsonConfEditor(
            Label = "Location on page",
            DefaultValue = null,
            IsRequired = false,
            Hidden = false,
            HideWhen = ".parent._children{.key == 'BarcodePlacement' && .value == 'Placeholder' }"
        )]
        public LocationConfig Location { get; set; } = new LocationConfig();

        /// <summary>
        /// Hidden together with Location when placement is Placeholder.
        /// </summary>
        [DataMember(Order = 23, Name = "AddToPages", IsRequired = false)]
        [JsonConfEditor(
            Label = "Add to pages",
            DefaultValue = PageFilter.Last,
            IsRequired = false,
            Hidden = false,
            HideWhen = ".parent._children{.key == 'BarcodePlacement' && .value == 'Placeholder' }"
        )]
        public PageFilter OnPages { get; set; } = PageFilter.Last;

        /// <summary>
        /// Always shown, with Png as the default.
        /// </summary>
        [DataMember(Order = 24, Name = "BarCodeImageFormat")]
        [JsonConfEditor(
            Label = "Barcode image format",
            IsRequired = false,
            HelpText = "Choose generated barcode image format.",
            DefaultValue = BarCodeImageFormat.Png
        )]
        public BarCodeImageFormat BarCodeImageFormat { get; set; } = BarCodeImageFormat.Png;
    }
}
