/*
 * Declares the e-mail attachment configuration type, which adds no members and takes all of its
 * file selection settings from ObjectFileSelector.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.Selector;
using Fenleno.ExtensionKit.Common.Placeholders;

namespace Fenleno.ExtensionKit.Common.Email.Config
{
    [DataContract]
    public class Attachment : ObjectFileSelector
    {
    }
}
