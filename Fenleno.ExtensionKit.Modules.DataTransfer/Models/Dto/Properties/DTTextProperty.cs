using MFiles.VAF.MultiserverMode;
using MFilesAPI;
using System;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Properties
{
  /// <summary>
  /// Text property of a data transfer object.
  /// </summary>
  public class DTTextProperty : DTProperty
  {
    private string textValue;

    #region constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="DTTextProperty"/> class.
    /// </summary>
    /// <param name="id">The id.</param>
    /// <param name="name">The name.</param>
    /// <param name="alias">The alias.</param>
    /// <param name="guid">The guid.</param>
    /// <param name="value">The value</param>
    public DTTextProperty(int id, string name, string alias, string guid, string value)
      : base(id, name, alias, guid)
    {
      this.TextValue = value;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DTTextProperty"/> class.
    /// </summary>
    /// <param name="def">The def.</param>
    /// <param name="property">The property.</param>
    public DTTextProperty(PropertyDefAdmin def, PropertyValue property = null)
      : base(def)
    {
      // Only string typed values are kept; any other value type leaves TextValue null.
      this.TextValue = property?.TypedValue?.Value as string;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DTTextProperty"/> class.
    /// </summary>
    /// <param name="def">The def.</param>
    /// <param name="value">The value to be converted.</param>
    /// <param name="valueType">Type of the value.</param>
    public DTTextProperty(PropertyDefAdmin def, object value, DTDataType valueType) : base(def)
    {
      // A null value leaves TextValue null, which ToMFilesProperty writes as an empty typed value.
      if (value == null)
      {
        return;
      }

      switch (valueType)
      { 
        case DTDataType.Text:
        case DTDataType.MultilineText:
          // For text types a non-string value becomes null through the as cast instead of being
          // converted with ToString.
          this.TextValue = value as string;
          break;
        default:
          // Other source types are written as their ToString text, so the format depends on that
          // type's ToString.
          this.TextValue = value.ToString();
          break;
      }
    }

    #endregion constructors

    #region public methods: overridden
    /// <summary>
    /// Gets the type of the data.
    /// </summary>
    /// <value>The type of the data.</value>
    public override DTDataType DataType => DTDataType.Text;

    /// <summary>
    /// Gets the dt value.
    /// </summary>
    /// <value>The value.</value>
    public override object Value
    {
      get
      {
        return this.TextValue;
      }
    }

    /// <summary>
    /// Gets or sets the dt text value.
    /// </summary>
    /// <value>The value.</value>
    public string TextValue { get => textValue; set => textValue = value; }

    /// <summary>
    /// To the m files property.
    /// </summary>
    /// <param name="vault">The vault.</param>
    public override PropertyValue ToMFilesProperty(Vault vault)
    {
      // Null, empty and whitespace-only text is all written as an empty value of the text data
      // type, so blank strings are not kept.
      return new PropertyValue
      {
        PropertyDef = this.Id,
        TypedValue = string.IsNullOrWhiteSpace(this.TextValue) ? TypedValueCreate.CreateEmptyTypedValue(this.DataType.ToMFDataType()) : TextValue.ConvertTo(targetType: this.DataType.ToMFDataType(), vault: vault),
      };
    }

    #endregion // public methods: overridden
  }
}
