/*
 * Represents one entry in a rule's list of versioning actions. Type says which kind of action the
 * entry is, and only the one settings section for that kind is shown in the editor. ActionFactory
 * turns the entry into a runnable IVersioningAction by handing the matching section to that
 * action's constructor, so the other sections are ignored even if they hold data.
 */
using System;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFiles.VAF.Core;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.Versioning.Actions.Snapshot;
using Fenleno.ExtensionKit.VAF.Config.Versioning.Actions.VersionManipulation;
using Fenleno.ExtensionKit.VAF.Versioning.Actions;

namespace Fenleno.ExtensionKit.VAF.Config.Versioning
{
    /// <summary>
    /// NameMember labels each list entry in the editor with its action type.
    /// </summary>
    [DataContract(IsReference = false)]
    [JsonConfEditor(NameMember = "VersioningActionType")]
    public class VersioningActionConfig
    {

        #region Properties

        /// <summary>
        /// Nullable so an entry with no chosen type can be detected; ActionFactory throws
        /// ArgumentNullException for it.
        /// </summary>
        [DataMember(Name = "VersioningActionType", Order = 0)]
        [JsonConfEditor(
            IsRequired = true,
            Label = "Action type",
            HelpText = "Type of action to execute.\n " +
                       "SetVersion - Sets the specified version property on object. \n" +
                       "IncrementVersion - Increments the specified version property on object. \n" +
                       "DecrementVersion - Decrements the specified version property on object. \n" +
                       "ObjectSnapshot - Creates snapshot of current object and adds it in some collection. "
        )]
        public VersioningActionType? Type { get; set; }

        [DataMember(Name = "SetVersion", Order = 1)]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Version settings",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'VersioningActionType' && .value == 'SetVersion' }"
        )]
        public SetVersionActionConfig SetVersionAction { get; set; }

        [DataMember(Name = "IncrementVersion", Order = 1)]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Version settings",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'VersioningActionType' && .value == 'IncrementVersion' }"
        )]
        public IncrementVersionActionConfig IncrementVersionAction { get; set; }

        [DataMember(Name = "DecrementVersion", Order = 1)]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Version settings",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'VersioningActionType' && .value == 'DecrementVersion' }"
        )]
        public DecrementVersionActionConfig DecrementVersionAction { get; set; }

        /// <summary>
        /// The serialized key is TakeObjectSnapshot, while the ShowWhen test compares the type
        /// against ObjectSnapshot, the value Type holds for this kind.
        /// </summary>
        [DataMember(Name = "TakeObjectSnapshot", Order = 1)]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Snapshot settings",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'VersioningActionType' && .value == 'ObjectSnapshot' }"
        )]
        public ObjectSnapshotActionConfig ObjectSnapshotAction { get; set; }

        /// <summary>
        /// Builds a new action on every call; the matching section is passed as is, so a section
        /// absent from the configuration reaches the action constructor as null.
        /// </summary>
        public IVersioningAction ActionFactory()
        {
            switch (Type)
            {
                case VersioningActionType.SetVersion:
                    return new SetVersionAction(SetVersionAction);
                case VersioningActionType.IncrementVersion:
                    return new IncrementVersionAction(IncrementVersionAction);
                case VersioningActionType.DecrementVersion:
                    return new DecrementVersionAction(DecrementVersionAction);
                case VersioningActionType.ObjectSnapshot:
                    return new ObjectSnapshotAction(ObjectSnapshotAction);
                case null:
                    throw new ArgumentNullException(nameof(Type), "Versioning action type not set in configuration.");
                // Reached for a Type value outside the four known kinds, such as a number with no
                // enum name.
                default:
                    throw new ArgumentOutOfRangeException(nameof(Type), "Invalid versioning action type set in configuration.");
            }
        }

        #endregion

    }
}
