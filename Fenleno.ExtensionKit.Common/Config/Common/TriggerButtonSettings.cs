/*
 * Describes a configurable UI button: where it appears, its label, optional confirmation text, the
 * messages shown after queuing succeeds or fails, and its sort position in the menu.
 */
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.Common.Config.Common
{
    [DataContract]
    public class TriggerButtonSettings
    {
        /// <summary>
        /// The editor offers only the two values ThreeDotsMenu and RightClickMenu; the property
        /// initializer repeats the editor default, so instances created in code also start in the
        /// three dots menu.
        /// </summary>
        [DataMember(Order = 0, Name = "Location")]
        [JsonConfEditor(
            DefaultValue = "ThreeDotsMenu",
            Label = "Button location",
            HelpText = "Location of the button in the UI.",
            TypeEditor = "options",
            Options = @"{selectOptions:[ { label:""Three dots menu"", value:""ThreeDotsMenu"" },{ label:""Right-click menu"", value:""RightClickMenu"" } ]}")]
        public string Location { get; set; } = "ThreeDotsMenu";

        [DataMember(Order = 1, Name = "Label")]
        [TextEditor(IsRequired = true, Label = "Button label", HelpText = "Text displayed on the button.")]
        public string Label { get; set; }

        [DataMember(Order = 2, Name = "ConfirmationMessage")]
        [TextEditor(IsRequired = false, Label = "Confirmation message", HelpText = "Optional confirmation dialog before execution.")]
        public string ConfirmationMessage { get; set; }

        /// <summary>
        /// The initializers on this property and on ErrorMessage match their editor defaults, so a
        /// button created in code shows the same texts as one created in the editor.
        /// </summary>
        [DataMember(Order = 3, Name = "SuccessMessage")]
        [TextEditor(IsRequired = false, DefaultValue = "Button action queued.", Label = "Success message", HelpText = "Success message after rule has been queued to be executed.")]
        public string SuccessMessage { get; set; } = "Button action queued.";

        [DataMember(Order = 4, Name = "ErrorMessage")]
        [TextEditor(IsRequired = false, DefaultValue = "Failed to queue button action.", Label = "Error message", HelpText = "Error message after rule has not been queued to be executed successfully.")]
        public string ErrorMessage { get; set; } = "Failed to queue button action.";

        /// <summary>
        /// Lower values come first in the menu; every button left at the default of 1 has the same
        /// position value.
        /// </summary>
        [DataMember(Order = 5, Name = "Order")]
        [JsonConfIntegerEditor(
            DefaultValue = 1,
            Label = "Order",
            HelpText = "Order in the menu (lower numbers appear first).",
            IsRequired = false)]
        public int Order { get; set; } = 1;
    }
}
