/*
 * Marks a property or field, possibly more than once, with the queue ID and task type of a
 * scheduled rule, while also serving as a configuration editor attribute.
 */
using System;
using MFiles.VAF.Configuration;
using MFiles.VAF.Extensions;
using Fenleno.ExtensionKit.Common.Config.Common;
namespace Fenleno.ExtensionKit.Common.Config.ScheduledRules
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class ScheduledRuleConfigurationAttribute : JsonConfEditorAttribute, IScheduledRuleConfigurationAttribute
    {
        public string QueueID { get; set; }

        public string TaskType { get; set; }

        public Type[] ExpectedPropertyOrFieldTypes { get; private set; }
        public ScheduledRuleConfigurationAttribute(string queueId, string taskType)
        {
            this.QueueID = queueId;
            this.TaskType = taskType;
            // Set only here and privately settable, so every instance lists TimeSpan and
            // IRecurrenceConfiguration, whatever its queue or task type.
            this.ExpectedPropertyOrFieldTypes = new[] { typeof(TimeSpan), typeof(IRecurrenceConfiguration) };
        }
    }
}
