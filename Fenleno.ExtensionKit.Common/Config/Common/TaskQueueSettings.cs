/*
 * Holds the concurrency limit and poll interval configured for a VAF task queue, with value
 * equality over those two numbers. GetChanges compares them with a live
 * MFiles.VAF.AppTasks.TaskQueueSettings and yields a name and both values for each one that
 * differs. HasAnyChanges reduces that sequence to a yes or no.
 */
using MFiles.VAF.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace Fenleno.ExtensionKit.Common.Config.Common
{
    [DataContract]
    public class TaskQueueSettings : IEquatable<TaskQueueSettings>
    {
        /// <summary>
        /// Min is -1 so the unlimited value can be entered. This class only stores the number; the
        /// meanings given for 0 and -1 in the help text are applied elsewhere.
        /// </summary>
        [DataMember(Order = 1), JsonConfIntegerEditor(
            Label = "Max concurrency",
            Min = -1,
            DefaultValue = 10,
            HelpText = 
            "The maximum number of tasks from the queue that can be processed at the same time on the same server. \n" +

            "This is limited to 1 for sequential queues. \n" +

            "Values of zero mean that the queue cannot currently process tasks, and will not be polled. \n" +

            "Values of -1 mean that there is no limit.")]
        public int MaxConcurrency { get; set; } = 10;

        /// <summary>
        /// Stored in whole seconds; GetChanges converts it to a TimeSpan before comparing.
        /// </summary>
        [DataMember(Order = 2), JsonConfIntegerEditor(
            Label = "Task poll interval (seconds)",
            Min = 1,
            DefaultValue = 5,
            HelpText = 
            "The frequency at which the queue is polled for new tasks to process.")]
        public int TaskPollIntervalSeconds { get; set; } = 5;

        public bool Equals(TaskQueueSettings other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Compares the same two fields that GetHashCode combines, which keeps equality and
            // hashing consistent.
            return MaxConcurrency == other.MaxConcurrency && TaskPollIntervalSeconds == other.TaskPollIntervalSeconds;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact type match is required, so an instance of a derived type never equals a
            // base instance through this overload.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((TaskQueueSettings)obj);
        }

        public override int GetHashCode()
        {
            // With 10 and 5 this gives 3970 ^ 5 = 3975; any overflow from the multiplication wraps
            // under the default unchecked context.
            return (MaxConcurrency * 397) ^ TaskPollIntervalSeconds;
        }

        /// <summary>
        /// Checks if there are any differences with a different task queue settings object.
        /// </summary>
        public bool HasAnyChanges(MFiles.VAF.AppTasks.TaskQueueSettings queueSettings)
        {
            var changes = GetChanges(queueSettings);
            if (changes == null) return false;
            // Any() stops at the first difference; a null argument yields an empty sequence, so
            // the result is false.
            return changes.Any();
        }

        /// <summary>
        /// Gets a collection of differences with a different task queue settings object.
        /// </summary>
        public IEnumerable<(string PropertyName, string ValueA, string ValueB)> GetChanges(MFiles.VAF.AppTasks.TaskQueueSettings queueSettings)
        {
            // This is an iterator, so these checks only run when the sequence is enumerated.
            if (queueSettings == null) yield break;
            // In each tuple, ValueA is the live queue value and ValueB is this configured value.
            if (MaxConcurrency != queueSettings.MaxConcurrency)
                yield return (
                    "MaxConcurrency",
                    queueSettings.MaxConcurrency.ToString(),
                    this.MaxConcurrency.ToString());
            // Compares as TimeSpans, so a live interval of 5.5 s differs from a configured 5 and
            // is reported as "5.5".
            if (queueSettings.TaskPollInterval != TimeSpan.FromSeconds(this.TaskPollIntervalSeconds))
                yield return (
                    "TaskPollIntervalSeconds",
                    queueSettings.TaskPollInterval.TotalSeconds.ToString(),
                    this.TaskPollIntervalSeconds.ToString());
        }

        public override string ToString()
        {
            return $"(MaxConcurrency: {this.MaxConcurrency}, TaskPollIntervalSeconds: {this.TaskPollIntervalSeconds})";
        }
    }
}
