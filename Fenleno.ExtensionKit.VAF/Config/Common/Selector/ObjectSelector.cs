using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFiles.VAF.Common;
using MFilesAPI;

namespace Fenleno.ExtensionKit.VAF.Config.Common.Selector
{
    /// <summary>
    /// Configuration method for object selection.
    /// </summary>
    [DataContract]
    public class ObjectSelector
    {
        /// <summary>
        /// Object selection mode to select a custom object, the source object or a reference on the source object.
        /// </summary>
        [DataMember(Order = 1, Name = "Mode")]
        [JsonConfEditor(IsRequired = false, Label = "Mode", HelpText =
            "Object selection mode. " +
            "\nCustomObject - select any custom object from vault. " +
            "\nSource - select current source object. " +
            "\nReference - select any reference of the source object.")]
        public Mode? Mode { get; set; }

        /// <summary>
        /// Filter to find custom object.
        /// </summary>
        [DataMember(Order = 2, Name = "CustomObject")]
        [JsonConfEditor(IsRequired = false, Label = "Custom object", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'Mode' && .value == 'CustomObject' } }",
            HelpText = "Conditions for finding custom object.")]
        public Filter CustomObject { get; set; }

        /// <summary>
        /// Reference property expression to select reference object with property tree selector.
        /// </summary>
        [DataMember(Order = 3, Name = "ReferenceExpression")]
        [JsonConfEditor(Label = "Reference expression", TypeEditor = "placeholderText", IsRequired = false, Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'Mode' && .value == 'Reference' } }",
            HelpText = "Property reference expression.")]
        public string ReferenceExpression { get; set; }

        /// <summary>
        /// Gets the selected object.
        /// </summary>
        /// <param name="vault">Vault object.</param>
        /// <param name="timeoutInSeconds">Timeout in seconds.</param>
        /// <returns>The object version or <c>null</c> if the object was not found.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">Invalid mode set in configuration.</exception>
        /// <exception cref="System.ArgumentException">Source object mode cannot be used when no source object is available.</exception>
        /// <exception cref="System.ArgumentNullException">Mode not set in configuration.</exception>
        public ObjVerEx GetSelectedObject(Vault vault, int timeoutInSeconds)
        {
            // A null Mode is a configuration error and always throws rather than falling back to a
            // default mode.
            if (Mode.HasValue)
            {
                switch (Mode.Value)
                {
                    case Mode.CustomObject:
                        // A missing CustomObject filter returns null, the same as a filter that
                        // finds nothing.
                        return CustomObject?.FindOne(vault, timeoutInSeconds);
                    case Mode.SourceObject:
                        // With only a vault there is no current object to return, so this overload
                        // rejects SourceObject mode.
                        throw new System.ArgumentException("Source object mode cannot be used when no source object is available.", nameof(Mode));
                    case Mode.Reference:
                        // Reference mode needs a source object to expand from, so it is rejected
                        // here as well.
                        throw new System.ArgumentException("Reference mode cannot be used when no source object is available.", nameof(Mode));
                    default:
                        // Reached only for numeric values outside the defined enum members, for
                        // example from a hand-edited configuration.
                        throw new System.ArgumentOutOfRangeException(nameof(Mode), "Invalid mode set in configuration.");
                }
            }
            else
            {
                throw new System.ArgumentNullException(nameof(Mode), "Mode not set in configuration.");
            }
        }

        /// <summary>
        /// Gets the selected object based on the provided source object.
        /// </summary>
        /// <param name="source">Source object.</param>
        /// <param name="timeoutInSeconds">Timeout in seconds.</param>
        /// <returns>The object version or <c>null</c> if another object is not found.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">Invalid mode set in configuration.</exception>
        /// <exception cref="System.ArgumentNullException">Mode not set in configuration.</exception>
        public ObjVerEx GetSelectedObject(ObjVerEx source, int timeoutInSeconds)
        {

            if (Mode.HasValue)
            {
                switch (Mode.Value)
                {
                    case Mode.CustomObject:
                        // The vault comes from the source, so a null source passes a null vault to
                        // FindOne; this mode does not otherwise depend on the source.
                        return CustomObject?.FindOne(source?.Vault, timeoutInSeconds);
                    case Mode.SourceObject:
                        // May return null when source is null, since no check is made in this
                        // mode.
                        return source;
                    case Mode.Reference:
                        // A null source gives null instead of an exception; the expression is
                        // evaluated against the source's property tree and the result treated as a
                        // lookup.
                        return source == null ? null : source.ExpandReferenceTreesAsLookup(this.ReferenceExpression, true);
                    default:
                        throw new System.ArgumentOutOfRangeException(nameof(Mode), "Invalid mode set in configuration.");
                }
            }
            else
            {
                throw new System.ArgumentNullException(nameof(Mode), "Mode not set in configuration.");
            }
        }
    }
}
