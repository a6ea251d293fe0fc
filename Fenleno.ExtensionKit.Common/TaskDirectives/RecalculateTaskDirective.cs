/*
 * Serializable task directive naming a module to recalculate. It has only the parameterless
 * constructor, so ModuleName stays null until a caller sets it.
 */
using System.Runtime.Serialization;
using MFiles.VAF.AppTasks;

namespace Fenleno.ExtensionKit.Common.TaskDirectives
{
    [DataContract]
    public class RecalculateTaskDirective : TaskDirective
    {
        private string _moduleName;

        [DataMember]
        public string ModuleName
        {
            get
            {
                return _moduleName;
            }

            set
            {
                _moduleName = value;
            }
        }

        public RecalculateTaskDirective()
        {

        }

    }
}
