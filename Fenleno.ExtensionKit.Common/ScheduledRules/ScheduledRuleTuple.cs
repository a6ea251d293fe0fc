/*
 * Groups one scheduled rule's attribute, recurrence configuration, name and type into a single
 * object, and the constructor rejects null for each of the four values.
 */
using System;

using MFiles.VAF.Extensions;

using Fenleno.ExtensionKit.Common.Config.ScheduledRules;

namespace Fenleno.ExtensionKit.Common.ScheduledRules
{
    public class ScheduledRuleTuple
    {
        /// <summary>
        /// These public setters do no null checks, so non-null values are only guaranteed as the
        /// constructor left them.
        /// </summary>
        public IScheduledRuleConfigurationAttribute Attribute { get; set; }
        public IRecurrenceConfiguration Configuration { get; set; }
        public String RuleName { get; set; }
        public String RuleType { get; set; }
        
        /// <summary>
        /// Arguments are checked in parameter order, so the first null one names the exception.
        /// </summary>
        public ScheduledRuleTuple(
            IScheduledRuleConfigurationAttribute attribute,
            IRecurrenceConfiguration configuration,
            String ruleName,
            String ruleType
            )
        {
            if (attribute == null)
                throw new ArgumentNullException(nameof(attribute));
            Attribute = attribute;
            if (configuration == null)
                throw new ArgumentNullException(nameof(configuration));
            Configuration = configuration;
            // Only null is rejected here; an empty rule name or type is accepted.
            if (ruleName == null)
                throw new ArgumentNullException(nameof(ruleName));
            RuleName = ruleName;
            if (ruleType == null)
                throw new ArgumentNullException(nameof(ruleType));
            RuleType = ruleType;
        }
    }
}
