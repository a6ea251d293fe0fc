/*
 * Serializable task directive that asks for rules of a module to be run against a source object.
 * It carries the object as a string, the module key, and a sequence of rule names each paired with
 * a TriggerMatchType. It also has room for an optional state ID of the source object.
 */
using MFiles.VAF.AppTasks;
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Common.TaskDirectives
{
    [DataContract]
    public class ExecuteRuleTaskDirective : TaskDirective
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


        /// <summary>
        /// Each pair holds a rule name and its TriggerMatchType. The constructor stores the
        /// sequence reference it is given.
        /// </summary>
        private IEnumerable<(string, TriggerMatchType)> _rules;

        [DataMember]
        public IEnumerable<(string, TriggerMatchType)> Rules
        {
            get
            {
                return _rules;
            }

            set
            {
                _rules = value;
            }
        }

        /// <summary>
        /// Stays null unless set after construction, since neither constructor assigns it.
        /// </summary>
        private int? _sourceObjStateId;

        [DataMember]
        public int? SourceObjStateId
        {
            get
            {
                return _sourceObjStateId;
            }

            set
            {
                _sourceObjStateId = value;
            }
        }

        public ExecuteRuleTaskDirective()
        {

        }

        /// <summary>
        /// Chains to the parameterless constructor, then rejects a null source before storing any
        /// values.
        /// </summary>
        public ExecuteRuleTaskDirective(ObjID source, string moduleKey, IEnumerable<(string, TriggerMatchType)> rules) : this()
        {
            if (source == null)
                throw new ArgumentNullException("source");

            SourceObjIDString = source.TryGetObjIDString();
            ModuleKey = moduleKey;
            Rules = rules;
        }


    }
}
