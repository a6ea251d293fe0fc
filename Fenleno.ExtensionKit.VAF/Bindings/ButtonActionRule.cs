/*
 * Copies a trigger button's settings, plus where it runs, where it shows and which views it
 * appears in, into one object of plain settable properties. The constructor fills every property
 * once, and RunOn is kept as text rather than as the enum.
 */
using System.Collections.Generic;
using Fenleno.ExtensionKit.Common.Config.ButtonActions;
using Fenleno.ExtensionKit.Common.Config.Common;

namespace Fenleno.ExtensionKit.VAF.Bindings
{
    public class ButtonActionRule
    {
        public string Location { get; set; }
        public string RunOn { get; set; }
        public string Label { get; set; }
        public string ConfirmationMessage { get; set; }
        public int Order { get; set; }
        public string SuccessMessage { get; set; }
        public string ErrorMessage { get; set; }
        public string ShowIn { get; set; }
        public IEnumerable<ViewSelection> VisibleInViews { get; set; }

        /// <summary>
        /// buttonSettings and runOn are read directly. visibleInViews is stored as the same
        /// reference, not copied, so later changes to that sequence show through this object.
        /// </summary>
        public ButtonActionRule(TriggerButtonSettings buttonSettings, RunOn runOn, string showIn, IEnumerable<ViewSelection> visibleInViews)
        {
            this.Location = buttonSettings.Location;
            this.Label = buttonSettings.Label;
            this.ConfirmationMessage = buttonSettings.ConfirmationMessage;
            this.SuccessMessage = buttonSettings.SuccessMessage;
            this.ErrorMessage = buttonSettings.ErrorMessage;
            this.Order = buttonSettings.Order;
            // Enum ToString gives the member's name, or its number if the value matches no defined
            // member.
            this.RunOn = runOn.ToString();
            this.ShowIn = showIn;
            this.VisibleInViews = visibleInViews;
        }
    }
}
