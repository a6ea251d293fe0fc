/*
 * Describes one watermark: its text, target pages, HTML hex color, opacity in percent and size in
 * points. Defaults are repeated in the initializers and the editor attributes. ColorRGBA converts
 * the opacity to an alpha byte and joins it with the hex color to build a System.Drawing.Color.
 */
namespace Fenleno.ExtensionKit.VAF.Config.DocumentApproval
{
    using MFiles.VAF.Configuration;
    using System.Drawing;
    using System.Runtime.Serialization;

    [DataContract]
    [JsonConfEditor(NameMember = nameof(Text))]
    public class WatermarkConfig
    {
        [DataMember(Name = nameof(Text), Order = 1)]
        [JsonConfEditor(Label = "Text", IsRequired = false, TypeEditor = "placeholderText", DefaultValue = "")]
        public string Text { get; set; } = "";

        /// <summary>
        /// Without an initializer this field holds the enum's zero value unless set, whereas the
        /// editor default is PageFilter.All.
        /// </summary>
        private PageFilter onPages;
        [DataMember(Name = "AddToPages", Order = 2)]
        [JsonConfEditor(Label = "On pages", IsRequired = false, DefaultValue = PageFilter.All)]
        public PageFilter OnPages
        {
            get => onPages;
            set => onPages = value;
        }

        [DataMember(Name = "TextColor", Order = 3)]
        [JsonConfEditor(Label = "Color", TypeEditor = "color", IsRequired = false, DefaultValue = "#000000", HelpText = "Text color. Black by default.")]
        public string Color { get; set; } = "#000000";

        [DataMember(Name = "TextColorOpacity", Order = 4)]
        [JsonConfIntegerEditor(Label = "Color opacity", Min = 0, Max = 100, IsRequired = false, DefaultValue = 50, HelpText = " Text opacity value, 100 will render non transparent text, and 0 will result in transparent text.")]
        public int ColorOpacity { get; set; } = 50;

        [DataMember(Name = "TextSize", Order = 5)]
        [JsonConfIntegerEditor(Label = "Size", Min = 1, IsRequired = false, DefaultValue = 100, HelpText = "Text size, in points.")]
        public int Size { get; set; } = 100;

        public Color ColorRGBA
        {
            get
            {
                // Maps percent onto 0–255, with zero or negative opacity giving 0. For example, 50
                // gives round(127.5) = 128 and 100 gives 255.
                var alpha = this.ColorOpacity <= 0 ? 0 : (int)System.Math.Round(((this.ColorOpacity / 100.0f) * 255.0f), 0);
                // Prefixes the hex alpha to Color without its leading '#'. For example, 50% with
                // #000000 gives #80000000, read as ARGB. {0:X} adds no padding, so an alpha under
                // 16 produces a single hex digit.
                return System.Drawing.ColorTranslator.FromHtml(string.Format("#{0:X}{1}", alpha, this.Color.Substring(1)));
            }
        }
    }
}
