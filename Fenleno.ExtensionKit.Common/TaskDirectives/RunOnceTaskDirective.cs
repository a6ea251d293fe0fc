/*
 * Serializable task directive whose only payload is a module name. It has just the parameterless
 * constructor, so ModuleName stays null until a caller assigns it.
 */
using System.Runtime.Serialization;
using MFiles.VAF.AppTasks;

namespace Fenleno.ExtensionKit.Common.TaskDirectives
{
    [DataContract]
    public class RunOnceTaskDirective : TaskDirective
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

        public RunOnceTaskDirective()
        {

        }

    }
}
