/*
 * Pairs an anchor, defaulting to BottomRight, with an X/Y offset in points; both are serialized
 * for the configuration editor.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config
{
    [DataContractAttribute()]
    public class LocationConfig
    {
        [DataMemberAttribute(Order = 1, Name = "Anchor", IsRequired = false)]
        [JsonConfEditor( ClearOnCopy = false, DefaultValue = Anchor.BottomRight)]
        public Anchor Anchor { get; set; } = Anchor.BottomRight;

        /// <summary>
        /// The offset is initialized to a new PointConfig, so by default it is not null and sits 10
        /// by 10 points from the anchor.
        /// </summary>
        [DataMemberAttribute(Order = 2, Name = "Offset")]
        [JsonConfEditor(IsRequired = false, HelpText = "Offset, in points.")]
        public PointConfig Offset { get; set; } = new PointConfig();
    }
}
