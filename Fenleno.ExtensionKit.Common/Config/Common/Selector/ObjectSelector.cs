/*
 * Selects the M-Files object that an operation targets. The configuration is deserialized through
 * DataContract and edited through JsonConfEditor. Mode chooses a custom object found by a Filter
 * search with a timeout, the source object itself, or the objects reached from the source by a
 * reference expression. The vault-only overload can resolve only the custom-object mode, while the
 * ObjVerEx overloads handle all three modes. A null Mode throws ArgumentNullException, and an
 * undefined enum value throws ArgumentOutOfRangeException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Helpers;

namespace Fenleno.ExtensionKit.Common.Config.Common.Selector
{
    [DataContract]
    public class ObjectSelector
    {
        /// <summary>
        /// Mode is nullable so that a missing setting can be detected; null makes every Get method
        /// throw.
        /// </summary>
        [DataMember(Order = 1, Name = "Mode")]
        [JsonConfEditor(
        IsRequired = false,
        Label = "Mode",
        HelpText = "Object selection mode. \nCustomObject - select any custom object from vault. \nSource - select current source object. \nReference - select any reference of the source object."
        )]
        public Mode? Mode { get; set; }

        /// <summary>
        /// Read only in CustomObject mode, and the editor shows it only then. If it is null, that
        /// mode returns null instead of throwing.
        /// </summary>
        [DataMember(Order = 2, Name = "CustomObject")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Custom object",
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'Mode' && .value == 'CustomObject' } }",
            HelpText = "Conditions for finding custom object."
        )]
        public Filter CustomObject { get; set; }

        /// <summary>
        /// Read only in Reference mode, where it is passed with true to the reference expansion
        /// calls on the source object.
        /// </summary>
        [DataMember(Order = 3, Name = "ReferenceExpression")]
        [JsonConfEditor(
            Label = "Reference expression",
            TypeEditor = "placeholderText",
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'Mode' && .value == 'Reference' } }",
            HelpText = "Property reference expression."
        )]
        public string ReferenceExpression { get; set; }

        /// <summary>
        /// Read only in CustomObject mode and passed unchanged to FindOne or Find. The editor
        /// limits it to values of zero or more.
        /// </summary>
        [DataMember(Order = 4, Name = "SearchTimeout")]
        [JsonConfIntegerEditorAttribute(
            Label = "Search timeout (sec)",
            DefaultValue = 0,
            Min = 0,
            IsRequired = false,
            HelpText = "Search timeout applied to object search operation, expressed in seconds.",
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'Mode' && .value == 'CustomObject' } }"
        )]
        public int SearchTimeout { get; set; } = 0;

        #region public

        /// <summary>
        /// With no source object, only CustomObject mode can produce a result, so the other two
        /// modes throw ArgumentException.
        /// </summary>
        public ObjVerEx GetSelectedObject(Vault vault)
        {
            switch (this.Mode)
            {
                case Selector.Mode.CustomObject:
                    return CustomObject?.FindOne(vault, SearchTimeout);
                case Selector.Mode.SourceObject:
                    throw new ArgumentException("Source object mode cannot be used when no source object is available.", nameof(Mode));
                case Selector.Mode.Reference:
                    throw new ArgumentException("Reference mode cannot be used when no source object is available.", nameof(Mode));
                case null:
                    throw new ArgumentNullException(nameof(Mode), "Mode not set in configuration.");
                default:
                    throw new ArgumentOutOfRangeException(nameof(Mode), "Invalid mode set in configuration.");
            }
        }

        public ObjVerEx GetSelectedObject(ObjVerEx source)
        {
            switch (this.Mode)
            {
                case Selector.Mode.CustomObject:
                    // The vault comes from the source, so a null source passes a null vault to
                    // FindOne.
                    return CustomObject?.FindOne(source?.Vault, SearchTimeout);
                case Selector.Mode.SourceObject:
                    // Returns the source unchanged, even when it is null.
                    return source;
                case Selector.Mode.Reference:
                    // Single-object form of the expansion; a null source gives null.
                    return source?.ExpandReferenceTreesAsLookup(ReferenceExpression, true);
                case null:
                    throw new ArgumentNullException(nameof(Mode), "Mode not set in configuration.");
                default:
                    throw new ArgumentOutOfRangeException(nameof(Mode), "Invalid mode set in configuration.");
            }
        }

        /// <summary>
        /// Multi-object counterpart of GetSelectedObject(ObjVerEx), used by
        /// ObjectFileSelector.GetSelectedFilesFromMultipleObjects.
        /// </summary>
        public IEnumerable<ObjVerEx> GetSelectedObjects(ObjVerEx source)
        {
            switch (this.Mode)
            {
                case Selector.Mode.CustomObject:
                    return CustomObject?.Find(source?.Vault, SearchTimeout);
                case Selector.Mode.SourceObject:
                    // Always returns a one-element list, so a null source becomes a list that
                    // holds a null entry.
                    return new List<ObjVerEx>() { source };
                case Selector.Mode.Reference:
                    // Returns every object the expression reaches, or null when the source is
                    // null.
                    return source?.ExpandReferenceTree(ReferenceExpression, true);
                case null:
                    throw new ArgumentNullException(nameof(Mode), "Mode not set in configuration.");
                default:
                    throw new ArgumentOutOfRangeException(nameof(Mode), "Invalid mode set in configuration.");
            }
        }
        #endregion public
    }
}
