using MFiles.VAF.AppTasks;
using MFiles.VAF.Extensions;
using NLog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.ScheduledRules;
using Fenleno.ExtensionKit.Common.TaskDirectives;

namespace Fenleno.ExtensionKit.Common.ScheduledRules
{
    /// <summary>
    /// Handles the configuration of rules that are scheduled in this application (creation, modification, and deletion of future executions).
    /// </summary>
    /// <typeparam name="TSecureConfiguration">The type of the secure configuration of the application.</typeparam>
    public class ScheduledRulesConfigurationManager<TSecureConfiguration> : Dictionary<string, Tuple<IScheduledRuleConfigurationAttribute, IRecurrenceConfiguration>> where TSecureConfiguration : class, new()
    {
        /// <summary>
        /// A logger for the <see cref="ScheduledRulesConfigurationManager{TSecureConfiguration}"/> class.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A reference to the application that uses this configuration manager.
        /// </summary>
        protected VaultApplicationWithScheduledRules<TSecureConfiguration> VaultApplication { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScheduledRulesConfigurationManager{TSecureConfiguration}"/> class.
        /// </summary>
        /// <param name="vaultApplication">The application that uses this configuration manager.</param>
        public ScheduledRulesConfigurationManager(VaultApplicationWithScheduledRules<TSecureConfiguration> vaultApplication)
        {
            if (vaultApplication == null)
            {
                throw new ArgumentNullException(nameof(vaultApplication));
            }

            this.VaultApplication = vaultApplication;
        }

        /// <summary>
        /// Tries to get the execution schedule for the specified rule.
        /// </summary>
        /// <param name="ruleName">The name of the rule.</param>
        /// <param name="ruleType">The type of the rule.</param>
        /// <param name="recurringOperation">The execution schedule.<br />
        /// <b>Null</b> if the execution schedule cannot be found.</param>
        /// <returns><b>True</b> if the execution schedule was found.</returns>
        public bool TryGetValue(string ruleName, string ruleType, out IRecurrenceConfiguration recurringOperation)
        {
            string key = Key(ruleName, ruleType);

            // A null key is filtered out here before Contains, which would throw on it.
            if (!string.IsNullOrWhiteSpace(key) && this.Keys.Contains(key))
            {
                Logger.Trace("Retrieved configuration for recurring operation {RecurringOperationKey}", key);

                // A key can be present with a null tuple, and then this returns true with a null
                // schedule, so callers must check the value as well.
                recurringOperation = this[key]?.Item2;

                return true;
            }
            else
            {
                Logger.Trace("Could not retrieve configuration for recurring operation {RecurringOperationKey}", key);
            }

            recurringOperation = null;

            return false;
        }

        /// <summary>
        /// Gets the next datetime that the rule is scheduled to be executed.
        /// </summary>
        /// <param name="ruleName">The name of the rule.</param>
        /// <param name="ruleType">The type of the rule.</param>
        /// <param name="after">The date after which to find the next execution.</param>
        public DateTime? GetNextRuleExecution(string ruleName, string ruleType, DateTime? after = null)
        {
            // A found but null schedule is treated the same as a missing one.
            if (!this.TryGetValue(ruleName, ruleType, out IRecurrenceConfiguration recurringOperation) || recurringOperation == null)
            {
                return null;
            }

            // A null "after" is passed as null, so the recurrence picks its own starting point. A
            // local or unspecified DateTime is read as local time by the DateTimeOffset
            // constructor.
            DateTimeOffset? result = recurringOperation.GetNextExecution(after.HasValue ? new DateTimeOffset(after.Value) : (DateTimeOffset?)null);

            // DateTime drops the offset and keeps the clock time of whatever offset the recurrence
            // returned.
            return result?.DateTime;
        }

        /// <summary>
        /// Gets the last datetime that the rule was executed.
        /// </summary>
        /// <param name="ruleName">The name of the rule.</param>
        /// <param name="ruleType">The type of the rule.</param>
        /// <param name="before">The date at which to search backwards for the last execution from.</param>
        public DateTime? GetLastRuleExecution(string ruleName, string ruleType, DateTime before)
        {
            if (!this.TryGetValue(ruleName, ruleType, out IRecurrenceConfiguration recurringOperation) || recurringOperation == null)
            {
                Logger.Trace("Could not get recurrence configuration for rule {RuleName}.", ruleName);

                return null;
            }

            // The recurrence returns a UTC time, and it is converted to local time for the caller
            // below.
            DateTime? result = recurringOperation.GetLastExecutionUTC(before);

            Logger.Trace("Could not get last execution for rule {RuleName}.", ruleName);

            if (!result.HasValue)
            {
                return null;
            }

            DateTime value = result.Value;

            // ToLocalTime assumes the value is UTC; GetLastExecutionUTC is the source of that.
            return value.ToLocalTime();
        }

        /// <summary>
        /// Populates the recurrence configuration from this rule's configuration.
        /// </summary>
        /// <param name="isVaultStartup">Indicates whether or not this rule executed as part of the vault's startup.</param>
        public virtual void PopulateFromConfiguration(bool isVaultStartup) => this.PopulateFromConfiguration(this.VaultApplication?.Configuration, isVaultStartup);

        /// <summary>
        /// Populates the recurrence configuration from this rule's configuration.
        /// </summary>
        /// <param name="configuration">The configuration to get the scheduled rules from.</param>
        /// <param name="isVaultStartup">Indicates whether or not this rule executed as part of the vault's startup.</param>
        protected virtual void PopulateFromConfiguration(TSecureConfiguration configuration, bool isVaultStartup)
        {
            Logger.Trace("Populating schedules from configuration. Vault startup: {IsVaultStartup}.", isVaultStartup);

            // Clearing first means that every early return below leaves the lookup empty, so
            // TryGetValue and the execution queries report nothing until a later populate
            // succeeds.
            base.Clear();

            // Without a configuration, task queue resolver or task manager, nothing is cancelled
            // or queued; tasks already pending in the queues stay as they are.
            if (configuration == null || (this.VaultApplication?.TaskQueueResolver == null || this.VaultApplication?.TaskManager == null))
            {
                Logger.Trace("Task queue resolver or task manager are not available. IRecurrenceConfiguration will not be populated.");

                return;
            }

            this.GetTaskProcessorConfiguration(configuration, out List<ScheduledRuleTuple> schedules);

            // Cancelling works per rule found, so when the configuration yields no schedules,
            // tasks queued by an earlier populate are not touched.
            if (schedules == null || schedules.Count == 0)
            {
                Logger.Trace("No schedules found in application configuration.");

                return; // Nothing to cancel or schedule.
            }

            Dictionary<string, Processor> queueProcessorDictionary = this.GetQueueProcessors();

            IEnumerable<string> scheduled = schedules?.Select(p => $"{p?.RuleName} ({p?.RuleType})");
            Logger.Trace("Scheduled rules: {Scheduled}", string.Join(",", scheduled));

            // This must run before scheduling, because cancelling covers every future task of a
            // queue and task type, and would remove tasks queued in this same pass.
            List<ScheduledRuleTuple> cancelled = this.CancelAllFutureExecutions(schedules)?.ToList();
            IEnumerable<string> canceled = cancelled?.Select(p => $"{p?.RuleName} ({p?.RuleType})") ?? new List<string>();
            Logger.Trace("Canceled: {Canceled}", string.Join(",", canceled));

            // Only rules whose cancel call did not throw are passed on, so a rule whose pending
            // tasks could not be cancelled is not queued again in this pass.
            this.ScheduleFutureExecutions(isVaultStartup, cancelled, queueProcessorDictionary);
        }

        /// <summary>
        /// Determines if the <see cref="configuration"/> has any properties containing attributes implementing <see cref="IScheduledRuleConfigurationAttribute"/>.
        /// </summary>
        /// <param name="input">The instance to search for attributes in.</param>
        /// <param name="recurse">Indicates whether the search should recurse through properties of input.</param>
        public virtual bool ConfigurationHasScheduledRules(object input, bool recurse = true)
        {
            // A null object holds no members and therefore no schedules.
            if (input == null)
            {
                return false;
            }

            // First get fields.
            FieldInfo[] fieldInfos = input.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);

            for (int counterI = 0; counterI < fieldInfos.Length; counterI++)
            {
                FieldInfo fieldInfo = fieldInfos[counterI];

                // Only members marked DataMember are searched; the attribute is read without
                // inheritance.
                if (!HasMemberDataMemberAttribute(fieldInfo))
                {
                    continue;
                }

                // The search stops at the first member that holds a schedule.
                if (this.HasScheduledRules(input, recurse, fieldInfo))
                {
                    return true;
                }
            }

            // Second get properties.
            PropertyInfo[] propertyInfos = input.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

            for (int counter = 0; counter < propertyInfos.Length; counter++)
            {
                PropertyInfo propertyInfo = propertyInfos[counter];

                if (!HasMemberDataMemberAttribute(propertyInfo))
                {
                    continue;
                }

                if (this.HasScheduledRules(input, recurse, propertyInfo))
                {
                    return true;
                }
            }

            return false;
        }

        private bool HasScheduledRules(object input, bool recurse, PropertyInfo property)
        {
            IEnumerable<ScheduledRuleTuple> scheduledRules = GetMemberValue(input, property, property.PropertyType, property.GetValue(input));

            if (scheduledRules != null && scheduledRules.Any())
            {
                return true;
            }

            // The value is searched in two ways: first for schedule attributes on this member,
            // then inside the member's own value.
            if (recurse && this.ConfigurationHasScheduledRules(input, property))
            {
                return true;
            }

            return false;
        }

        private bool HasScheduledRules(object input, bool recurse, FieldInfo field)
        {
            IEnumerable<ScheduledRuleTuple> scheduledRules = GetMemberValue(input, field, field.FieldType, field.GetValue(input));

            if (scheduledRules != null && scheduledRules.Any())
            {
                return true;
            }

            if (recurse && this.ConfigurationHasScheduledRules(input, field))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines if the <see cref="configuration"/> has any properties containing attributes implementing <see cref="IScheduledRuleConfigurationAttribute"/>.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="fieldInfo">The field info.</param>
        /// <param name="recurse">Indicates whether the search should recurse through properties of input.</param>
        protected virtual bool ConfigurationHasScheduledRules(object input, FieldInfo fieldInfo, bool recurse = true)
        {
            if (input == null || fieldInfo == null)
            {
                return false;
            }

            // Get the value of the property on the input:
            object value = fieldInfo.GetValue(input);

            if (value == null)
            {
                return false; // Not set
            }

            // Test if the property implements any IEnumerable (IEnumerable, IEnumerable<T>, any other non-generic collection, etc.):
            if (typeof(IEnumerable).IsAssignableFrom(fieldInfo.FieldType))
            {
                // Each item of a collection is searched on its own, and Any stops at the first
                // item with a schedule.
                return ((IEnumerable)value).Cast<object>().Any(item => this.ConfigurationHasScheduledRules(item, recurse));
            }

            // Check all properties in this property for the configuration:
            return this.ConfigurationHasScheduledRules(value, recurse);
        }

        /// <summary>
        /// Determines if the <see cref="configuration"/> has any properties containing attributes implementing <see cref="IScheduledRuleConfigurationAttribute"/>.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="propertyInfo">The property info.</param>
        /// <param name="recurse">Indicates whether the search should recurse through properties of input.</param>
        protected virtual bool ConfigurationHasScheduledRules(object input, PropertyInfo propertyInfo, bool recurse = true)
        {
            if (input == null || propertyInfo == null)
            {
                return false;
            }

            // Get the value of the property on the input:
            object value = propertyInfo.GetValue(input);

            if (value == null)
            {
                return false; // Not set
            }

            // Test if the property implements any IEnumerable (IEnumerable, IEnumerable<T>, any other non-generic collection, etc.):
            if (typeof(IEnumerable).IsAssignableFrom(propertyInfo.PropertyType))
            {
                // Each item of a collection is searched on its own, and Any stops at the first
                // item with a schedule.
                return ((IEnumerable)value).Cast<object>().Any(item => this.ConfigurationHasScheduledRules(item, recurse));
            }

            // Check all properties in this property for the configuration:
            return this.ConfigurationHasScheduledRules(value, recurse);
        }

        /// <summary>
        /// Gets the task processors registered in the application and inserts them into a dictionary.
        /// </summary>
        private Dictionary<string, Processor> GetQueueProcessors()
        {
            // ToDictionary throws ArgumentException if two processors yield the same "queue-type"
            // key; null processors are dropped before the key is built.
            var queueProcessorDictionary = this.VaultApplication?.TaskQueueResolver
                    ?.GetQueues()
                    ?.SelectMany(q =>
                        (this.VaultApplication.TaskQueueResolver?.GetProcessors(q) ?? Enumerable.Empty<Processor>())
                            .Where(p => p != null)
                            .Select(p => new KeyValuePair<string, Processor>($"{q}-{p.Type}", p))
                    )
                    .ToDictionary(p => p.Key, p => p.Value);

            // The chain yields null when the resolver is missing, and callers expect a dictionary,
            // so an empty one is returned instead.
            if (queueProcessorDictionary == null)
            {
                queueProcessorDictionary = new Dictionary<string, Processor>();
            }
            return queueProcessorDictionary;
        }

        /// <summary>
        /// Schedules future executions of the tasks included in the supplied configuration.
        /// </summary>
        /// <param name="isVaultStartup">Indicates whether or not this rule executed as part of the vault's startup.</param>
        /// <param name="schedules">The schedules to run. Can be null.</param>
        /// <param name="queueProcessorDictionary">The lookup table containing all registered processors.</param>
        private void ScheduleFutureExecutions(bool isVaultStartup, List<ScheduledRuleTuple> schedules, Dictionary<string, Processor> queueProcessorDictionary)
        {
            foreach (ScheduledRuleTuple rule in schedules ?? new List<ScheduledRuleTuple>())
            {
                IScheduledRuleConfigurationAttribute attribute = rule?.Attribute;

                if (attribute == null || rule.Configuration == null || rule.RuleName == null || rule.RuleType == null)
                {
                    continue;
                }

                // The key has the form "queueId-taskType", matching the keys built in
                // GetQueueProcessors; a rule whose queue and task type have no registered
                // processor is neither registered in the lookup nor queued.
                if (queueProcessorDictionary == null || !queueProcessorDictionary.ContainsKey($"{rule.Attribute.QueueID}-{rule.Attribute.TaskType}"))
                {
                    Logger.Trace("Queue processor dictionary does not contain key for task type {TaskType} in queue {QueueId} for rule {RuleName}", rule.Attribute.TaskType, rule.Attribute.QueueID, rule.RuleName);

                    continue;
                }

                string key = Key(rule);

                // Keys are "[ruleType]ruleName", so a second schedule for the same rule is
                // skipped. The first one found wins, and fields are searched before properties.
                if (!this.Keys.Contains(key))
                {
                    Logger.Trace("Registering new scheduled task type {TaskType} in queue {QueueId} for rule {RuleName}", rule.Attribute.TaskType, rule.Attribute.QueueID, rule.RuleName);

                    // The entry is added before the next run is computed, so a rule with no next
                    // run stays known to TryGetValue and the execution queries.
                    this.Add(key, new Tuple<IScheduledRuleConfigurationAttribute, IRecurrenceConfiguration>(rule.Attribute, rule.Configuration));
                }
                else
                {
                    Logger.Trace("Multiple schedule attributes exist for task type {TaskType} in queue {QueueId} for rule {RuleName}", rule.Attribute.TaskType, rule.Attribute.QueueID, rule.RuleName);

                    continue;
                }

                DateTime? next = null;

                // At vault startup, a rule with RunOnVaultStartup set to true is queued for now
                // instead of its next recurrence; a null value counts as false.
                if (isVaultStartup && rule.Configuration.RunOnVaultStartup.HasValue && rule.Configuration.RunOnVaultStartup.Value)
                {
                    next = DateTime.UtcNow;
                }

                // When no startup run applies, the next recurrence is taken from the current time
                // and kept in UTC for the task manager.
                next = next ?? rule.Configuration?.GetNextExecution()?.UtcDateTime;

                // A recurrence with no future occurrence leaves the rule registered but not
                // queued.
                if (!next.HasValue)
                {
                    Logger.Trace("Rule {RuleName} will not be scheduled to be executed.", rule?.RuleName);

                    continue;
                }

                // The directive carries the rule name and the rule's full type name, the same pair
                // that forms the lookup key.
                this.VaultApplication?.TaskManager?.AddTask(this.VaultApplication.PermanentVault, rule.Attribute.QueueID, rule.Attribute.TaskType, new GenericTaskDirective<string, string>(rule.RuleName, rule.RuleType), next);

                Logger.Trace("Rule {RuleName} scheduled to be executed at {NextExecutionTime}.", rule?.RuleName, next);
            }
        }

        /// <summary>
        /// Cancels all future executions of all scheduled rules. In effect enabling us to start from a clean slate before configuring the new execution schedule again.
        /// </summary>
        /// <param name="schedules">The schedules to cancel. Can be null.</param>
        /// <returns>Returns all configured (scheduled) tasks.</returns>
        private IEnumerable<ScheduledRuleTuple> CancelAllFutureExecutions(List<ScheduledRuleTuple> schedules)
        {
            List<ScheduledRuleTuple> result = new List<ScheduledRuleTuple>();

            foreach (ScheduledRuleTuple rule in schedules ?? new List<ScheduledRuleTuple>())
            {
                IScheduledRuleConfigurationAttribute attribute = rule?.Attribute;

                if (attribute == null || rule.Configuration == null || rule.RuleName == null || rule.RuleType == null)
                {
                    continue;
                }

                Logger.Trace("Canceling all future executions of rule {RuleName} (Task type: {TaskType}, Queue: {QueueId})", rule.RuleName, rule.Attribute.TaskType, rule.Attribute.QueueID);

                try
                {
                    // The cancel is keyed by queue and task type, not by rule, so rules that share
                    // a queue and task type all lose their pending tasks here.
                    this.VaultApplication?.TaskManager?.CancelAllFutureExecutions(rule.Attribute.QueueID, rule.Attribute.TaskType);

                    // A rule is added to the result only when the cancel call returned normally,
                    // including when the task manager is null and the call is skipped.
                    result.Add(rule);
                }
                catch (Exception e)
                {
                    // A failure is logged and the loop goes on, so one queue that cannot be
                    // cancelled does not stop the other rules.
                    Logger.Warn(e, "Error canceling future executions of rule {RuleName} (Task type: {TaskType}, Queue: {QueueId})", rule.RuleName, rule.Attribute.TaskType, rule.Attribute.QueueID);
                }
            }

            return result;
        }

        /// <summary>
        /// Creates a dictionary key from the rule tuple.
        /// </summary>
        /// <param name="rule">The rule.</param>
        private static string Key(ScheduledRuleTuple rule)
        {
            if (rule != null)
            {
                return Key(rule.RuleName, rule.RuleType);
            }

            return null;
        }

        /// <summary>
        /// Creates a dictionary key from the rule name, e.g.: [RuleName]SomeRuleName.
        /// </summary>
        /// <param name="ruleName">The name of the rule.</param>
        /// <param name="ruleType">The type of the rule.</param>
        private static string Key(string ruleName, string ruleType)
        {
            // A blank name or type gives a null key, and every lookup guards against a null key
            // because Dictionary throws on one.
            if (string.IsNullOrWhiteSpace(ruleName) || string.IsNullOrWhiteSpace(ruleType))
            {
                return null;
            }

            // For example, a rule named "Archive" of type "My.Rules.ArchiveRule" gives
            // "[My.Rules.ArchiveRule]Archive". The type part is the full runtime type name taken
            // in GetMemberValue.
            return $"[{ruleType}]{ruleName}";
        }

        /// <summary>
        /// Gets the task processor configuration from the <see cref="configuration"/>.
        /// </summary>
        /// <param name="input">The instance to search for attributes in.</param>
        /// <param name="fieldInfo">The field info.</param>
        /// <param name="schedules">The rule schedules.</param>
        /// <param name="recurse">Indicates whether the search should recurse through properties of input.</param>
        protected virtual void GetTaskProcessorConfiguration(object input, FieldInfo fieldInfo, out List<ScheduledRuleTuple> schedules, bool recurse = true)
        {
            schedules = new List<ScheduledRuleTuple>();

            if (input == null || fieldInfo == null)
            {
                return;
            }

            // Get the value of the property on the input:
            object value = fieldInfo.GetValue(input);

            if (value == null)
            {
                return; // Not set
            }

            // Test if the property implements any IEnumerable (IEnumerable, IEnumerable<T>, any other non-generic collection, etc.):
            if (typeof(IEnumerable).IsAssignableFrom(fieldInfo.FieldType))
            {
                // Each item is searched as a whole object; the collection's own members are not
                // searched.
                foreach (var item in (IEnumerable)value)
                {
                    this.GetTaskProcessorConfiguration(item, out List<ScheduledRuleTuple> nestedSchedules, recurse);

                    if (nestedSchedules != null)
                    {
                        schedules.AddRange(nestedSchedules);
                    }
                }

                return;
            }

            // Check all properties in this property for the configuration:
            this.GetTaskProcessorConfiguration(value, out schedules, recurse);
        }

        /// <summary>
        /// Gets the task processor configuration from the <see cref="configuration"/>.
        /// </summary>
        /// <param name="input">The configuration instance to search for attributes in.</param>
        /// <param name="propertyInfo">The property info.</param>
        /// <param name="schedules">The rule schedules.</param>
        /// <param name="recurse">Indicates whether the search should recurse through properties of input.</param>
        protected virtual void GetTaskProcessorConfiguration(object input, PropertyInfo propertyInfo, out List<ScheduledRuleTuple> schedules, bool recurse = true)
        {
            schedules = new List<ScheduledRuleTuple>();

            if (input == null || propertyInfo == null)
            {
                return;
            }

            // Get the value of the property on the input:
            object value = propertyInfo.GetValue(input);

            if (value == null)
            {
                return; // Not set
            }

            // Test if the property implements any IEnumerable (IEnumerable, IEnumerable<T>, any other non-generic collection, etc.):
            if (typeof(IEnumerable).IsAssignableFrom(propertyInfo.PropertyType))
            {
                // Each item is searched as a whole object; the collection's own members are not
                // searched.
                foreach (var item in (IEnumerable)value)
                {
                    this.GetTaskProcessorConfiguration(item, out List<ScheduledRuleTuple> nestedSchedules, recurse);

                    if (nestedSchedules != null)
                    {
                        schedules.AddRange(nestedSchedules);
                    }
                }

                return;
            }

            // Check all properties in this property for the configuration:
            this.GetTaskProcessorConfiguration(value, out schedules, recurse);
        }

        /// <summary>
        /// Gets the task processor configuration from the <see cref="configuration"/>.
        /// </summary>
        /// <param name="input">The configuration instance to search for attributes in.</param>
        /// <param name="scheduledRules">As output: The rule schedules.</param>
        /// <param name="recurse">Indicates whether the search should recurse through properties of config.</param>
        protected virtual void GetTaskProcessorConfiguration(object input, out List<ScheduledRuleTuple> scheduledRules, bool recurse = true)
        {
            scheduledRules = new List<ScheduledRuleTuple>();

            if (input == null)
            {
                return;
            }

            // First get fields.
            FieldInfo[] fieldInfos = input.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);

            for (int counterI = 0; counterI < fieldInfos.Length; counterI++)
            {
                FieldInfo fieldInfo = fieldInfos[counterI];

                if (!HasMemberDataMemberAttribute(fieldInfo))
                {
                    continue;
                }

                // Schedules declared directly on this member come first, and those nested in its
                // value come after, so for one member the direct ones win the first-found rule.
                IEnumerable<ScheduledRuleTuple> directlyFound = GetMemberValue(input, fieldInfo, fieldInfo.FieldType, fieldInfo.GetValue(input));

                if (directlyFound != null)
                {
                    scheduledRules.AddRange(directlyFound);
                }

                if (recurse)
                {
                    // The nested search is always called with recurse left at its default of true,
                    // whatever was passed in here.
                    this.GetTaskProcessorConfiguration(input, fieldInfo, out List<ScheduledRuleTuple> indirectlyFound);

                    if (indirectlyFound != null)
                    {
                        scheduledRules.AddRange(indirectlyFound);
                    }
                }
            }

            // Second get properties.
            PropertyInfo[] propertyInfos = input.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

            for (int counter = 0; counter < propertyInfos.Length; counter++)
            {
                PropertyInfo propertyInfo = propertyInfos[counter];

                if (!HasMemberDataMemberAttribute(propertyInfo))
                {
                    continue;
                }

                IEnumerable<ScheduledRuleTuple> directlyFound = GetMemberValue(input, propertyInfo, propertyInfo.PropertyType, propertyInfo.GetValue(input));

                if (directlyFound != null)
                {
                    scheduledRules.AddRange(directlyFound);
                }

                if (recurse)
                {
                    // The nested search is always called with recurse left at its default of true,
                    // whatever was passed in here.
                    this.GetTaskProcessorConfiguration(input, propertyInfo, out List<ScheduledRuleTuple> indirectlyFound);

                    if (indirectlyFound != null)
                    {
                        scheduledRules.AddRange(indirectlyFound);
                    }
                }
            }
        }

        /// <summary>
        /// Tests whether the supplied member has a <see cref="DataMemberAttribute"/> applied.
        /// </summary>
        private static bool HasMemberDataMemberAttribute<T>(T member) where T : MemberInfo
        {
            if (null == member)
            {
                return false;
            }

            // Inherit is false, so a DataMember on an overridden base member does not count.
            bool toReturn = (member.GetCustomAttributes(typeof(System.Runtime.Serialization.DataMemberAttribute), false).Length > 0);

            if (!toReturn)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets all member attributes decorated with <see cref="IScheduledRuleConfigurationAttribute"/>.
        /// </summary>
        private static IEnumerable<ScheduledRuleTuple> GetMemberValue<T>(object input, T field, Type fieldType, object fieldValue) where T : MemberInfo
        {
            if (field == null)
            {
                yield break;
            }

            // A member can carry several schedule attributes, and each one can yield its own
            // tuple.
            var attributes = field.GetCustomAttributes(false).Where(a => a is IScheduledRuleConfigurationAttribute).Cast<IScheduledRuleConfigurationAttribute>();

            foreach (var attribute in attributes)
            {
                if (attribute?.ExpectedPropertyOrFieldTypes == null)
                {
                    continue;
                }

                Type type = fieldType;

                // The declared member type is checked, not the runtime value, against the types
                // the attribute accepts. A null entry in the list is ignored.
                if (!attribute.ExpectedPropertyOrFieldTypes.Any(t => t != null && t.IsAssignableFrom(type)))
                {
                    continue;
                }

                var value = fieldValue;

                if (value == null)
                {
                    continue;
                }

                // A plain TimeSpan is wrapped in TimeSpanEx so that a simple interval member
                // counts as a recurrence configuration.
                if (value is TimeSpan)
                {
                    TimeSpan timeSpan = (TimeSpan)value;

                    value = new TimeSpanEx(timeSpan);
                }

                // Values that are still not a recurrence configuration are skipped without
                // logging.
                if (!(value is IRecurrenceConfiguration recurrenceConfiguration))
                {
                    continue;
                }

                // Only members declared on a Rule instance produce tuples, because the rule's Name
                // and type form the key.
                if (!(input is Rule rule))
                {
                    continue;
                }

                yield return new ScheduledRuleTuple(attribute, recurrenceConfiguration, rule.Name, rule.GetType().FullName);
            }
        }
    }
}
