using MFiles.VAF.Configuration;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.VAF.Config.DocumentApproval
{
    /// <summary>
    /// Configuration for two-dimensional point, expressed in points.
    /// </summary>
    [DataContract]
    public class PointConfig
    {
        /// <summary>
        /// Horizontal value of the point. 
        /// </summary>
        [DataMember(Name = "X", Order = 1)]
        [JsonConfIntegerEditor(
            Min = 0,
            DefaultValue = 10,
            IsRequired = false,
            HelpText = "X coordinate, expressed in points.")]
        public int X { get; set; } = 10;

        /// <summary>
        /// Vertical value of the point.
        /// </summary>
        [DataMember(Name = "Y", Order = 2, IsRequired = false)]
        [JsonConfIntegerEditor(
            Min = 0,
            DefaultValue = 10,
            IsRequired = false,
            HelpText = "Y coordinate, expressed in points.")]
        public int Y { get; set; } = 10;
    }
}
