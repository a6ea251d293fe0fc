/*
 * Describes an object class with an optional name property and an optional workflow. It can be
 * built from explicit values or from M-Files admin definitions. The admin constructor wraps each
 * related definition in its own DTO only when one is supplied, and leaves the matching property
 * null otherwise.
 */
using MFilesAPI;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto
{
    public class DTObjectClass
        : DTVaultStructureItem
    {
        private DTClassNameProperty _nameProperty;
        private DTClassWorkflow _workflow;

        public DTObjectClass(int? id, string name, string alias, string guid, DTClassNameProperty nameProp = null, DTClassWorkflow wf = null)
            : base(id, name, alias, guid)
        {
            this.NameProperty = nameProp;
            this.Workflow = wf;
        }

        public DTObjectClass(ObjectClassAdmin def, PropertyDefAdmin namePropDef, WorkflowAdmin workflowDef = null)
        {
            // Only def itself is checked here; related definitions are validated by their own DTO
            // constructors.
            if (def == null)
            {
                throw new System.ArgumentNullException(nameof(def), "Empty object class definition.");
            }

            this.Id = def.ID;
            this.Name = def.Name;
            this.Alias = def.SemanticAliases?.Value;
            // A namePropDef whose PropertyDef is null still throws, from inside the
            // DTClassNameProperty constructor.
            this.NameProperty = namePropDef == null ? null : new DTClassNameProperty(namePropDef);
            // The class's ForceWorkflow becomes the workflow DTO's Forced flag; with no
            // workflowDef that flag is not kept anywhere.
            this.Workflow = workflowDef == null ? null : new DTClassWorkflow(workflowDef, def.ForceWorkflow);
        }

        public DTClassNameProperty NameProperty
        {
            get => this._nameProperty;
            set => this._nameProperty = value;
        }

        public DTClassWorkflow Workflow 
        {
            get => this._workflow;
            set => this._workflow = value;
        }
    }
}
