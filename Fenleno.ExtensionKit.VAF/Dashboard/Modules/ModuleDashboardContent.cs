/*
 * Builds the HTML for one module's dashboard panel from values passed to the constructor; nothing
 * is fetched here. Generate wraps whatever GenerateHtml returns in an XML fragment, and
 * GenerateHtml writes the intro paragraph and then the background-tasks part, in that order. The
 * intro shows the module's enabled state, event ID and description. The tasks part shows either
 * the fetch error with its stack trace or a table of rule-execution tasks. ToTimeOffset turns each
 * task's activation time into short relative text for the table.
 */
using MFiles.VAF.AppTasks;
using MFiles.VAF.Configuration.Domain.Dashboards;
using MFiles.VAF.Extensions;
using MFiles.VAF.Extensions.Dashboards;
using MFiles.VAF.Extensions.ExtensionMethods;
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.TaskDirectives;
using Fenleno.ExtensionKit.Module.Modules;

namespace Fenleno.ExtensionKit.VAF.Dashboard.Modules
{
    /// <summary>
    /// Dashboard content for a single module; all properties are public so callers can replace data
    /// after construction.
    /// </summary>
    public class ModuleDashboardContent : BaseDashboardContent
    {
        protected readonly Vault Vault;

        public IEKModule Module { get; set; }

        public IEnumerable<TaskInfo<TaskDirective>> TaskExecutions { get; set; }

        public Exception TaskExecutionsFetchError { get; set; }

        public Exception EventsFetchError { get; set; }

        public bool DashboardLoggingEnabled { get; set; }

        public ModuleDashboardContent(Vault vault, IEKModule module, IEnumerable<TaskInfo<TaskDirective>> taskExecutions, Exception moduleTasksFetchError, bool dashboardLoggingEnabled)
        {
            Vault = vault;
            TaskExecutionsFetchError = moduleTasksFetchError;
            this.Module = module;
            DashboardLoggingEnabled = dashboardLoggingEnabled;
            TaskExecutions = taskExecutions;
        }

        public override XmlDocumentFragment Generate(XmlDocument xml)
        {
            // A null document yields a null fragment rather than an exception.
            var node = xml?.CreateDocumentFragment();

            if (node != null)
            {
                var html = GenerateHtml();
                // InnerXml parses the string as XML, so all generated markup has to be
                // well-formed, which is why line breaks are written as self-closing br elements.
                node.InnerXml = html ?? string.Empty;
            }

            return node;
        }

        /// <summary>
        /// Virtual so derived dashboards can add or reorder parts; the base writes the intro before
        /// the tasks.
        /// </summary>
        protected virtual string GenerateHtml()
        {
            StringBuilder html = new StringBuilder();

            AddIntroPart(html);
            AddBackgroundTasksPart(html);

            return html.ToString();
        }

        protected void AddIntroPart(StringBuilder html)
        {
            if (html != null)
            {
                html.AppendLine(GenerateIntroParagraph(this.Module));
            }
        }

        protected void AddBackgroundTasksPart(StringBuilder html)
        {
            // A null TaskExecutions is treated as empty, and the sequence is read once into a list
            // so the checks below and the table all use the same snapshot.
            List<TaskInfo<TaskDirective>> executions = (TaskExecutions ?? new List<TaskInfo<TaskDirective>>()).ToList();

            // With no executions and no error the whole section, heading included, is left out.
            if (executions.Any() || TaskExecutionsFetchError != null)
            {
                if (html != null)
                {
                    html.AppendLine("<h4>Background tasks</h4>");
                }
            }

            // A fetch error takes precedence: even if some executions were supplied, only the
            // error is shown.
            if (TaskExecutionsFetchError != null)
            {
                if (html != null)
                {
                    // Both the message chain and the stack trace are HTML-encoded, and the stack
                    // trace's newlines become br elements so each frame sits on its own line.
                    html.AppendLine("<p>" + WebUtility.HtmlEncode(OtherHelpers.GetAllExceptionMessages(TaskExecutionsFetchError)) + "<br/>" + WebUtility.HtmlEncode(TaskExecutionsFetchError.StackTrace)?.Replace("\n", "<br/>") + "</p>");
                }
            }
            else if (executions.Any())
            {
                if (html != null)
                {
                    html.AppendLine(GenerateTasksTable(executions));
                }
            }
        }

        private static string GenerateTasksTable(IEnumerable<TaskInfo<TaskDirective>> executions)
        {
            DashboardTable table = new DashboardTable();

            // Table styling uses the shared PrimaryColor, while each row's colour is overridden
            // per state below.
            table.Styles.Add("align", "right");

            table.Styles.Add("color", PrimaryColor);
            table.Styles.Add("font-size", "12px");

            table.AddRow(DashboardTableRowType.Header).AddCells(new DashboardCustomContent("Task"), new DashboardCustomContent("State"), new DashboardCustomContent("Time"), new DashboardCustomContent("Source object"), new DashboardCustomContent("Rules"));

            // Most recent activity first.
            foreach (var execution in executions.OrderByDescending(e => e.LatestActivity))
            {
                // Only rule-execution tasks get a row; other directive types are skipped, so the
                // table may end up with just its header.
                if (execution.DirectiveType == typeof(ExecuteRuleTaskDirective))
                {
                    var directive = execution.Directive as ExecuteRuleTaskDirective;
                    if (directive != null)
                    {
                        var taskCell = new DashboardCustomContentEx(WebUtility.HtmlEncode(execution.TaskId));
                        taskCell.Styles.AddOrUpdate("width", "1%");
                        taskCell.Styles.AddOrUpdate("white-space", "nowrap");

                        // Drops the enum name's prefix, e.g. MFTaskStateWaiting is shown as
                        // Waiting.
                        var stateCell = new DashboardCustomContentEx(WebUtility.HtmlEncode(execution.State.ToString().Substring(@"MFTaskState".Length)));
                        stateCell.Styles.AddOrUpdate("width", "1%");
                        stateCell.Styles.AddOrUpdate("white-space", "nowrap");

                        // A waiting task's activation time is its next run; for every other state
                        // it is treated as the last run.
                        var runningCell = new DashboardCustomContentEx(ToTimeOffset(execution.ActivationTime, execution.State == MFTaskState.MFTaskStateWaiting ? DateTimeRepresentationOf.NextRun : DateTimeRepresentationOf.LastRun));
                        runningCell.Styles.AddOrUpdate("width", "1%");
                        runningCell.Styles.AddOrUpdate("white-space", "nowrap");
                        // The tooltip keeps the exact timestamp, since the cell text is relative.
                        runningCell.Attributes.Add("title", execution.ActivationTime.ToString("yyyy-MM-dd HH:mm:ss"));

                        var sourceObjCell = new DashboardCustomContentEx(WebUtility.HtmlEncode(directive.SourceObjIDString));
                        sourceObjCell.Styles.AddOrUpdate("width", "1%");
                        sourceObjCell.Styles.AddOrUpdate("white-space", "nowrap");

                        // Lists the first item of each rule tuple, comma-separated; a null Rules
                        // collection gives an empty cell.
                        var rulesCell = new DashboardCustomContentEx(WebUtility.HtmlEncode(string.Join(", ", directive.Rules?.Select(x => x.Item1) ?? new string[] { })));
                        rulesCell.Styles.AddOrUpdate("width", "1%");
                        rulesCell.Styles.AddOrUpdate("white-space", "nowrap");

                        var row = table.AddRow();
                        row.Styles.AddOrUpdate("color", GetRowColor(execution.State));
                        row.AddCells(taskCell, stateCell, runningCell, sourceObjCell, rulesCell);
                    }
                }
            }

            return DashboardHelper.ToXmlString(table, false);
        }

        private static string GenerateIntroParagraph(IEKModule module)
        {
            StringBuilder html = new StringBuilder();

            // A null module is shown as enabled, with an empty event ID and description.
            bool isEnabled = module?.Enabled ?? true;

            html.Append("<p>");

            // A coloured glyph marks the state, OkColor when enabled and DisabledColor otherwise.
            html.Append("<span style='color: " + (isEnabled ? OkColor : DisabledColor) + "'>&#11044;</span> ");
            html.Append("Module is " + (isEnabled ? "enabled" : "disabled") + ".");
            html.Append("<br/>");
            html.Append(string.Format("EventID: {0}", module?.EventId));
            html.Append("<br/>");
            html.Append(WebUtility.HtmlEncode(module?.Description));
            html.Append("</p>");

            return html.ToString();
        }

        /// <summary>
        /// Returns relative text for a time, worded according to whether it is a last run or a next
        /// run.
        /// </summary>
        internal static string ToTimeOffset(DateTime? value, DateTimeRepresentationOf representation = DateTimeRepresentationOf.LastRun)
        {
            if (!value.HasValue)
            {
                if (representation == DateTimeRepresentationOf.NextRun)
                {
                    return "Not scheduled";
                }

                return "Not run";
            }

            // ToUniversalTime treats an Unspecified kind as local time; the difference is taken in
            // UTC, and localDate is kept only for display.
            var utcDate = value.Value.ToUniversalTime();
            var localDate = utcDate.ToLocalTime();
            var difference = utcDate.Subtract(DateTime.UtcNow);
            // Negative means the time lies in the past.
            var isNegative = difference < TimeSpan.Zero;

            string s;

            // Only an exact zero difference counts as now.
            if (difference.TotalSeconds == 0)
            {
                if (representation == DateTimeRepresentationOf.NextRun)
                {
                    return "Due now";
                }
                else
                {
                    return "Now";
                }
            }

            if (isNegative)
            {
                // From here on difference holds the size of the gap, and isNegative keeps its
                // direction.
                difference = new TimeSpan(difference.Ticks * -1);

                if (representation == DateTimeRepresentationOf.NextRun)
                {
                    // A next run that is more than 15 seconds late returns early, e.g. 90 seconds
                    // late gives "Overdue by 90s"; anything less reads as merely waiting.
                    if (difference > TimeSpan.FromSeconds(15))
                    {
                        return string.Format("Overdue by {0}s", (int)difference.TotalSeconds);
                    }
                    else
                    {
                        return "Waiting to be run";
                    }
                }
            }

            // Bands, each truncated to whole units: under 60 seconds in seconds, under 120 minutes
            // in minutes (so 90 minutes stays "90 minutes"), under 24 hours in hours, and beyond
            // that an absolute timestamp, returned at once.
            if (difference < TimeSpan.FromSeconds(60))
            {
                s = ((int)difference.TotalSeconds) + " seconds";
            }
            else if (difference < TimeSpan.FromMinutes(120))
            {
                s = ((int)difference.TotalMinutes) + " minutes";
            }
            else if (difference < TimeSpan.FromHours(24))
            {
                s = ((int)difference.TotalHours) + " hours";
            }
            else if (localDate.Date == DateTime.Now.ToLocalTime().Date)
            {
                return localDate.ToString("HH:mm:ss");
            }
            else
            {
                return localDate.ToString("yyyy-MM-dd HH:mm:ss");
            }

            // Example: a last run 150 seconds ago gives a difference of 150s, which falls in the
            // minutes band as "2 minutes", so the result is "2 minutes ago".
            if (isNegative)
            {
                if (representation == DateTimeRepresentationOf.NextRun)
                {
                    return "Overdue (expected " + s + " ago)";
                }
                else
                {
                    return s + " ago";
                }
            }

            // Future times show the clock time plus the gap, e.g. a run 3 hours ahead today reads
            // "At 14:05:00 server-time (in 3 hours)"; the date is added when the day differs.
            if (localDate.Date == DateTime.Now.ToLocalTime().Date)
            {
                return "At " + localDate.ToString("HH:mm:ss") + " server-time (in " + s + ")";
            }
            else
            {
                return "At " + localDate.ToString("HH:mm:ss") + " server-time on " + localDate.ToString("yyyy-MM-dd") + " (in " + s + ")";
            }
        }

        /// <summary>
        /// Failed tasks use ErrColor and canceled ones WarnColor; every other state keeps the
        /// table's PrimaryColor.
        /// </summary>
        private static string GetRowColor(MFTaskState taskState)
        {
            switch (taskState)
            {
                case MFTaskState.MFTaskStateFailed:
                    return ErrColor;
                case MFTaskState.MFTaskStateCanceled:
                    return WarnColor;
                default:
                    return PrimaryColor;
            }
        }
    }
}
