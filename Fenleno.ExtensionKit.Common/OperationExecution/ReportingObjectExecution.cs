/*
 * Collects per-object outcomes of a batch operation over M-Files objects and turns them into a log
 * line, an HTML email body or a CSV stream. Callers report each object through
 * SetObjectOperationResult, which passes the result to the base class and also keeps the reason
 * for partial successes, failures and skips in three dictionaries. The three report methods read
 * the base class's Items and Results for the counts, and these dictionaries for the per-object
 * lines. Results must be recorded before a report is built, because each report only reads the
 * state present when it is called.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Newtonsoft.Json;
using NLog;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Fenleno.ExtensionKit.Common.OperationExecution
{
    /// <summary>
    /// Adds reporting on top of ObjectBasedExecution and serves as the IReportingExecution
    /// implementation, so all result bookkeeping shared with the base must go through
    /// SetObjectOperationResult.
    /// </summary>
    public class ReportingObjectExecution : ObjectBasedExecution, IReportingExecution
    {
        /// <summary>
        /// One static NLog logger for the class; LogObjectOperationResults writes its whole summary
        /// to it as a single Info entry.
        /// </summary>
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Email text is always the HTML variant; changing the format here changes what every
        /// IReportingExecution consumer sends.
        /// </summary>
        public string GenerateEmailBody()
        {
            return GenerateHtmlEmailBody();
        }

        // Store object-specific messages for reporting
        public Dictionary<ObjVerEx, string> FailedObjects { get; } = new Dictionary<ObjVerEx, string>();
        public Dictionary<ObjVerEx, string> SkippedObjects { get; } = new Dictionary<ObjVerEx, string>();
        public Dictionary<ObjVerEx, string> PartiallySucceededObjects { get; } = new Dictionary<ObjVerEx, string>();

        /// <summary>
        /// Operation and item default to "Execution" and "object"; the reports lower-case or
        /// pluralise them by appending "s", as in "objects".
        /// </summary>
        public ReportingObjectExecution(
            IEnumerable<ObjVerEx> items,
            string operation = "Execution",
            string item = "object"
        )
            : base(items, operation, item) { }

        /// <summary>
        /// The base call runs first so Results is updated even for Succeeded and NotRun, which this
        /// switch ignores.
        /// </summary>
        public override void SetObjectOperationResult(
            ObjVerEx obj,
            OperationResult operationResult,
            string reason = null
        )
        {
            base.SetObjectOperationResult(obj, operationResult, reason);

            switch (operationResult)
            {
                case OperationResult.PartiallySucceeded:
                    // Reporting the same ObjVerEx twice with a non-success result keeps the latest
                    // reason. Succeeded and NotRun results are stored only by the base class.
                    PartiallySucceededObjects[obj] = reason;
                    break;
                case OperationResult.Failed:
                    FailedObjects[obj] = reason;
                    break;
                case OperationResult.Skipped:
                    SkippedObjects[obj] = reason;
                    break;
            }
        }

        /// <summary>
        /// Counts come from Results, while the total comes from Items, so they need not add up if
        /// some items were never given a result.
        /// </summary>
        public override void LogObjectOperationResults()
        {
            var total = Items?.Count ?? 0;
            var succeeded = Results?.Count(r => r.Value == OperationResult.Succeeded) ?? 0;
            var partially = Results?.Count(r => r.Value == OperationResult.PartiallySucceeded) ?? 0;
            var failed = Results?.Count(r => r.Value == OperationResult.Failed) ?? 0;
            var skipped = Results?.Count(r => r.Value == OperationResult.Skipped) ?? 0;
            var notRun = Results?.Count(r => r.Value == OperationResult.NotRun) ?? 0;

            // For example, with 5 items, 3 succeeded and 2 failed, this reads "Out of 5 objects
            // that were found, execution succeeded for 3, partially succeded for 0, failed for 2,
            // skipped for 0, and was not run for 0."
            var log =
                $"Out of {total} {ItemType?.ToLower()}s that were found, {Operation?.ToLower()} succeeded for {succeeded}, "
                + $"partially succeded for {partially}, failed for {failed}, skipped for {skipped}, and was not run for {notRun}.";

            // Each non-empty category adds a heading and one "  - Title (ID: n)" line per object;
            // reasons are left out of the log and only appear in the HTML and CSV reports.
            if (PartiallySucceededObjects.Any())
            {
                log += $"\nPartially succeded {ItemType}s:\n  - " + string.Join(
                    "\n  - ",
                    PartiallySucceededObjects.Select(
                            o => $"{o.Key.Title} (ID: {o.Key.ObjVer.ID})"
                        )
                        .ToList()
                );
            }

            if (FailedObjects.Any())
            {
                log += $"\nFailed {ItemType?.ToLower()}s:\n  - " + string.Join(
                    "\n  - ",
                    FailedObjects.Select(o => $"{o.Key.Title} (ID: {o.Key.ObjVer.ID})").ToList()
                );
            }

            if (SkippedObjects.Any())
            {
                log += $"\nSkipped {ItemType?.ToLower()}s:\n  - " + string.Join(
                    "\n  - ",
                    SkippedObjects.Select(o => $"{o.Key.Title} (ID: {o.Key.ObjVer.ID})").ToList()
                );
            }

            // Built into one string so the summary and all object lists appear as one log entry
            // rather than many.
            Log.Info(log);
        }

        /// <summary>
        /// Builds a self-contained HTML document: a heading, a list of six counters, then one list
        /// for each of the partially succeeded, failed and skipped categories that has entries.
        /// </summary>
        public string GenerateHtmlEmailBody()
        {
            // Basic metrics
            int total = Items?.Count ?? 0;
            // Same counting as the log summary; Items or Results being null makes the figures zero
            // instead of throwing.
            int succeeded = Results?.Count(r => r.Value == OperationResult.Succeeded) ?? 0;
            int partially = Results?.Count(r => r.Value == OperationResult.PartiallySucceeded) ?? 0;
            int failed = Results?.Count(r => r.Value == OperationResult.Failed) ?? 0;
            int skipped = Results?.Count(r => r.Value == OperationResult.Skipped) ?? 0;
            int notRun = Results?.Count(r => r.Value == OperationResult.NotRun) ?? 0;

            // Build HTML
            var sb = new StringBuilder();
            sb.AppendLine("<html><body>");

            // Title or heading
            sb.AppendLine($"<p><strong>Operation report:</strong> {Operation} on {ItemType}s</p>");
            sb.AppendLine("<hr/>");

            // List of global stats
            sb.AppendLine("<ul>");
            sb.AppendLine($"<li><strong>Total {ItemType}s:</strong> {total}</li>");
            sb.AppendLine($"<li><strong>Succeeded:</strong> {succeeded}</li>");
            sb.AppendLine($"<li><strong>Partially succeeded:</strong> {partially}</li>");
            sb.AppendLine($"<li><strong>Failed:</strong> {failed}</li>");
            sb.AppendLine($"<li><strong>Skipped:</strong> {skipped}</li>");
            sb.AppendLine($"<li><strong>Not Run:</strong> {notRun}</li>");
            sb.AppendLine("</ul>");

            // Partially Succeeded with objects
            if (PartiallySucceededObjects.Any())
            {
                sb.AppendLine("<p><strong>Partially succeeded objects:</strong></p>");
                sb.AppendLine("<ul>");
                // Titles and reasons pass through HtmlEncode, so a title containing "<" or "&"
                // shows as text instead of breaking the markup; a null reason becomes an empty
                // string.
                foreach (var kvp in PartiallySucceededObjects)
                {
                    sb.AppendLine(
                        $"<li>{WebUtility.HtmlEncode(kvp.Key.Title)} " +
                        $"(ID: {kvp.Key.ObjVer.ID}, Version: {kvp.Key.ObjVer.Version}, " +
                        $"Reason: {WebUtility.HtmlEncode(kvp.Value)})</li>"
                    );
                }
                sb.AppendLine("</ul>");
            }

            // Failed objects
            if (FailedObjects.Any())
            {
                sb.AppendLine("<p><strong>Failed objects:</strong></p>");
                sb.AppendLine("<ul>");
                // Unlike the log, each entry here also shows the object version and the stored
                // reason.
                foreach (var kvp in FailedObjects)
                {
                    sb.AppendLine(
                        $"<li>{WebUtility.HtmlEncode(kvp.Key.Title)} " +
                        $"(ID: {kvp.Key.ObjVer.ID}, Version: {kvp.Key.ObjVer.Version}, " +
                        $"Reason: {WebUtility.HtmlEncode(kvp.Value)})</li>"
                    );
                }

                sb.AppendLine("</ul>");
            }

            // Skipped objects
            if (SkippedObjects.Any())
            {
                sb.AppendLine("<p><strong>Skipped objects:</strong></p>");
                sb.AppendLine("<ul>");
                foreach (var kvp in SkippedObjects)
                {
                    sb.AppendLine(
                        $"<li>{WebUtility.HtmlEncode(kvp.Key.Title)} " +
                        $"(ID: {kvp.Key.ObjVer.ID}, Version: {kvp.Key.ObjVer.Version}, " +
                        $"Reason: {WebUtility.HtmlEncode(kvp.Value)})</li>"
                    );
                }

                sb.AppendLine("</ul>");
            }

            sb.AppendLine("</body></html>");

            return sb.ToString();
        }

        /// <summary>
        /// Returns a readable in-memory CSV: seven summary rows, two blank lines, a header row,
        /// then one row for each partially succeeded, failed or skipped result.
        /// </summary>
        public Stream GenerateCsvReportStream()
        {
            // 1) Create an in-memory stream
            var stream = new MemoryStream();
            // StreamWriter buffers its output, so nothing reaches the MemoryStream until the Flush
            // near the end.
            var writer = new StreamWriter(stream);

            // 2) Write summary (stats) first
            var total = Items?.Count ?? 0;
            var succeeded = Results?.Count(r => r.Value == OperationResult.Succeeded) ?? 0;
            var partially = Results?.Count(r => r.Value == OperationResult.PartiallySucceeded) ?? 0;
            var failed = Results?.Count(r => r.Value == OperationResult.Failed) ?? 0;
            var skipped = Results?.Count(r => r.Value == OperationResult.Skipped) ?? 0;
            var notRun = Results?.Count(r => r.Value == OperationResult.NotRun) ?? 0;

            // Summary rows are two-column "label,value" pairs; the object table below has six
            // columns, so readers must treat the two sections separately.
            writer.WriteLine($"Operation,{Operation} on {ItemType}s");
            writer.WriteLine($"Total {ItemType}s,{total}");
            writer.WriteLine($"Succeeded,{succeeded}");
            writer.WriteLine($"Partially succeeded,{partially}");
            writer.WriteLine($"Failed,{failed}");
            writer.WriteLine($"Skipped,{skipped}");
            writer.WriteLine($"Not Run,{notRun}");
            writer.WriteLine(); // blank lines to separate summary from table
            writer.WriteLine();

            // 3) Write a header row for the object-level data
            writer.WriteLine("Object ID,Object Version,Title,Class,Result,Reason");

            // 4) Write a row for each object that did not fully succeed
            foreach (
                var kvp in Results
                    ?.Where(
                        r =>
                            r.Value == OperationResult.PartiallySucceeded
                            || r.Value == OperationResult.Failed
                            || r.Value == OperationResult.Skipped
                    )
                    ?? Enumerable.Empty<KeyValuePair<string, OperationResult>>()
            )
            {
                // Find the item by key in the Items collection
                var foundObject = Items?.Find(i => GetKey(i) == kvp.Key);
                // A result whose key matches no item through GetKey produces no row, so the table
                // can hold fewer rows than the summary counts.
                if (foundObject == null)
                {
                    // If it's not found, skip it
                    continue;
                }

                // Now retrieve its title or other data
                var id = foundObject.ObjVer.ID;
                var version = foundObject.ObjVer.Version;
                // Title, class and result text go through EscapeCsv; ID and version are numbers
                // and are written as they are.
                var title = EscapeCsv(foundObject.Title);
                // The class column is the display text of the built-in Class property, not its
                // numeric ID.
                var @class = EscapeCsv(foundObject.GetPropertyText(MFBuiltInPropertyDef.MFBuiltInPropertyDefClass));
                // The enum name, such as "Failed", is written so the column matches the result
                // categories.
                var resultVal = EscapeCsv(kvp.Value.ToString());

                // Find a reason from FailedObjects, SkippedObjects, etc.
                var reason = GetReasonFromResults(kvp, foundObject);

                // CSV row
                writer.WriteLine($"{id},{version},{title},{@class},{resultVal},{reason}");
            }

            // 5) Finish
            writer.Flush();
            // Rewinds so the caller reads from the first byte; without it a reader would start at
            // the end and see nothing.
            stream.Position = 0;
            // The stream is handed over to the caller, who owns it from here and is responsible
            // for disposing it.
            return stream;
        }

        // Finds an object's reason from the relevant dictionaries
        private string GetReasonFromResults(KeyValuePair<string, OperationResult> kvp, ObjVerEx obj)
        {
            // Stays empty when the matching dictionary holds no entry for this object, which gives
            // an empty Reason cell.
            var reason = "";

            // Only one of the three branches can match a given result, and the reason it finds is
            // escaped for CSV before it is returned.
            if (kvp.Value == OperationResult.PartiallySucceeded)
            {
                if (PartiallySucceededObjects.TryGetValue(obj, out var val))
                {
                    reason = EscapeCsv(val);
                }
            }

            if (kvp.Value == OperationResult.Failed)
            {
                if (FailedObjects.TryGetValue(obj, out var val))
                {
                    reason = EscapeCsv(val);
                }
            }

            if (kvp.Value == OperationResult.Skipped)
            {
                if (SkippedObjects.TryGetValue(obj, out var val))
                {
                    reason = EscapeCsv(val);
                }
            }

            return reason;
        }

        // Helper to escape CSV strings
        private string EscapeCsv(string input)
        {
            // Null and empty both become an empty cell, so callers never write the text "null".
            if (string.IsNullOrEmpty(input))
            {
                return "";
            }

            // Enclose strings in quotes if they contain commas, quotes, or line breaks
            if (input.Contains(',')
                || input.Contains('"')
                || input.Contains('\n')
                || input.Contains('\r'))
            {
                // Quotes are doubled and the whole value wrapped, for example Say "hi", ok becomes
                // "Say ""hi"", ok".
                input = input.Replace("\"", "\"\"");
                return $"\"{input}\"";
            }

            // Values without commas, quotes or line breaks are written unquoted.
            return input;
        }
    }
}
