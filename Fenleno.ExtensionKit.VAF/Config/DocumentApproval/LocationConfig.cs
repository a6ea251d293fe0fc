using MFiles.VAF.Configuration;
using System.Linq;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Config.DocumentApproval
{
    /// <summary>
    /// Configuration for placing signature on the document.
    /// </summary>
    [DataContract]
    public class LocationConfig
    {
        /// <summary>
        /// Signature anchor on the page.
        /// </summary>
        [DataMember(Name = "Anchor", Order = 1, IsRequired = false)]
        [JsonConfEditor(
            DefaultValue = Anchor.BottomRight,
            ClearOnCopy = false
            )]
        public Anchor Anchor { get; set; } = Anchor.BottomRight;

        /// <summary>
        /// Offset from page anchor, expressed in points.
        /// </summary>
        [DataMember(Name = "Offset", Order = 2)]
        [JsonConfEditor(
            IsRequired = false,
            HelpText = "Offset, in points."
            )]
        public PointConfig Offset { get; set; } = new PointConfig();
    }
}
