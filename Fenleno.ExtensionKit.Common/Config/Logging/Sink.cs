/*
 * Holds a serializable on/off setting for a log destination, shown in the configuration editor
 * with a help text and a default of true. Two sinks count as equal, and hash alike, exactly when
 * their Enabled values match, and the == and != operators follow that same rule.
 */
using MFiles.VAF.Configuration;
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Logging
{
  [DataContract]
  public class Sink : IEquatable<Sink>
  {
    /// <summary>
    /// Starts true, matching the editor's DefaultValue.
    /// </summary>
    private bool _enabled = true;

    /// <summary>
    /// Whether this sink is enabled.
    /// </summary>
    [DataMember(Order = 0, Name = "Enabled")]
    [JsonConfEditor(
      DefaultValue = true,
      HelpText = "Specifies whether logs are sent to specified destination.")]
    public virtual bool Enabled
    {
      get => _enabled;
      set => _enabled = value;
    }

    #region equals/comparators

    /// <inheritdoc />
    public override bool Equals(object obj)
    {
      return Equals(obj as Sink);
    }

    /// <inheritdoc />
    public bool Equals(Sink other)
    {
      // A null other gives false, and only Enabled is compared, so sinks of different subclasses
      // with the same flag are equal.
      return other != null &&
             Enabled == other.Enabled;
    }


    /// <inheritdoc />
    public override int GetHashCode()
    {
      // The hash depends only on Enabled, keeping it consistent with Equals.
      return -1711725586 + Enabled.GetHashCode();
    }

    /// <inheritdoc />
    public static bool operator ==(Sink left, Sink right)
    {
      // The default comparer makes two nulls equal and one null unequal, and otherwise calls
      // Equals(Sink).
      return System.Collections.Generic.EqualityComparer<Sink>.Default.Equals(left, right);
    }

    /// <inheritdoc />
    public static bool operator !=(Sink left, Sink right)
    {
      return !(left == right);
    }

    #endregion equals/comparators
  }
}
