using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Selector;

namespace Fenleno.ExtensionKit.Common.Email.Config
{
    /// <summary>
    /// Attachment configuration class
    /// </summary>
    [DataContract]
    public class Attachment : ObjectFileSelector
    {
    }
}
