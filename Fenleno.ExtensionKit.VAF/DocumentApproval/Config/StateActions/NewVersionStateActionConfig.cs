/*
 * Wraps a NewVersionRuleConfig under the serialized key Version and marks the action
 * Transactional.
 */
using MFiles.VAF.Configuration;
using System;
using System.Runtime.Serialization;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.ExtensionKit.VAF.Common.Config;

namespace Fenleno.ExtensionKit.VAF.DocumentApproval.Config.StateActions
{
    [DataContract]
    public class NewVersionStateActionConfig : StateActionConfig
    {
        /// <summary>
        /// Initialized to a fresh rule config, so NewVersion is not null for an object built with
        /// new.
        /// </summary>
        private NewVersionRuleConfig version = new NewVersionRuleConfig();

        [DataMember(Order = 10, Name = "Version")]
        public NewVersionRuleConfig NewVersion
        {
            get { return version; }
            set
            {
                version = value;               
            }
        }

        public override ActionExecutionType ActionExecutionType => ActionExecutionType.Transactional;

    }
}
