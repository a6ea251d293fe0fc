/*
 * Contract for attributes naming a task queue, task type, and accepted member types.
 */
using System;

namespace Fenleno.ExtensionKit.Common.Config.ScheduledRules
{
    public interface IScheduledRuleConfigurationAttribute
    {
        string QueueID { get; set; }

        string TaskType { get; set; }

        Type[] ExpectedPropertyOrFieldTypes { get; }
    }
}
