/*
 * Defines the vault application's advanced configuration, which DataContract serialization reads
 * and writes and the VAF configuration editor displays through the JsonConfEditor attributes.
 * Users edit plain times of day. Hidden, read-only schedule properties are computed from those
 * times, and their RecurringOperationConfiguration attributes tie them to recurring operations by
 * identifier. Task queue overrides sit in a nested object that is optional and may stay null.
 */
namespace Fenleno.ExtensionKit.VAF.Config
{
    using System;
    using System.Runtime.Serialization;
    using MFiles.VAF.Configuration;
    using MFiles.VAF.Extensions;
    using Fenleno.ExtensionKit.Common.Config.Common;
    using ScheduledTrigger = Fenleno.ExtensionKit.Common.Config.Common.ScheduledTrigger;

    /// <summary>
    /// The editor defaults in the attributes repeat the property initializers, so a change to one
    /// default should be made in both places or the editor and a freshly constructed object will
    /// disagree.
    /// </summary>
    [DataContract]
    public class AdvancedSettings
    {
        #region Reaction settings

        /// <summary>
        /// Defaults to true in both the attribute and the initializer.
        /// </summary>
        [DataMember(Order = 1, Name = nameof(ReactToSystemGeneratedEvents))]
        [JsonConfEditor(DefaultValue = true,
            Label = "React on system generated events",
            HelpText = "If set to true, application will react to all object events, regardless of who authored them, real users " +
                       "or M-Files server. \n" +
                       "If set to false, application will ignore all events that are not authored by real users.")]
        public bool ReactToSystemGeneratedEvents { get; set; } = true;

        #endregion

        #region Jobs

        /// <summary>
        /// This time is the only editable input to the daily recalculation schedule below, and the
        /// label reads it as UTC.
        /// </summary>
        [DataMember(Order = 4, Name = nameof(PropertyRecalculationTime))]
        [JsonConfEditor(Label = "Property recalculation time (UTC)",
            TypeEditor = "time", DefaultValue = "3:00:00",
            HelpText = "Time of day when property recalculation will occur.")]
        public TimeSpan PropertyRecalculationTime { get; set; } = new TimeSpan(3, 0, 0);

        /// <summary>
        /// Nothing is stored here: each read builds a new Schedules holding one daily entry at
        /// PropertyRecalculationTime. With the default of 3:00:00, for example, it yields one
        /// schedule that fires daily at 03:00. The editor hides it, so users change it only through
        /// the time above.
        /// </summary>
        [DataMember(Order = 5, Name = nameof(PropertyRecalculationSchedule))]
        [JsonConfEditor(Hidden = true)]
        [RecurringOperationConfiguration("Fenleno.ExtensionKit.VAF.VaultApplication.DailyPropertyRecalculation", "DailyPropertyRecalculation")]
        public ScheduledTrigger.Schedules PropertyRecalculationSchedule => new ScheduledTrigger.Schedules()
        {
            {
                new ScheduledTrigger.Schedule
                {
                    // Daily frequency plus a time of day is all that defines the trigger, so only
                    // one run per day is described.
                    Frequency = ScheduledTrigger.TimeInterval.Daily,
                    TimeOfDay = this.PropertyRecalculationTime
                }
            }
        };

        /// <summary>
        /// Editable input for the NVS cleanup schedule below, defaulting to 02:00 UTC.
        /// </summary>
        [DataMember(Order = 6, Name = nameof(NamedValueStorageCleanupTime))]
        [JsonConfEditor(Label = "NVS cleanup time (UTC)",
            TypeEditor = "time", DefaultValue = "2:00:00",
            HelpText = "Time of day when NVS cleanup wil occur.")]
        public TimeSpan NamedValueStorageCleanupTime { get; set; } = new TimeSpan(2, 0, 0);

        /// <summary>
        /// Uses the same pattern as the recalculation schedule: a hidden, freshly built single
        /// daily entry at NamedValueStorageCleanupTime, tied to the NamedValueStorageCleanup
        /// operation.
        /// </summary>
        [DataMember(Order = 7, Name = nameof(NamedValueStorageCleanupSchedule))]
        [JsonConfEditor(Hidden = true)]
        [RecurringOperationConfiguration("Fenleno.ExtensionKit.VAF.VaultApplication.NamedValueStorageCleanup", "NamedValueStorageCleanup")]
        public ScheduledTrigger.Schedules NamedValueStorageCleanupSchedule => new ScheduledTrigger.Schedules()
        {
            {
                new ScheduledTrigger.Schedule
                {
                    Frequency = ScheduledTrigger.TimeInterval.Daily,
                    TimeOfDay = this.NamedValueStorageCleanupTime
                }
            }
        };

        /// <summary>
        /// The editor enforces Min = 1, but the setter itself accepts any int, so values set in
        /// code are not range-checked here.
        /// </summary>
        [DataMember(Order = 8, Name = nameof(NamedValuesRetention))]
        [JsonConfIntegerEditor(Label = "NVS values retention (days)",
            DefaultValue = 7, Min = 1,
            HelpText = "How many days to keep NVS values for.")]
        public int NamedValuesRetention { get; set; } = 7;

        /// <summary>
        /// The 02:30 default falls between the 02:00 NVS cleanup and the 03:00 recalculation
        /// defaults.
        /// </summary>
        [DataMember(Order = 9, Name = nameof(ForwardedEventsCacheCleanupTime))]
        [JsonConfEditor(Label = "Forwarded events cache cleanup time (UTC)",
            TypeEditor = "time", DefaultValue = "2:30:00",
            HelpText = "Time of day when forwarded events cache cleanup wil occur.")]
        public TimeSpan ForwardedEventsCacheCleanupTime { get; set; } = new TimeSpan(2, 30, 0);

        /// <summary>
        /// Stays null unless it is assigned or deserialized, so readers must handle a missing
        /// TaskQueues section.
        /// </summary>
        private TaskQueuesAdvancedConfiguration _taskQueues;

        /// <summary>
        /// Order 100 keeps this section after all the numbered settings above when serialized, and
        /// IsRequired = false lets the configuration omit it.
        /// </summary>
        [DataMember(Order = 100, Name = nameof(TaskQueues))]
        [JsonConfEditor(Label = "Task queues settings", IsRequired = false, HelpText = "Task queues advanced settings")]
        public TaskQueuesAdvancedConfiguration TaskQueues
        {
            get => this._taskQueues;
            set => this._taskQueues = value;
        }
        #endregion
    }

    /// <summary>
    /// Groups one optional TaskQueueSettings per queue. The serialized Name values are short
    /// strings that differ from the property names, so existing stored configuration depends on
    /// those strings and not on the C# names.
    /// </summary>
    [DataContract]
    public class TaskQueuesAdvancedConfiguration
    {
        private TaskQueueSettings _backgroundRulesTaskQueueSettings;

        /// <summary>
        /// Serialized as "BackgroundRules", and null when the configuration omits it.
        /// </summary>
        [DataMember(Order = 1, Name = "BackgroundRules")]
        [JsonConfEditor(IsRequired = false, Label= "Background rules", HelpText = "Background rules task queue settings")]
        public TaskQueueSettings BackgroundRulesTaskQueueSettings
        {
            get => this._backgroundRulesTaskQueueSettings;
            set => this._backgroundRulesTaskQueueSettings = value;
        }

        private TaskQueueSettings _scheduledRulesTaskQueueSettings;

        /// <summary>
        /// Serialized as "ScheduledRules", and null when it is absent.
        /// </summary>
        [DataMember(Order = 2, Name = "ScheduledRules")]
        [JsonConfEditor(IsRequired = false, Label = "Scheduled rules", HelpText = "Scheduled rules task queue settings")]
        public TaskQueueSettings ScheduledRulesTaskQueueSettings
        {
            get => this._scheduledRulesTaskQueueSettings;
            set => this._scheduledRulesTaskQueueSettings = value;
        }

        private TaskQueueSettings _runOnceRulesTaskQueueSettings;

        /// <summary>
        /// Serialized as "RunOnceRules", and null when it is absent.
        /// </summary>
        [DataMember(Order = 3, Name = "RunOnceRules")]
        [JsonConfEditor(IsRequired = false, Label = "RunOnce rules", HelpText = "RunOnce rules task queue settings")]
        public TaskQueueSettings RunOnceRulesTaskQueueSettings
        {
            get => this._runOnceRulesTaskQueueSettings;
            set => this._runOnceRulesTaskQueueSettings = value;
        }

        private TaskQueueSettings _onDemandPropertiesRecalculationTaskQueueSettings;

        /// <summary>
        /// Serialized as "OnDemandPropertiesRecalculation", and null when it is absent.
        /// </summary>
        [DataMember(Order = 4, Name = "OnDemandPropertiesRecalculation")]
        [JsonConfEditor(IsRequired = false, Label = "OnDemand properties recalculation", HelpText = "OnDemand properties recalculation task queue settings")]
        public TaskQueueSettings OnDemandPropertiesRecalculationTaskQueueSettings
        {
            get => this._onDemandPropertiesRecalculationTaskQueueSettings;
            set => this._onDemandPropertiesRecalculationTaskQueueSettings = value;
        }

        private TaskQueueSettings _dailyPropertiesRecalculationTaskQueueSettings;

        /// <summary>
        /// Serialized as "DailyPropertiesRecalculation", and null when it is absent.
        /// </summary>
        [DataMember(Order = 5, Name = "DailyPropertiesRecalculation")]
        [JsonConfEditor(IsRequired = false, Label = "Daily properties recalculation", HelpText = "Daily properties recalculation task queue settings")]
        public TaskQueueSettings DailyPropertiesRecalculationTaskQueueSettings
        {
            get => this._dailyPropertiesRecalculationTaskQueueSettings;
            set => this._dailyPropertiesRecalculationTaskQueueSettings = value;
        }
        private TaskQueueSettings _digestRulesTaskQueueSettings;

        /// <summary>
        /// Serialized as "DigestRules", and null when it is absent.
        /// </summary>
        [DataMember(Order = 6, Name = "DigestRules")]
        [JsonConfEditor(IsRequired = false, Label = "Digest rules", HelpText = "Digest rules task queue settings")]
        public TaskQueueSettings DigestRulesTaskQueueSettings
        {
            get => this._digestRulesTaskQueueSettings;
            set => this._digestRulesTaskQueueSettings = value;
        }
        private TaskQueueSettings _processDeliveryNotificationsTaskQueueSettings;

        /// <summary>
        /// Serialized as "ProcessDeliveryNotifications". It is last in Order, so it is written
        /// after the other six queue settings.
        /// </summary>
        [DataMember(Order = 7, Name = "ProcessDeliveryNotifications")]
        [JsonConfEditor(IsRequired = false, Label = "Process delivery notifications", HelpText = "Process delivery notifications task queue settings")]
        public TaskQueueSettings ProcessDeliveryNotificationsTaskQueueSettings
        {
            get => this._processDeliveryNotificationsTaskQueueSettings;
            set => this._processDeliveryNotificationsTaskQueueSettings = value;
        }
    }
}
