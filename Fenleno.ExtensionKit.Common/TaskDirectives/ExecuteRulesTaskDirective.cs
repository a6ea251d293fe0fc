/*
 * Serializable task payload that names a source object by its ID string, a module key and the
 * rules to run, each given as a folder name with its trigger match type.
 */
using MFiles.VAF.AppTasks;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.Common.TaskDirectives
{
    [DataContract]
    public class ExecuteRulesTaskDirective : TaskDirective
    {
        [DataMember]
        public string SourceObjIDString { get; set; }

        [DataMember]
        public string ModuleKey { get; set; }

        [DataMember]
        public IEnumerable<(string FolderName, TriggerMatchType TriggerType)> Rules { get; set; }

        [DataMember]
        public int? SourceObjStateId { get; set; }

        public ExecuteRulesTaskDirective() { }

        public ExecuteRulesTaskDirective(
            MFilesAPI.ObjID source,
            string moduleKey,
            IEnumerable<(string FolderName, TriggerMatchType TriggerType)> rules)
            : this()
        {
            // A null source fails at construction instead of producing a directive without an
            // object; SourceObjStateId is not set here and stays null.
            if (source == null) throw new ArgumentNullException(nameof(source));
            SourceObjIDString = source.TryGetObjIDString();
            ModuleKey = moduleKey;
            Rules = rules;
        }
    }
}
