using System;
using System.Linq;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using System.Runtime.Serialization;
using MFiles.VAF.Extensions;
using Fenleno.ExtensionKit.VAF.Common.Config;

namespace Fenleno.ExtensionKit.VAF.Validation.Config
{
  /** Class that encapsulates rule definition */
  [DataContract]
  [JsonConfEditor(NameMember = "Name")]  
  public class PropertyValidationRule
    : Fenleno.ExtensionKit.VAF.Common.Config.Rule
  {

    /// <summary>
    /// Whether to get property to validate from source or from vault search query.
    /// </summary>
    [JsonConfEditor(
      DefaultValue = ValueFrom.Source,
      HelpText = "Whether to get property to validate from trigger source or from vault search.",
      Hidden = true,
      IsRequired = false,
      Label = "Value from",
      ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }"
      )]
    [DataMember(Order = 6, Name = "ValueFrom")]
    public ValueFrom ValueFrom
    {
      // The editor hides this field unless the parent's ConfigurationMode is 'Advanced'.
      get { return _valueFrom; }
      set { _valueFrom = value; }
    }
    /// <summary>
    /// With no assignment, the field holds the enum's default value.
    /// </summary>
    private ValueFrom _valueFrom;

    /// <summary>
    /// Used when property is not placed directly on source, but on some referenced object.
    /// Enter property expression from source to goal property (i.e. "Order Type->Order Number").
    /// </summary>
    [JsonConfEditor(
      HelpText = "Use when property to validate is not located directly on selected source, but on some referenced object. Enter property expression pointing from trigger source/vault search to some other object that has property to validate.",
      Hidden = true,
      IsRequired = false,
      Label = "Referenced object",
      ShowWhen = ".parent._children{.key == 'ConfigurationMode' && .value == 'Advanced' }",
      TypeEditor = "placeholderText"
      )]
    [DataMember(Order = 7)]
    public string Object
    {
      get { return _object; }
      set { _object = value; }
    }
    /// <summary>
    /// Null or whitespace means the property is read from the source itself.
    /// </summary>
    private string _object = null;

    /// <summary>
    /// Condition on property.
    /// </summary>
    [JsonConfEditor(
      HelpText = "Property and the condition it must satisfy.",
      IsRequired = true,
      Label = "Property condition"      
      )]
    [DataMember(Order = 8, Name = "PropertyCondition")]
    public PropertyCondition PropertyCondition
    {
      get { return _propertyCondition; }
      set { _propertyCondition = value; }
    }
    /// <summary>
    /// This is required in the editor, but it has no initializer, so it is null until assigned.
    /// </summary>
    private PropertyCondition _propertyCondition;
    
    /// <summary>
    /// Get object which contains property to validate - either source or what is pointed by <see cref="Object"/>.
    /// </summary>
    /// <param name="source">Trigger source to start with.</param>
    /// <returns>ObjVerEx which contains property to validate. Can return null if not found.</returns>
    public ObjVerEx FetchObjectToValidatePropertyOn(ObjVerEx source)
    {
      // A null source is an error, not a "not found" result.
      if (source == null)
        throw new Exception("Unable to fetch object for validation.");
      
      if (string.IsNullOrWhiteSpace(this.Object))
        return source;
      else
      {
        // Only the first object reached through the expression is used; the result is null when
        // the expression resolves to nothing.
        var objectToValidate = source.ExpandReferenceTree(this.Object, true)?.FirstOrDefault();
        return objectToValidate;
      }
    }

  }
}
