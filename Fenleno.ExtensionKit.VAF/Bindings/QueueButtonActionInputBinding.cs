/*
 * Data shapes for button actions: the input carries the selected objects, the objects in view and
 * one button's settings, and the output carries a list of action rules.
 */
using System.Collections.Generic;
using System.Runtime.ConstrainedExecution;
using Fenleno.ExtensionKit.Common.Bindings;

namespace Fenleno.ExtensionKit.VAF.Bindings
{
    public class QueueButtonActionInputBinding : InputBinding
    {
        /// <summary>
        /// Both object lists start empty rather than null, so callers can add to them directly;
        /// Rule and the output's Rules have no default and stay null until set.
        /// </summary>
        public List<ObjectIDBinding> SelectedObjects { get; set; } = new List<ObjectIDBinding>();
        public List<ObjectIDBinding> ObjectsInView { get; set; } = new List<ObjectIDBinding>();
        public ButtonSettings Rule{ get; set; }
    }

    public class GetButtonActionsOutputBinding : OutputBinding
    { 
        public List<ButtonActionRule> Rules { get; set; }
    }

    public class ButtonSettings 
    {
        public string ConfirmationMessage { get; set; } 
        public string Label { get; set; } 
        public string Location { get; set; } 
        public int Order { get; set; } 
        public string VisibleInView { get; set; }
    }
}
