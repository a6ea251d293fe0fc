using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common
{
    /// <summary>
    /// Base of the integration result property settings (IntegrationResultPropertyExt, SqlQueryResultProperty).
    /// </summary>
    [DataContract]
    public partial class IntegrationResultProperty
    {
    }
}
