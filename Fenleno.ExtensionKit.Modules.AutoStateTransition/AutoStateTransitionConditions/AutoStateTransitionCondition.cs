/*
 * Moves an object from its current workflow state to a target state when a given user is among the
 * users that the current state assigns, and builds a version comment recording such a move.
 * Subclasses pick the user ID and call ExecuteAutoStateTransitionAction. That method looks up both
 * states in the object's workflow, checks the assignment, then sets the new state and saves the
 * object's properties. The shared Configuration is fixed at construction and cannot be null.
 */
using System;
using System.Linq;
using MFiles.VAF.Common;
using MFilesAPI;
using NLog;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Modules.AutoStateTransition.Config;
using Fenleno.ExtensionKit.Modules.AutoStateTransition.Module;
using Fenleno.ExtensionKit.Modules.AutoStateTransition.Rules;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;

namespace Fenleno.ExtensionKit.Modules.AutoStateTransition.AutoStateTransitionConditions
{
    public abstract class AutoStateTransitionCondition : AutoStateTransitionAction<AutoStateTransitionRule>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        public Configuration Config { get; }

        protected AutoStateTransitionCondition(Configuration config)
        {
            this.Config = config ?? throw new ArgumentNullException(nameof(config));
        }

        /// <summary>
        /// Returns the object's version comment with a line appended that names currentState,
        /// creating an empty comment value if the object has none. The object itself is not
        /// changed, so the caller must set the returned value. Example: existing text "Fixed typo"
        /// and state Review give "Fixed typo", a newline, then "Auto state transition executed in
        /// state: Review".
        /// </summary>
        public PropertyValue CreateVersionComment(ObjVerEx objEx, StateAdmin currentState)
        {
            var versionComment = objEx.GetProperty(MFBuiltInPropertyDef.MFBuiltInPropertyDefVersionComment);
            if (versionComment == null)
            {
                versionComment = PropertyValueCreation.CreateEmptyPropertyValue((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefVersionComment, objEx.Vault);
            }
            var commentLocalized = versionComment.GetValueAsLocalizedText() ?? string.Empty;
            var commentsNotEmpty = !string.IsNullOrEmpty(commentLocalized);
            // The newline separator is added only when there is existing text, so an empty comment
            // does not start with a blank line.
            string extendString = commentsNotEmpty ? Environment.NewLine : string.Empty;
            commentLocalized += extendString + "Auto state transition executed in state: " + currentState.Name;
            versionComment.TypedValue.SetValue(MFDataType.MFDatatypeMultiLineText, commentLocalized);
            return versionComment;
        }

        /// <summary>
        /// Returns true only after the move is saved. It returns false without changes when objEx
        /// is null, when the current or target state is not in the workflow, when the current state
        /// has no assign-to-user action, or when userId is not among that state's users.
        /// </summary>
        public bool ExecuteAutoStateTransitionAction(AutoStateTransitionRule rule, ObjVerEx objEx, int moveToState, int userId)
        {
            if (objEx == null)
            {
                return false;
            }

            bool found = false;
            var objVer = objEx?.ObjVer;
            var vault = objEx?.Vault;
            var workflowId = objEx?.Workflow;
            var currentState = objEx.State;

            var states = vault.WorkflowOperations.GetWorkflowAdmin((int)workflowId).States?.Cast<StateAdmin>();
            var from = states.FirstOrDefault(l => l.ID == currentState);
            var to = states.FirstOrDefault(l => l.ID == moveToState);
            if (workflowId == null || from == null || to == null)
            {
                return false;
            }
            else if (!from.ActionAssignToUser)
            {
                Logger.Trace("Auto state transition rule doesn't satisfy conditions for action {Action} on object {Obj}, version {ObjVer}, there is no assigned user in current state {CurrentState}.",
                    rule.AutoStateTransitionCondition.Value, objVer.TryGetObjIDString(), objVer.TryGetObjVerString(), from.Name);
                return false;
            }
            found = Common.UserHelpers.GetUsers(vault, objEx, from).Contains(userId);
            if (!found) {
                Logger.Trace("Auto state transition rule doesn't satisfy conditions for action {Action} on object {Obj}, version {ObjVer} in state {CurrentState}.",
                    rule.AutoStateTransitionCondition.Value, objVer.TryGetObjIDString(), objVer.TryGetObjVerString(), from.Name);
                return false;
            }

            objEx.TrySetLabel();

            objEx.SetWorkflowState((int)workflowId, moveToState);

            Logger.Info("Auto state transition rule for action {Action} on object {Obj}, version {ObjVer} moved object to state {State}.",
                rule.AutoStateTransitionCondition.Value, objVer.TryGetObjIDString(), objVer.TryGetObjVerString(), to.Name);

            // Saving is the last step, so the label and the new state set above are written
            // together.
            objEx.SaveProperties();

            return true;
        }
    }
}
