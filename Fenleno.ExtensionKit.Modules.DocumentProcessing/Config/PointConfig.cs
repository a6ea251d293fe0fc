/*
 * Holds an integer X/Y pair in points, each defaulting to 10 and limited by the editor to zero or
 * more.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config
{
    [DataContractAttribute()]
    public class PointConfig
    {
        /// <summary>
        /// Min = 0 is applied by the editor only; assigning a negative value in code is still
        /// accepted by the setter.
        /// </summary>
        [DataMemberAttribute(Order = 1, Name = "X")]
        [JsonConfIntegerEditor( 
            Min = 0, 
            DefaultValue = 10,
            IsRequired = false,
            HelpText = "X coordinate, expressed in points.")]
        public int X { get; set; } = 10;

        [DataMemberAttribute(Order = 2, Name = "Y", IsRequired = false)]
        [JsonConfIntegerEditor( 
            Min = 0, 
            DefaultValue = 10,
            IsRequired = false,
            HelpText = "Y coordinate, expressed in points.")]
        public int Y { get; set; } = 10;
    }
}
