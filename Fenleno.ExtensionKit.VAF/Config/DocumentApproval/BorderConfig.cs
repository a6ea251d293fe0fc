using MFiles.VAF.Configuration;
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Config.DocumentApproval
{
    /// <summary>
    /// Configuration for border properties.
    /// </summary>
    [DataContract]
    public class BorderConfig
    {
        /// <summary>
        /// Border opacity, expressed as a percentage [0-100].
        /// </summary>
        [DataMember(Name = "BorderOpacity", Order = 1, IsRequired = false)]
        [JsonConfIntegerEditor(
            Label = "Border opacity",
            HelpText = "Opacity of the border.  Value of 100 will render non transparent border, and 0 will result in transparent border.",
            Min = 0,
            Max = 100,
            DefaultValue = 100
        )]
        public int BorderOpacity { get; set; } = 100;

        /// <summary>
        /// Border color, html notation (#hex).
        /// </summary>
        [DataMember(Name = "BorderColor", Order = 2, IsRequired = false)]
        [JsonConfEditor(
            Label = "Border color",
            HelpText = "Color of the border. Black by default.",
            TypeEditor = "color",
            DefaultValue = "#000000",
            ClearOnCopy = false
        )]
        public string BorderColor { get; set; } = "#000000";

        /// <summary>
        /// Distance from the edge of the text to the edge of the border.
        /// </summary>
        [DataMember(Name = "BorderOffset", Order = 3, IsRequired = false)]
        [JsonConfIntegerEditor(
            Label = "Border offset",
            HelpText = "Pixels from edge of the text to edge of the border.",
            Min = 0,
            Max = 50,
            DefaultValue = 10
        )]
        public int BorderOffset { get; set; } = 10;

        /// <summary>
        /// Border color and opacity settings, as RGBA color.
        /// </summary>
        public Color ColorRGBA
        {
            // Opacity 0-100 is scaled to an alpha byte 0-255; for example 50 gives round(127.5) =
            // 128 and 100 gives 255.
            get
            {
                // Stays 0 when opacity is zero or negative, so a negative value never yields a
                // negative alpha.
                int alpha = 0;
                if (BorderOpacity > 0)
                {
                    alpha = (int)Math.Round((BorderOpacity / 100.0f) * 255, 0);
                }

                // The alpha is written as hex in front of the colour digits after '#', giving
                // #AARRGGBB; 128 with "#FF0000" becomes "#80FF0000". BorderColor must start with
                // one character before the six colour digits, since Substring(1) drops it.
                return ColorTranslator.FromHtml(
                    string.Format("#{0:X}{1}", alpha, BorderColor.Substring(1))
                );
            }
        }


    }
}
