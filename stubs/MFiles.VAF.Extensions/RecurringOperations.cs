// Stand-in for MFiles.VAF.Extensions (not served here): [RecurringOperationConfiguration] on configuration
// members and the collector that finds them in a configuration object and says when each task processor
// runs next.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MFiles.VAF.Extensions
{
    /// <summary>Marks a configuration member (a TimeSpan or an IRecurrenceConfiguration) as the schedule of a task processor.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public partial class RecurringOperationConfigurationAttribute : Attribute
    {
        public RecurringOperationConfigurationAttribute(string queueId, string taskType)
        {
            QueueID = queueId;
            TaskType = taskType;
        }

        public string QueueID { get; set; }
        public string TaskType { get; set; }
        /// <summary>Whether the operation also runs at vault start (overrides the configuration's own value when set).</summary>
        public bool RunOnVaultStartup { get; set; }

        public Type[] ExpectedPropertyOrFieldTypes { get; } = { typeof(TimeSpan), typeof(IRecurrenceConfiguration) };
    }

    /// <summary>
    /// The recurring operations found in a configuration, keyed by queue and task type; reads the members
    /// marked with <see cref="RecurringOperationConfigurationAttribute"/> anywhere in the object graph.
    /// </summary>
    public partial class RecurringOperationConfigurationCollection
        : Dictionary<string, Tuple<RecurringOperationConfigurationAttribute, IRecurrenceConfiguration>>
    {
        public static string Key(string queueId, string taskType) => $"{queueId}-{taskType}";

        /// <summary>Clears the collection and reads the configuration again.</summary>
        public void Populate(object configuration)
        {
            Clear();
            Walk(configuration, new HashSet<object>(ReferenceEqualityComparer.Instance), 0);
        }

        public bool TryGetValue(string queueId, string taskType, out IRecurrenceConfiguration recurrence)
        {
            recurrence = null;
            if (!TryGetValue(Key(queueId, taskType), out var entry)) return false;
            recurrence = entry.Item2;
            return recurrence != null;
        }

        /// <summary>The next run of the task processor strictly after <paramref name="after"/> (now when null).</summary>
        public DateTimeOffset? GetNextTaskProcessorExecution(string queueId, string taskType, DateTimeOffset? after = null)
            => TryGetValue(queueId, taskType, out var recurrence) ? recurrence.GetNextExecution(after) : null;

        private void Walk(object value, HashSet<object> seen, int depth)
        {
            if (value == null || depth > 20) return;
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is DateTime || value is TimeSpan || value is Guid || value is decimal) return;
            // Reflection objects hold no configuration: a resolved MFIdentifier's ResolvedType (a System.Type)
            // would otherwise lead the walk through the whole reflection graph (~100,000 objects, ~25 s).
            if (value is MemberInfo || value is Assembly || value is Module || value is ParameterInfo || value is Delegate) return;
            if (!seen.Add(value)) return;

            if (value is IEnumerable sequence && !(value is IRecurrenceConfiguration))
            {
                foreach (var item in sequence)
                    Walk(item is DictionaryEntry de ? de.Value : item, seen, depth + 1);
                return;
            }

            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (var member in type.GetMembers(flags).Where(m => m is PropertyInfo || m is FieldInfo))
            {
                if (member is PropertyInfo pi && (pi.GetIndexParameters().Length > 0 || !pi.CanRead)) continue;
                if (member is FieldInfo fi && fi.Name.Contains("k__BackingField")) continue;
                var attributes = member.GetCustomAttributes<RecurringOperationConfigurationAttribute>(true).ToList();
                var isPublic = member is PropertyInfo p ? p.GetMethod?.IsPublic == true : ((FieldInfo)member).IsPublic;
                if (!isPublic && attributes.Count == 0) continue;

                object memberValue;
                try { memberValue = member is PropertyInfo prop ? prop.GetValue(value) : ((FieldInfo)member).GetValue(value); }
                catch (Exception) { continue; }

                foreach (var attribute in attributes)
                {
                    IRecurrenceConfiguration recurrence = null;
                    if (memberValue is TimeSpan interval) recurrence = new Frequency { RecurrenceType = RecurrenceType.Interval, Interval = interval };
                    else if (memberValue is IRecurrenceConfiguration rc) recurrence = rc;
                    if (recurrence == null) continue;
                    this[Key(attribute.QueueID, attribute.TaskType)] = Tuple.Create(attribute, recurrence);
                }
                if (isPublic) Walk(memberValue, seen, depth + 1);
            }
        }

        private sealed class ReferenceEqualityComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceEqualityComparer Instance = new ReferenceEqualityComparer();
            public new bool Equals(object x, object y) => ReferenceEquals(x, y);
            public int GetHashCode(object obj) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
        }
    }
}
