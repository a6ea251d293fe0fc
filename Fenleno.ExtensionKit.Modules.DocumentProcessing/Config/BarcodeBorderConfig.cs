/*
 * Holds the border settings for a barcode: width, dash style and an HTML color string. Defaults
 * are set in property initializers, so an object created without configuration gets a thin, solid,
 * black border.
 */
using Aspose.BarCode;
using MFiles.VAF.Configuration;
using System.Drawing;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config
{
    [DataContract]
    public class BarcodeBorderConfig
    {
        [DataMember(Order = 1, Name = "BorderWidth", IsRequired = false)]
        [JsonConfFloatEditor(Label = "Border width", Min = .1, Max = 10, DefaultValue = .1)]
        public float BorderWidth { get; set; } = .1F;

        [DataMember(Order = 2, Name = "BorderStyle", IsRequired = false)]
        [JsonConfEditor(Label = "Border style", DefaultValue = BorderDashStyle.Solid)]
        public BorderDashStyle BorderStyle { get; set; } = BorderDashStyle.Solid;

        [DataMember(Order = 3, Name = "BorderColor", IsRequired = false)]
        [JsonConfEditor(Label = "Border color", HelpText = "Color of the border. Black by default.",
            TypeEditor = "color", DefaultValue = "#000000", ClearOnCopy = false)]
        public string BorderColor { get; set; } = "#000000";

        /// <summary>
        /// Parses BorderColor as an HTML color such as "#000000" on every read, so a change to
        /// BorderColor takes effect at once.
        /// </summary>
        public Color ColorRGBA => System.Drawing.ColorTranslator.FromHtml(BorderColor);
    }
}
