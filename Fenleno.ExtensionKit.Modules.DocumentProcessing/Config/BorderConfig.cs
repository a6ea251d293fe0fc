/*
 * Describes a text border by opacity, HTML color and offset in pixels. It combines opacity and
 * color into one System.Drawing color with an alpha channel.
 */
using MFiles.VAF.Configuration;
using System;
using System.Drawing;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config
{
    [DataContract]
    public class BorderConfig
    {
        [DataMember(Order = 1, Name = "BorderOpacity", IsRequired = false)]
        [JsonConfIntegerEditor(Label = "Border opacity", HelpText = "Opacity of the border.  " +
            "Value of 100 will render non transparent border, and 0 will result in transparent border.",
            Min = 0, Max = 100, DefaultValue = 100)]
        public int BorderOpacity { get; set; } = 100;

        [DataMember(Order = 2, Name = "BorderColor", IsRequired = false)]
        [JsonConfEditor(Label = "Border color", HelpText = "Color of the border. Black by default.",
            TypeEditor = "color", DefaultValue = "#000000", ClearOnCopy = false)]
        public string BorderColor { get; set; } = "#000000";

        [DataMember(Order = 3, Name = "BorderOffset", IsRequired = false)]
        [JsonConfIntegerEditor(Label = "Border offset", HelpText = "Pixels from edge of the text to edge of the border.",
            Min = 0, Max = 50, DefaultValue = 10)]
        public int BorderOffset { get; set; } = 10;

        /// <summary>
        /// Scales opacity from 0–100 to an alpha value and prefixes it, as hex, to the color digits
        /// after the first character. Opacity 100 gives 255, "FF", so "#000000" becomes
        /// "#FF000000". Opacity 50 gives 127.5, rounded to 128, "80". BorderColor must start with a
        /// one-character prefix such as '#'.
        /// </summary>
        public Color ColorRGBA => ColorTranslator.FromHtml(
            $"#{(BorderOpacity > 0 ? (int)Math.Round(BorderOpacity / 100F * 255, 0) : 0):X}{BorderColor.Substring(1)}");
    }
}
