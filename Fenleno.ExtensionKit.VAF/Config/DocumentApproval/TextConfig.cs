using MFiles.VAF.Configuration;
using System;
using System.Drawing;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Config.DocumentApproval
{
    /// <summary>
    /// Configuration for signature in the form of text.
    /// </summary>
    [DataContract]
    public class TextConfig
    {
        /// <summary>
        /// Text signature.
        /// </summary>
        [DataMember(Name = "Text", Order = 2)]
        [MultilineTextEditor(
            DefaultValue = "",
            TypeEditor = "placeholderText",
            IsRequired = false)]
        public string Text { get; set; } = "";

        /// <summary>
        /// Color of the signature.
        /// </summary>
        [DataMember(Name = "Color", Order = 4)]
        [JsonConfEditor(
            TypeEditor = "color",
            DefaultValue = "#000000",
            IsRequired = false,
            HelpText = "Text color. Black by default."
            )]
        public string Colour { get; set; } = "#000000";

        /// <summary>
        /// Opacity of the text.
        /// </summary>
        [DataMember(Name = "Opacity", Order = 5)]
        [JsonConfIntegerEditor(
            Min = 0,
            Max = 100,
            DefaultValue = 100,
            IsRequired = false,
            HelpText = "Setting this value to 100 will render non transparent text, and 0 will result in transparent text.")]
        public int ColourOpacity { get; set; } = 100;

        /// <summary>
        /// Size of the text, in points.
        /// </summary>
        [DataMember(Name = "Size", Order = 6)]
        [JsonConfIntegerEditor(
            Min = 1,
            DefaultValue = 12,
            IsRequired = false,
            HelpText = "Font size, expressed in points.")]
        public int Size { get; set; } = 12;

        /// <summary>
        /// Text color and opacity settings, as RGBA color.
        /// </summary>
        public Color ColorRGBA
        {
            get
            {
                int alpha = 0;
                // Zero or negative opacity leaves alpha at 0, so the text is fully transparent.
                if (ColourOpacity > 0)
                {
                    // Scales 0-100 to 0-255; 40 gives round(102) = 102 (0x66) and 100 gives 255
                    // (0xFF).
                    alpha = (int)Math.Round((ColourOpacity / 100.0f) * 255, 0);
                }

                // Builds #AARRGGBB by putting the alpha hex before the colour digits, for example
                // 255 with "#000000" gives "#FF000000". Colour must keep its leading '#', which
                // Substring(1) strips.
                return ColorTranslator.FromHtml(
                    string.Format("#{0:X}{1}", alpha, Colour.Substring(1))
                );
            }
        }
    }
}
