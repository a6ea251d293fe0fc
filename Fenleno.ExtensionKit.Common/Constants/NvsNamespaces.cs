/*
 * String constants shared across the kit: namespace keys for stored values, and for each
 * background task queue its queue ID together with the task type names used on it. Because these
 * are const fields, their values are compiled into any assembly that references them, so changing
 * one takes effect there only once that assembly is rebuilt.
 */
namespace Fenleno.ExtensionKit.Common.Constants
{
    /// <summary>
    /// Namespace keys; EventHandlerTransactions and Transactions extend Base with one more segment,
    /// while Holidays and OAuth do not start with the VAF prefix at all.
    /// </summary>
    public static class NvsNamespaces
    {
        public const string Base = "Fenleno.ExtensionKit.VAF.VaultApplication";

        public const string AutoNumbering = "Fenleno.ExtensionKit.VAF.AutoNumbering";

        public const string EmailNotifications = "Fenleno.ExtensionKit.VAF.EmailNotifications";

        public const string Logging = "Fenleno.ExtensionKit.VAF.Logging";

        public const string Holidays = "Fenleno.ExtensionKit.Common.Calendar.Holidays";

        public const string OAuth = "Fenleno.ExtensionKit.Http.OAuth";

        public const string EventHandlerTransactions = "Fenleno.ExtensionKit.VAF.VaultApplication.EventHandlerTransactions";

        public const string Transactions = "Fenleno.ExtensionKit.VAF.VaultApplication.Transactions";
    }

    /// <summary>
    /// Each nested class pairs a queue ID with its task type names, and every queue ID here is Base
    /// followed by the nested class path, e.g. Base plus ".EmailNotifications.Digest".
    /// </summary>
    public static class TaskQueues
    {
        public static class DailyPropertyRecalculation
        {
            public const string TaskQueueId = "Fenleno.ExtensionKit.VAF.VaultApplication.DailyPropertyRecalculation";
            public const string TaskType = "DailyPropertyRecalculation";
        }

        public static class EmailNotifications
        {
            public static class Digest
            {
                public const string TaskQueueId = "Fenleno.ExtensionKit.VAF.VaultApplication.EmailNotifications.Digest";
                /// <summary>
                /// The task type text differs from the class name here, so it cannot be derived
                /// from the class name.
                /// </summary>
                public const string TaskType = "EmailDigest";
            }

            public static class MailboxListener
            {
                public const string TaskQueueId = "Fenleno.ExtensionKit.VAF.VaultApplication.EmailNotifications.MailboxListener";
                /// <summary>
                /// Unlike the other task type values, this string keeps the TaskType suffix in its
                /// text.
                /// </summary>
                public const string ProcessDeliveryNotificationTaskType = "ProcessDeliveryNotificationTaskType";
            }
        }

        public static class ForwardedEventsCacheCleanup
        {
            public const string TaskQueueId = "Fenleno.ExtensionKit.VAF.VaultApplication.ForwardedEventsCacheCleanup";
            public const string TaskType = "ForwardedEventsCacheCleanup";
        }

        public static class NamedValueStorageCleanup
        {
            public const string TaskQueueId = "Fenleno.ExtensionKit.VAF.VaultApplication.NamedValueStorageCleanup";
            public const string TaskType = "NamedValueStorageCleanup";
        }

        public static class Recalculate
        {
            public const string TaskQueueId = "Fenleno.ExtensionKit.VAF.VaultApplication.Recalculate";
            public const string TaskType = "Recalculate";
        }

        /// <summary>
        /// This one queue carries five task types, so the task type name, not the queue ID, is what
        /// tells the kinds of rule work apart.
        /// </summary>
        public static class Rules
        {
            public const string TaskQueueId = "Fenleno.ExtensionKit.VAF.VaultApplication.Rules";
            public const string ExecuteRuleTransactionTaskType = "ExecuteRuleTransaction";
            public const string ExecuteRuleNoTransactionTaskType = "ExecuteRuleNoTransaction";
            public const string ChangeStateInRuleTaskType = "ChangeStateInRule";
            public const string RemoveStateInRuleTaskType = "RemoveStateInRule";
            public const string ExtendedObjectTemplateTaskType = "ExtendedObjectTemplate";
        }

        public static class RunOnce
        {
            public const string TaskQueueId = "Fenleno.ExtensionKit.VAF.VaultApplication.RunOnce";
            public const string TaskType = "RunOnce";
        }

        public static class Scheduled
        {
            public const string TaskQueueId = "Fenleno.ExtensionKit.VAF.VaultApplication.Scheduled";
            public const string TaskType = "Scheduled";
        }
    }
}
