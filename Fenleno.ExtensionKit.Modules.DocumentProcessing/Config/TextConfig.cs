/*
 * Holds the text content and styling of a signature: the text itself, its colour, its opacity and
 * its size. ColorRGBA merges the opacity and the hex colour into one ARGB Color.
 */
using MFiles.VAF.Configuration;
using System;
using System.Drawing;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config
{
    [DataContract]
    public class TextConfig
    {
        [DataMember(Order = 2, Name = "Text")]
        [MultilineTextEditor(DefaultValue = "", TypeEditor = "placeholderText", IsRequired = false)]
        public string Text { get; set; } = "";

        [DataMember(Order = 4, Name = "Color")]
        [JsonConfEditor(TypeEditor = "color", DefaultValue = "#000000", IsRequired = false, HelpText = "Text color. Black by default.")]
        public string Colour { get; set; } = "#000000";

        /// <summary>
        /// The editor limits this to 0–100; ColorRGBA scales it to an alpha byte from 0 to 255.
        /// </summary>
        [DataMember(Order = 5, Name = "Opacity")]
        [JsonConfIntegerEditor(Min = 0, Max = 100, DefaultValue = 100, IsRequired = false, HelpText = "Setting this value to 100 will render non transparent text, and 0 will result in transparent text.")]
        public int ColourOpacity { get; set; } = 100;

        /// <summary>
        /// The editor enforces at least 1 point.
        /// </summary>
        [DataMember(Order = 6, Name = "Size")]
        [JsonConfIntegerEditor(Min = 1, DefaultValue = 12, IsRequired = false, HelpText = "Font size, expressed in points.")]
        public int Size { get; set; } = 12;

        /// <summary>
        /// Colour must be non-null and start with "#", because the first character is dropped.
        /// Opacity 100 gives alpha 255 (FF); opacity 50 gives 127.5, which Math.Round rounds to
        /// even, 128 (80). Values of 0 or below give 00. With black, opacity 50 produces
        /// "#80000000".
        /// </summary>
        public Color ColorRGBA => ColorTranslator.FromHtml(string.Format("#{0:X2}{1}", ColourOpacity > 0 ? (int)Math.Round(ColourOpacity / 100f * 255f, 0) : 0, Colour.Substring(1)));
    }
}
