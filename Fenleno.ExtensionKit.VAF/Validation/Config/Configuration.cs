/*
 * Holds the validation module's rule list. The class adds no state of its own and only re-declares
 * the inherited Rules property to attach its editor and serialization attributes.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Common;

namespace Fenleno.ExtensionKit.VAF.Validation.Config
{
  /// <summary>
  /// Configuration class with metadata
  /// </summary>
  [DataContract]
  public class Configuration
    : RuleBasedModuleConfig<ObjectValidationRule>
  {
    /// <summary>
    /// The getter and setter pass straight through to the base class, which keeps the actual rule
    /// collection.
    /// </summary>
    [JsonConfEditor
    (
      IsRequired = false,
      ChildName = "ObjectValidationRule",
      Label = "Rule"
    )]
    [DataMember(Order = 2, Name = "Rules")]
    public override IEnumerable<ObjectValidationRule> Rules { get => base.Rules; set => base.Rules = value; }
  }
}
