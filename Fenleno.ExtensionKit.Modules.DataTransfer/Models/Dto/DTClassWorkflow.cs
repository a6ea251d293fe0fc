/*
 * Describes a workflow assigned to an object class: the workflow's identity plus a Forced flag.
 * Only the WorkflowAdmin constructor takes Forced, so the explicit-value constructor leaves it
 * false until it is assigned.
 */
using MFilesAPI;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto
{
    public class DTClassWorkflow
        : DTVaultStructureItem
    {
        private bool _forced;
        
        public DTClassWorkflow(int? id, string name, string alias, string guid)
            : base(id, name, alias, guid)
        {
        }

        public DTClassWorkflow(WorkflowAdmin def, bool forced)
        {
            if (def?.Workflow == null)
            {
                throw new System.ArgumentNullException(nameof(def), "Empty workflow definition.");
            }

            this.Id = def.Workflow.ID;
            this.Name = def.Workflow.Name;
            this.Alias = def.SemanticAliases?.Value;
            // Forced comes from the caller, not from the workflow definition; DTObjectClass passes
            // the class's ForceWorkflow here.
            this.Forced = forced;
        }

        public bool Forced
        {
            get => this._forced;
            set => this._forced = value;
        }
    }
}
