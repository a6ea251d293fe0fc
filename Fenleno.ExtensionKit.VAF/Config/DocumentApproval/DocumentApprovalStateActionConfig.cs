/*
 * Holds one document approval state action: a nullable action type plus a separate settings object
 * for each of six action kinds. Every settings section is hidden in the configuration editor and
 * is shown only when the sibling Action value matches its key, so users edit just the selected
 * kind. GetActionSettings, an override of the base StateActionConfig method, maps the chosen
 * Action to its settings object and returns null when nothing is chosen or the value has no case.
 */
using MFiles.VAF.Configuration;
using System;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Config.Common;

namespace Fenleno.ExtensionKit.VAF.Config.DocumentApproval
{
    /// <summary>
    /// Extensions for the signatures state action config
    /// </summary>
    [DataContract]
    public class DocumentApprovalStateActionConfig : StateActionConfig
    {
        /// <summary>
        /// Nullable so an unset action can be told apart from any enum value; GetActionSettings
        /// returns null while it has no value.
        /// </summary>
        [DataMember(Order = 3, Name = "Action")]
        [JsonConfEditor(
            IsRequired = true,
            Label = "Action",
            HelpText = "Type of action.")]
        public StateActionType? Action { get; set; }

        /// <summary>
        /// Each settings field starts as a new instance, so an object built through its constructor
        /// returns settings rather than null before any assignment; a setter can still store null.
        /// </summary>
        private ActionSettings.ConvertToPDFSettingsConfig convertToPdf = new ActionSettings.ConvertToPDFSettingsConfig();

        /// <summary>
        /// All six sections share Order 10; each ShowWhen tests the sibling Action entry, here for
        /// the value ConvertToPdf.
        /// </summary>
        [DataMember(Order = 10, Name = "ConvertToPdf")]
        [JsonConfEditor(
            Label = "Configuration",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'Action' && .value == 'ConvertToPdf' }")]
        public ActionSettings.ConvertToPDFSettingsConfig ConvertToPdf
        {
            get { return convertToPdf; }
            set { convertToPdf = value; }
        }

        private ActionSettings.RestoreFromPDFSettingsConfig restoreOriginal = new ActionSettings.RestoreFromPDFSettingsConfig();

        [DataMember(Order = 10, Name = "RestoreOriginal")]
        [JsonConfEditor(
            Label = "Configuration",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'Action' && .value == 'RestoreOriginal' }")]
        public ActionSettings.RestoreFromPDFSettingsConfig RestoreOriginal
        {
            get { return restoreOriginal; }
            set { restoreOriginal = value; }
        }

        private ActionSettings.AddSignatureSettingsConfig addSignatures = new ActionSettings.AddSignatureSettingsConfig();

        /// <summary>
        /// The serialized name and the ShowWhen value use AddSignature in the singular while the
        /// property is AddSignatures; configuration data must use the serialized name.
        /// </summary>
        [DataMember(Order = 10, Name = "AddSignature")]
        [JsonConfEditor(
            Label = "Configuration",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'Action' && .value == 'AddSignature' }")]
        public ActionSettings.AddSignatureSettingsConfig AddSignatures
        {
            get { return addSignatures; }
            set { addSignatures = value; }
        }

        private ActionSettings.AddWatermarkSettingsConfig addWatermarks = new ActionSettings.AddWatermarkSettingsConfig();

        [DataMember(Order = 10, Name = "AddWatermark")]
        [JsonConfEditor(
            Label = "Configuration",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'Action' && .value == 'AddWatermark' }")]
        public ActionSettings.AddWatermarkSettingsConfig AddWatermarks
        {
            get { return addWatermarks; }
            set { addWatermarks = value; }
        }

        private ActionSettings.RemoveSignaturesSettingsConfig removeSignatures = new ActionSettings.RemoveSignaturesSettingsConfig();

        [DataMember(Order = 10, Name = "RemoveSignature")]
        [JsonConfEditor(Label = "Configuration",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'Action' && .value == 'RemoveSignature' }")]
        public ActionSettings.RemoveSignaturesSettingsConfig RemoveSignatures
        {
            get { return removeSignatures; }
            set { removeSignatures = value; }
        }

        private ActionSettings.RemoveWatermarksSettingsConfig removeWatermarks = new ActionSettings.RemoveWatermarksSettingsConfig();

        [DataMember(Order = 10, Name = "RemoveWatermark")]
        [JsonConfEditor(Label = "Configuration",
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'Action' && .value == 'RemoveWatermark' }")]
        public ActionSettings.RemoveWatermarksSettingsConfig RemoveWatermarks
        {
            get { return removeWatermarks; }
            set { removeWatermarks = value; }
        }
        

        /// <summary>
        /// Based on the action type, select the appropriate action settings configuration.
        /// </summary>
        /// <returns>The settings for the selected action, or null if no action is selected.</returns>
        public override ActionSettingsConfig GetActionSettings()
        {
            // Checked first because reading Action.Value would throw InvalidOperationException on
            // a null Action.
            if (!Action.HasValue)
            {
                return null;
            }

            // Verify consistency between action type and appropriate configuration section.
            switch (Action.Value)
            {
                // Each case returns the stored settings object itself, so changes made to the
                // result alter this configuration.
                case StateActionType.ConvertToPdf:

                    return ConvertToPdf;
                case StateActionType.RestoreOriginal:

                    return RestoreOriginal;
                case StateActionType.AddWatermark:

                    return AddWatermarks;
                case StateActionType.AddSignature:

                    return AddSignatures;
                case StateActionType.RemoveWatermark:

                    return RemoveWatermarks;
                case StateActionType.RemoveSignature:

                    return RemoveSignatures;
                // Any other StateActionType value, including a numeric value outside the named
                // members, falls here and yields the same null as an unset Action.
                default:
                    return null;
            }
        }
    }
}
