using System.Collections.Generic;

using MFiles.VAF;
using MFiles.VAF.Configuration;
using MFilesAPI;

using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Common;
using Fenleno.ExtensionKit.VAF.Common.Config;

namespace Fenleno.ExtensionKit.VAF.SqlIntegration.Config
{
    /// <summary>
    /// Module's configuration class, specifying the configuration forms.
    /// </summary>
    [DataContract]
    public class Configuration
        : RuleBasedModuleConfig<SqlIntegrationPropertyRule>
    {
        /// <summary>
        /// Configuration for rules that are executed by the module.
        /// </summary>
        [
            DataMember(
                Order = 2,
                Name = "Rules"
            ),
            JsonConfEditor(
                IsRequired = false,
                ChildName = "SQL integration rule"
            )
        ]
        public override IEnumerable<SqlIntegrationPropertyRule> Rules
        {
            // Overridden only to attach Order 2 and the editor child name. Storage stays in the
            // base class.
            get => base.Rules;
            set => base.Rules = value;
        }
    }
}
