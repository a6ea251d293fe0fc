// Stand-in for members of the M-Files Vault Application Framework (MFiles.VAF) that the parts call:
// SearchConditions.AddStatusCondition (007/026 status-field conditions), ObjVerEx.ExpandReferenceTreesAsLookup
// (object selectors) and ObjVerEx.ReplaceFiles (026 ObjectHelpers), the application's running status (026
// ScheduledRulesTaskManagerEx), TaskInfo.LatestActivity / ApplicationTaskInfo.ActivationTime (007 dashboard),
// ApplicationTaskInfo.TaskData with TaskDirective.Parse<T> (026 scheduled rules), placeholder members
// (ClientPlaceholderCommand.Chainable, IExpansionContext.Clone, TemplateContext from an ObjVerEx and
// PlaceholderTextEx.ExpandText(TemplateContext): 026 SelfPlaceholder, 044), MFSearchBuilder.FilterString (004) and
// LookupsExtensionMethods.IsEqual with EqualityCompareOptions (046), TimestampContext (026) and TaskQuery (010).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MFiles.VAF.AppTasks;
using MFilesAPI;
using Newtonsoft.Json;

namespace MFiles.VAF.Common
{
    public static class SearchConditionsStatusExtender
    {
        /// <summary>Adds the condition "status field (object type, id, version, deleted, ...) compares to value".</summary>
        public static SearchConditions AddStatusCondition(this SearchConditions conditions, MFStatusType statusType, MFConditionType conditionType, MFDataType dataType, object value)
        {
            var c = new SearchCondition { ConditionType = conditionType };
            c.Expression.SetStatusValueExpression(statusType);
            var tv = new TypedValue();
            if (value == null) tv.SetValueToNULL(dataType);
            else tv.SetValue(dataType, value);
            c.TypedValue = tv;
            conditions.Add(-1, c);
            return conditions;
        }
    }

    public partial class ObjVerEx
    {
        /// <summary>Follows the reference expression (see ExpandReferenceTree) and gives the first object it reaches, or null.</summary>
        public ObjVerEx ExpandReferenceTreesAsLookup(string expression, bool latest = true)
            => ExpandReferenceTree(expression, latest).FirstOrDefault();

        /// <summary>Replaces the files of the (checked-out) object with the given ones; null leaves the files as they are.</summary>
        public void ReplaceFiles(SourceObjectFiles files)
        {
            if (files == null) return;
            var ops = Vault.ObjectFileOperations;
            var current = ObjVer;
            foreach (ObjectFile f in ops.GetFiles(current).Cast<ObjectFile>().ToList())
                current = ops.RemoveFile(current, f.FileVer).ObjVer;
            foreach (SourceObjectFile f in files)
                ops.AddFile(current, f.Title, f.Extension, f.SourceFilePath);
            Refresh();
        }
    }
}

namespace MFiles.VAF
{
    /// <summary>Where the application is in its life cycle.</summary>
    public enum ApplicationRunningStatus { notStarted, starting, started, stopping, stopped }

    public abstract partial class VaultApplicationBase
    {
        public ApplicationRunningStatus ApplicationRunningStatus { get; protected set; } = ApplicationRunningStatus.notStarted;
    }
}

namespace MFiles.VAF.AppTasks
{
    public partial class ApplicationTaskInfo
    {
        /// <summary>The stored directive (UTF-8 JSON), as the server hands it out.</summary>
        public byte[] TaskData => DirectiveJson == null ? null : Encoding.UTF8.GetBytes(DirectiveJson);
    }

    public partial class TaskInfo<TDirective>
    {
        /// <summary>When the task last changed: completed, else activated, else created.</summary>
        public DateTime LatestActivity => CompletedTimestamp ?? (ActivationTimestamp > CreatedTimestamp ? ActivationTimestamp : CreatedTimestamp);
    }

    public partial class TaskDirective
    {
        /// <summary>Reads a directive of type T from stored task data (null for no data).</summary>
        public static T Parse<T>(byte[] data) where T : TaskDirective
        {
            if (data == null || data.Length == 0) return null;
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data), TaskManager.JsonSettings);
        }
    }
}

namespace MFiles.VAF.AppTasks
{
    public partial class ApplicationTaskInfo
    {
        /// <summary>When the task is (or was) due to run (007 module dashboard).</summary>
        public DateTime ActivationTime => ActivationTimestamp;
    }
}

namespace MFiles.VAF.Placeholders
{
    // Placeholder members that 026 SelfPlaceholder and 044 EmbeddedDashboardsRule call.
    public partial class ClientPlaceholderCommand
    {
        /// <summary>Whether further levels may follow this command in a placeholder path.</summary>
        public bool Chainable { get; set; } = true;
    }

    public static class ExpansionContextExtensions
    {
        /// <summary>A shallow copy of the context: same kind, same items.</summary>
        public static IExpansionContext Clone(this IExpansionContext context)
        {
            if (context == null) return null;
            IExpansionContext copy;
            try { copy = (IExpansionContext)Activator.CreateInstance(context.GetType()); }
            catch (MissingMethodException) { return context; }
            if (copy is System.Collections.IList list)
                foreach (var item in context) list.Add(item);
            return copy;
        }
    }

    public partial class TemplateContext
    {
        /// <summary>The template context of one object (its vault and the object).</summary>
        public static explicit operator TemplateContext(MFiles.VAF.Common.ObjVerEx obj)
            => obj == null ? null : new TemplateContext { Vault = obj.Vault, Object = obj };
    }
}

namespace MFiles.VAF.Placeholders
{
    public partial class PlaceholderTextEx<TEnvironment>
    {
        /// <summary>Expands the template for the context's object (044 EmbeddedDashboardsRule passes a TemplateContext).</summary>
        public string ExpandText(TemplateContext context, PlaceholderTemplateSettings settings = null)
            => new TEnvironment().Expand(Template, context?.Object, settings).Text;
    }
}

namespace MFiles.VAF.Common
{
    public partial class MFSearchBuilder
    {
        /// <summary>The builder's conditions as one text (expression, operator, value per condition; 004 AutoNumber keys its
        /// per-group counters with it): the same conditions give the same text.</summary>
        public string FilterString => string.Join(";", Conditions.Cast<SearchCondition>().Select(c =>
        {
            var e = c.Expression;
            string expr;
            switch (e.Type)
            {
                case MFExpressionType.MFExpressionTypePropertyValue: expr = "P" + e.DataPropertyValuePropertyDef; break;
                case MFExpressionType.MFExpressionTypeStatusValue: expr = "S" + (int)e.DataStatusValueType; break;
                case MFExpressionType.MFExpressionTypeTypedValue: expr = "T" + (int)e.DataTypedValueDataType + "." + e.DataTypedValueValueList; break;
                default: expr = e.Type.ToString(); break;
            }
            var tv = c.TypedValue;
            var value = tv == null || tv.IsNULL() ? ""
                : tv.DataType == MFDataType.MFDatatypeLookup || tv.DataType == MFDataType.MFDatatypeMultiSelectLookup
                    ? string.Join(",", tv.GetValueAsLookups().Cast<Lookup>().Select(l => l.Item))
                    : tv.GetValueAsUnlocalizedText();
            return expr + " " + (int)c.ConditionType + " " + value;
        }));
    }
}

namespace MFiles.VAF.Common
{
    /// <summary>How two collections are compared (046 XmlProcessingModule compares multi-select lookups as sets).</summary>
    [Flags]
    public enum EqualityCompareOptions { None = 0, IgnoreOrdering = 1, IgnoreVersions = 2 }

    public static partial class LookupsExtensionMethods
    {
        /// <summary>Whether the two lookup lists name the same items (and versions, unless IgnoreVersions), in the same
        /// order unless IgnoreOrdering. Two nulls are equal; null and an empty list are equal.</summary>
        public static bool IsEqual(this Lookups lookups, Lookups other, EqualityCompareOptions options = EqualityCompareOptions.None)
        {
            var a = (lookups?.Cast<Lookup>() ?? Enumerable.Empty<Lookup>()).Where(l => l != null)
                .Select(l => (options & EqualityCompareOptions.IgnoreVersions) != 0 ? l.Item + "" : l.Item + "/" + l.Version).ToList();
            var b = (other?.Cast<Lookup>() ?? Enumerable.Empty<Lookup>()).Where(l => l != null)
                .Select(l => (options & EqualityCompareOptions.IgnoreVersions) != 0 ? l.Item + "" : l.Item + "/" + l.Version).ToList();
            if (a.Count != b.Count) return false;
            if ((options & EqualityCompareOptions.IgnoreOrdering) != 0) { a.Sort(StringComparer.Ordinal); b.Sort(StringComparer.Ordinal); }
            return a.SequenceEqual(b);
        }
    }
}

namespace MFiles.VAF.Placeholders
{
    /// <summary>Timestamps produced by a placeholder level (026 CommonTimestampPlaceholderBase).</summary>
    public partial class TimestampContext : List<DateTime>, IExpansionContext
    {
        public TimestampContext() { }
        public TimestampContext(IEnumerable<DateTime> items) : base(items ?? Enumerable.Empty<DateTime>()) { }
        public MFiles.VAF.Configuration.Placeholders.ExpansionContextType ContextType => MFiles.VAF.Configuration.Placeholders.ExpansionContextType.Time;
    }
}

namespace MFiles.VAF.AppTasks
{
    /// <summary>A filter over the task manager's tasks by state, task type and queue (010 TriggerBasedModule run-once tasks).
    /// Each criterion left unset matches every task.</summary>
    public partial class TaskQuery
    {
        private readonly List<MFTaskState> states = new List<MFTaskState>();
        private readonly List<string> types = new List<string>();
        private readonly List<string> queues = new List<string>();

        public TaskQuery TaskState(params MFTaskState[] taskStates) { if (taskStates != null) states.AddRange(taskStates); return this; }
        public TaskQuery TaskType(params string[] taskTypes) { if (taskTypes != null) types.AddRange(taskTypes.Where(t => t != null)); return this; }
        public TaskQuery Queue(params string[] queueIds) { if (queueIds != null) queues.AddRange(queueIds.Where(q => q != null)); return this; }

        public IEnumerable<TaskInfo<TDirective>> FindTasks<TDirective>(TaskManager taskManager) where TDirective : TaskDirective
        {
            if (taskManager == null) return Enumerable.Empty<TaskInfo<TDirective>>();
            return taskManager.GetAllTasks()
                .Where(t => states.Count == 0 || states.Contains(t.State))
                .Where(t => types.Count == 0 || types.Contains(t.TaskType, StringComparer.OrdinalIgnoreCase))
                .Where(t => queues.Count == 0 || queues.Contains(t.QueueID, StringComparer.OrdinalIgnoreCase))
                .Select(TaskInfo<TDirective>.From)
                .ToList();
        }
    }
}
