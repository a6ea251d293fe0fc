/*
 * Defines the e-mail attachment setting, which reuses the inherited object file selector
 * unchanged.
 */
using MFiles.VAF.Configuration;

using Fenleno.ExtensionKit.VAF.Common;
using Fenleno.ExtensionKit.VAF.Config.Common.Selector;

namespace Fenleno.ExtensionKit.VAF.Config.Email
{
  [System.Runtime.Serialization.DataContractAttribute()]
  public class Attachment : ObjectFileSelector
  {
  }


}
