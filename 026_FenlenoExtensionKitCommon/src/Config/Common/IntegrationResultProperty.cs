using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common
{
    /// <summary>
    /// Base of the integration result property settings (IntegrationResultPropertyExt, SqlQueryResultProperty).
    /// It stands nowhere else in this first commit; written from its subclasses and callers.
    /// </summary>
    [DataContract]
    public partial class IntegrationResultProperty
    {
    }
}
