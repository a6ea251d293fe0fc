/*
 * Serializable task directive naming a source object, a module key and a rule name for removing a
 * state under that rule. Unlike the change-state directive, it carries no workflow or state IDs.
 */
using MFiles.VAF.AppTasks;
using MFilesAPI;
using System;
using System.Runtime.Serialization;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Common.TaskDirectives
{
    [DataContract]
    public class RemoveStateInRuleTaskDirective : TaskDirective
    {
        private string _sourceObjIdString;

        [DataMember]
        public string SourceObjIDString
        {
            get
            {
                return _sourceObjIdString;
            }

            set
            {
                _sourceObjIdString = value;
            }
        }

        private string _moduleKey;

        [DataMember]
        public string ModuleKey
        {
            get
            {
                return _moduleKey;
            }

            set
            {
                _moduleKey = value;
            }
        }

        private string _ruleName;

        [DataMember]
        public string RuleName
        {
            get
            {
                return _ruleName;
            }

            set
            {
                _ruleName = value;
            }
        }

        /// <summary>
        /// Leaves all three values null until they are set.
        /// </summary>
        public RemoveStateInRuleTaskDirective()
        {

        }

        /// <summary>
        /// Only the source is checked for null. A null module key or rule name is stored as is.
        /// </summary>
        public RemoveStateInRuleTaskDirective(ObjID source, string moduleKey, string ruleName)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            SourceObjIDString = source.TryGetObjIDString();
            ModuleKey = moduleKey;
            RuleName = ruleName;
        }
    }
}
