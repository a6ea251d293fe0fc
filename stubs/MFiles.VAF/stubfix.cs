// Stand-in for members of the M-Files Vault Application Framework (MFiles.VAF) written from their callers:
// SearchConditions.AddStatusCondition (007/026 status-field conditions), ObjVerEx.ExpandReferenceTreesAsLookup
// (object selectors) and ObjVerEx.ReplaceFiles (026 ObjectHelpers), the application's running status (026
// ScheduledRulesTaskManagerEx), TaskInfo.LatestActivity (007 dashboard), ApplicationTaskInfo.TaskData with
// TaskDirective.Parse<T> (026 scheduled rules).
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
