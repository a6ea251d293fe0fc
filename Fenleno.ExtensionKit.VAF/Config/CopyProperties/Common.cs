using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.VAF.ExternalConfiguration;

namespace Fenleno.ExtensionKit.VAF.Config.CopyProperties
{
#if CLIENT
    using System.Drawing.Design;
#endif

    #region Enums

    [DataContract]
    public enum CopyDirection
    {
        /// <summary>
        /// From source to target.
        /// </summary>
        [EnumMember]
        Direct,

        /// <summary>
        /// From target to source.
        /// </summary>
        [EnumMember]
        Indirect
    };

    public enum CopyMode
    {
        /// <summary>
        /// Copy values from source to target.
        /// </summary>
        FromSourceToTarget,

        /// <summary>
        /// Set properties on source object.
        /// </summary>
        OnSourceObject
    };

    public enum FindTargetsType
    {
        /// <summary>
        /// Specify target relation properties.
        /// </summary>
        ViaProperty,

        /// <summary>
        /// Specify vault search for targets.
        /// </summary>
        ViaSearch
    }
    #endregion Enums
}
