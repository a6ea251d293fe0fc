/*
 * Describes one watermark: placeholder-capable text, the pages it goes on, colour, opacity and
 * size. ColorRGBA combines colour and opacity into an ARGB Color the same way TextConfig does.
 * Editor lists label each entry by its Text.
 */
using MFiles.VAF.Configuration;
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.VAF.Helpers.Extensions;
using static Fenleno.ExtensionKit.VAF.DocumentApproval.Helpers.PdfHelpers;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Config
{
    [DataContract]
    [JsonConfEditor(NameMember = "Text")]
    public class WatermarkConfig
    {
        private string text = "";

        [DataMember(Name = "Text", Order = 1, IsRequired = false)]
        [JsonConfEditor(Label = "Text", TypeEditor = "placeholderText", DefaultValue = "", ClearOnCopy = false)]
        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        /// <summary>
        /// Has no DataMember attribute, so it is neither written to nor read from the serialized
        /// configuration.
        /// </summary>
        public int MyProperty { get; set; }

        /// <summary>
        /// Has no initializer, so the enum's default applies until a value is set, while the editor
        /// proposes PageFilter.All. It is serialized as AddToPages although the property is named
        /// OnPages.
        /// </summary>
        private PageFilter addToPages;
        [DataMember(Name = "AddToPages", Order = 2, IsRequired = false)]
        [JsonConfEditor(Label = "On pages", DefaultValue = PageFilter.All, ClearOnCopy = false)]
        public PageFilter OnPages
        {
            get { return addToPages; }
            set { addToPages = value; }
        }

        private string colour = "#000000";
        [DataMember(Name = "TextColor", Order = 3, IsRequired = false)]
        [JsonConfEditor(Label = "Colour", TypeEditor = "color", DefaultValue = "#000000", ClearOnCopy = false)]
        public string Colour
        {
            get { return colour; }
            set { colour = value; }
        }

        /// <summary>
        /// Defaults to 50 percent, half transparent, unlike TextConfig's 100.
        /// </summary>
        private int colourOpacity = 50;

        [DataMember(Name = "TextColorOpacity", Order = 4, IsRequired = false)]
        [JsonConfIntegerEditor(Label = "Colour opacity", Min = 0, Max = 100, DefaultValue = 50, ClearOnCopy = false)]
        public int ColourOpacity
        {
            get { return colourOpacity; }
            set { colourOpacity = value; }
        }

        private int size = 100;
        [DataMember(Name = "TextSize", Order = 5, IsRequired = false)]
        [JsonConfIntegerEditor(Label = "Size", Min = 1, DefaultValue = 100, ClearOnCopy = false)]
        public int Size
        {
            get { return size; }
            set { size = value; }
        }

        /// <summary>
        /// With the default opacity of 50, alpha is round(127.5) = 128, hex 80, so the default
        /// '#000000' becomes '#80000000'.
        /// </summary>
        public Color ColorRGBA
        {
            get
            {
                int a = ColourOpacity > 0 ? (int)(Math.Round((ColourOpacity / 100f * 255f), 0)) : 0;

                return ColorTranslator.FromHtml(string.Format("#{0:X}{1}", a, Colour.Substring(1)));
            }
        }

    }
}
