using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFiles.VAF.Extensions;
using NLog;
using Fenleno.VAFCommon;

namespace Fenleno.ExtensionKit.Common.Config.Common.ScheduledTrigger
{
    /// <summary>
    /// Controls configurable recurrence rules
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = nameof(Schedule.Frequency))]
    public class Schedules : IRecurrenceConfiguration, ICollection<Schedule>
    {

        // Disables the startup waiting function. This is no longer available to the end-user.
        [IgnoreDataMember]
        public bool? RunOnVaultStartup => false;
        
        /// <summary>
        /// Initialised at construction and never reassigned, so the null-conditional guards below
        /// only cover a null field.
        /// </summary>
        readonly ICollection<Schedule> _implementation = new List<Schedule>();
        
        /// <summary>
        /// Number of schedules in the collection
        /// </summary>
        public int Count => _implementation?.Count ?? 0;

        /// <summary>
        /// Whether the collection is read-only
        /// </summary>
        public bool IsReadOnly => false;

        /// <summary>
        /// Add the item
        /// </summary>
        /// <param name="item"></param>
        public void Add(Schedule item)
        {
            _implementation?.Add(item);
        }

        /// <summary>
        /// Clear the collection
        /// </summary>
        public void Clear()
        {
            _implementation?.Clear();
        }

        /// <summary>
        /// Whether the collection contains a given item
        /// </summary>
        /// <param name="item"></param>
        public bool Contains(Schedule item)
        {
            return _implementation?.Contains(item) ?? false;
        }

        /// <summary>
        /// Copy the contents of the collection to the given array
        /// </summary>
        /// <param name="array"></param>
        /// <param name="arrayIndex"></param>
        public void CopyTo(Schedule[] array, int arrayIndex)
        {
            _implementation?.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Gets the enumerator
        /// </summary>
        /// <returns></returns>
        public IEnumerator<Schedule> GetEnumerator()
        {
            return _implementation?.GetEnumerator();
        }

        /// <summary>
        /// Removes an item
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Remove(Schedule item)
        {
            // When the backing list is null this reports success even though nothing was removed.
            return _implementation?.Remove(item) ?? true;
        }

        /// <summary>
        /// Gets the enumerator
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _implementation?.GetEnumerator();
        }


        /// <inheritdoc />
        public DateTimeOffset? GetNextExecution(DateTimeOffset? after = null)
        {
            var executionUtc = GetNextExecutionUtc(after);

            // Converts the UTC result to the machine's local offset; a null result stays null.
            return executionUtc?.ToLocalTime();
        }

        /// <inheritdoc />
        public DateTimeOffset? GetNextExecutionUtc(DateTimeOffset? afterUtc = null)
        {
            DateTimeOffset? nextExecution = null;

            // A null argument takes the current UTC time; a non-zero offset
            // is shifted to UTC, so the DateTime passed to each schedule is UTC wall time.
            afterUtc = afterUtc == null
                ? DateTimeOffset.UtcNow
                : afterUtc.Value.Offset != TimeSpan.Zero
                    ? afterUtc.Value.ToUniversalTime()
                    : afterUtc;
            
            foreach (var schedule in _implementation ?? new List<Schedule>())
            {
                var execution = schedule?.GetNextExecutionUtc(afterUtc?.DateTime);

                if (execution == null)
                    continue;

                // Drops results that are not strictly later than the reference time, so a schedule
                // returning the reference instant itself never counts as the next run.
                if (afterUtc.Value >= execution.Value)
                    continue;

                // Keeps the earliest future run across all schedules; returns null when none
                // yields one, including an empty collection.
                if (nextExecution == null || execution < nextExecution)
                    nextExecution = execution;
            }

            return nextExecution;
        }
        
        public DateTime? GetLastExecutionUtc(DateTime? before = null)
        {
            DateTime? maxExecutionUtc = null;
            // Local values are converted to UTC; Utc and Unspecified values are taken as already
            // UTC. Null means the current UTC time.
            before = before != null ? before.Value.Kind == DateTimeKind.Local ? before.Value.ToUniversalTime(): before.Value : DateTime.UtcNow;

            foreach (var schedule in _implementation ?? new List<Schedule>())
            {
                DateTime? scheduleLastExecutionUtc = schedule?.GetLastExecutionUtc(before);

                // Only runs strictly before the reference time count, so a run exactly at that
                // instant is excluded.
                if (scheduleLastExecutionUtc == null || before <= scheduleLastExecutionUtc)
                    continue;

                // Keeps the latest past run across all schedules; null when the collection is
                // empty or no schedule reports one.
                if (maxExecutionUtc == null || (scheduleLastExecutionUtc > maxExecutionUtc))
                    maxExecutionUtc = scheduleLastExecutionUtc;


            }
            return maxExecutionUtc;
        }

        public string ToDashboardDisplayString()
        {
            return _implementation != null ? string.Join(" ", _implementation.ToDashboardDisplayString()): string.Empty;
        }
    }
}
