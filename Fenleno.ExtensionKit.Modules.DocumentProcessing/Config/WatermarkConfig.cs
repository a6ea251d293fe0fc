/*
 * Describes a text watermark: its text, which pages receive it, and its colour, opacity and size.
 * ColorRGBA merges the opacity and the hex colour into one ARGB Color. The defaults apply the
 * watermark to all pages at 100 points and half opacity.
 */
using MFiles.VAF.Configuration;
using System;
using System.Drawing;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config
{
    /// <summary>
    /// NameMember makes the editor label each watermark entry with its Text value.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = "Text")]
    public class WatermarkConfig
    {


        [DataMember(Order = 1, Name = "Text")]
        [JsonConfEditor(Label = "Text", IsRequired = false, TypeEditor = "placeholderText", DefaultValue = "")]
        public string Text { get; set; } = "";


        [DataMember(Order = 2, Name = "AddToPages")]
        [JsonConfEditor(Label = "On pages", IsRequired = false, DefaultValue = PageFilter.All)]
        public PageFilter OnPages { get; set; } = PageFilter.All;


        [DataMember(Order = 3, Name = "TextColor")]
        [JsonConfEditor(Label = "Color", TypeEditor = "color", IsRequired = false, DefaultValue = "#000000", HelpText = "Text color. Black by default.")]
        public string Color { get; set; } = "#000000";


        /// <summary>
        /// Defaults to 50. Through ColorRGBA that becomes alpha 128, or hex 80, since 127.5 rounds
        /// to even.
        /// </summary>
        [DataMember(Order = 4, Name = "TextColorOpacity")]
        [JsonConfIntegerEditor(Label = "Color opacity", Min = 0, Max = 100, IsRequired = false, DefaultValue = 50, HelpText = " Text opacity value, 100 will render non transparent text, and 0 will result in transparent text.")]
        public int ColorOpacity { get; set; } = 50;

        /// <summary>
        /// Defaults to 100 points; the editor enforces a minimum of 1.
        /// </summary>
        [DataMember(Order = 5, Name = "TextSize")]
        [JsonConfIntegerEditor(Label = "Size", Min = 1, IsRequired = false, DefaultValue = 100, HelpText = "Text size, in points.")]
        public int Size { get; set; } = 100;

        /// <summary>
        /// Prefixes the two-digit hex alpha to Color after dropping its first character, so Color
        /// must be non-null and start with "#". The default black at 50 gives "#80000000"; an
        /// opacity of 0 or below gives alpha 00.
        /// </summary>
        public Color ColorRGBA => ColorTranslator.FromHtml(string.Format("#{0:X2}{1}", ColorOpacity > 0 ? (int)Math.Round(ColorOpacity / 100f * 255f, 0) : 0, Color.Substring(1)));
    }
}
