/*
 * Serializable X/Y pair, each defaulting to 10. The editor rejects values below 1, but the setters
 * do no checking of their own.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;


namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Config
{
    [DataContract]
    public class PointConfig
    {
        private int x = 10;

        [DataMember(Name = "X", Order = 1, IsRequired = false)]
        [JsonConfIntegerEditor(Min = 1, DefaultValue = 10, ClearOnCopy = false)]
        public int X
        {
            get { return x; }
            set { x = value; }
        }

        private int y = 10;

        [DataMember(Name = "Y", Order = 2, IsRequired = false)]
        [JsonConfIntegerEditor(Min = 1, DefaultValue = 10, ClearOnCopy = false)]
        public int Y
        {
            get { return y; }
            set { y = value; }
        }

    }
}
