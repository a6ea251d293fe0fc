/*
 * Holds one configured versioning action: a type selector plus four settings blocks, of which the
 * editor shows only the block whose ShowWhen matches the selected type. ActionFactory turns the
 * selector into a runnable IVersioningAction and passes it only the matching block; the other
 * blocks are ignored even if they are filled in. The module calls ActionFactory once per
 * configured action each time a rule runs, so a new action object is built on every execution.
 */
using System;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Versioning;
using Fenleno.ExtensionKit.Common.Config.Versioning.Actions.Snapshot;
using Fenleno.ExtensionKit.Common.Config.Versioning.Actions.VersionManipulation;
using Fenleno.ExtensionKit.Modules.Versioning.Actions;

namespace Fenleno.ExtensionKit.Modules.Versioning.Config
{
    /// <summary>
    /// Versioning action configuration.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = "VersioningActionType")]
    public class VersioningActionConfig
    {
        /// <summary>
        /// Versioning action type.
        /// </summary>
        [DataMember(Order = 0, Name = "VersioningActionType")]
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

        /// <summary>
        /// Action settings
        /// </summary>
        [DataMember(Order = 1, Name = "SetVersion")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Version settings",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'VersioningActionType' && .value == 'SetVersion' }")]
        public SetVersionActionConfig SetVersionAction { get; set; }

        /// <summary>
        /// Action settings
        /// </summary>
        [DataMember(Order = 1, Name = "IncrementVersion")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Version settings",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'VersioningActionType' && .value == 'IncrementVersion' }")]
        public IncrementVersionActionConfig IncrementVersionAction { get; set; }

        /// <summary>
        /// Action settings
        /// </summary>
        [DataMember(Order = 1, Name = "DecrementVersion")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Version settings",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'VersioningActionType' && .value == 'DecrementVersion' }")]
        public DecrementVersionActionConfig DecrementVersionAction { get; set; }

        /// <summary>
        /// Action settings
        /// </summary>
        [DataMember(Order = 1, Name = "TakeObjectSnapshot")]
        [JsonConfEditor(
            IsRequired = false,
            Label = "Snapshot settings",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'VersioningActionType' && .value == 'ObjectSnapshot' }")]
        public ObjectSnapshotActionConfig ObjectSnapshotAction { get; set; }

        /// <summary>
        /// Constructs the instance of the <see cref="IVersioningAction"/> and returns it.
        /// </summary>
        public IVersioningAction ActionFactory()
        {
            // Type is nullable, so a selector left unset in the configuration reaches the null
            // case below instead of taking the enum's default value.
            switch (Type)
            {
                // The settings block is passed as stored, so if the editor left it empty the
                // constructor receives null. For example, Type IncrementVersion with
                // IncrementVersionAction filled in yields an IncrementVersionAction wrapping that
                // block, whatever the other three blocks hold.
                case VersioningActionType.SetVersion:
                    return new SetVersionAction(SetVersionAction);
                case VersioningActionType.IncrementVersion:
                    return new IncrementVersionAction(IncrementVersionAction);
                case VersioningActionType.DecrementVersion:
                    return new DecrementVersionAction(DecrementVersionAction);
                case VersioningActionType.ObjectSnapshot:
                    return new ObjectSnapshotAction(ObjectSnapshotAction);

                // A missing type throws instead of returning null, so the exception propagates out
                // of the module's ExecuteVersioningAction rather than being skipped the way a null
                // action config is.
                case null:
                    throw new ArgumentNullException(nameof(Type), "Versioning action type not set in configuration.");
                // Reached by any VersioningActionType value other than the four handled above, for
                // example a number cast to the enum.
                default:
                    throw new ArgumentOutOfRangeException(nameof(Type), "Invalid versioning action type set in configuration.");
            }
        }
    }
}
