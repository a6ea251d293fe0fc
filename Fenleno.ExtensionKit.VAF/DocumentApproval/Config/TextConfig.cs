/*
 * Holds a text block's content, colour, opacity and size, and folds colour and opacity into one
 * ARGB Color.
 */
using MFiles.VAF.Configuration;
using System;
using System.Drawing;
using System.Runtime.Serialization;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Config
{
    [DataContract]
    public class TextConfig
    {
        private string text = "";

        [DataMember(Name = "Text", Order = 2, IsRequired = false)]
        [MultilineTextEditor(DefaultValue = "", TypeEditor = "placeholderText", ClearOnCopy = false)]
        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        private string colour = "#000000";

        [DataMember(Name = "Color", Order = 4, IsRequired = false)]
        [JsonConfEditor(TypeEditor = "color", DefaultValue = "#000000", ClearOnCopy = false)]
        public string Colour
        {
            get { return colour; }
            set { colour = value; }
        }

        /// <summary>
        /// A percentage from 0 to 100 in the editor, which ColorRGBA turns into an alpha byte.
        /// </summary>
        private int colourOpacity = 100;

        [DataMember(Name = "Opacity", Order = 5, IsRequired = false)]
        [JsonConfIntegerEditor(Min = 0, Max = 100, DefaultValue = 100, ClearOnCopy = false)]
        public int ColourOpacity
        {
            get { return colourOpacity; }
            set { colourOpacity = value; }
        }

        private int size = 12;

        [DataMember(Name = "Size", Order = 6, IsRequired = false)]
        [JsonConfIntegerEditor(Min = 1, DefaultValue = 12, ClearOnCopy = false)]
        public int Size
        {
            get { return size; }
            set { size = value; }
        }

        /// <summary>
        /// Scales opacity to 0–255 with Math.Round, then writes the alpha as hex before Colour
        /// minus its first character, so Colour must be in '#RRGGBB' form. For example, opacity 50
        /// gives 127.5, which rounds to 128 (hex 80), so '#000000' becomes '#80000000', black at
        /// alpha 128. Opacity 100 gives FF.
        /// </summary>
        public Color ColorRGBA
        {
            get
            {
                int a = ColourOpacity > 0 ? (int)(Math.Round((ColourOpacity / 100f * 255f), 0)) : 0;

                return ColorTranslator.FromHtml(string.Format("#{0:X}{1}",a, Colour.Substring(1)));
            }
        }


    }
}
