/*
 * Extends string-based operation tracking with per-item reasons, and reports the outcome of a run
 * as a log line, an HTML email body or a CSV stream. Each result passes through
 * SetObjectOperationResult. That method first lets the base class record it and then files the
 * reason under the partially succeeded, failed or skipped dictionary. All three reports count
 * outcomes from the base Results and take the total from Items. For their item lists, they read
 * reasons from these dictionaries. The reports therefore only list reasons for results that were
 * set through this override.
 */
using NLog;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Fenleno.ExtensionKit.Common.OperationExecution
{
    public class ReportingStringExecution : StringBasedExecution, IReportingExecution
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Item-to-reason maps, filled only by SetObjectOperationResult. A repeated item overwrites
        /// its earlier reason in the same map.
        /// </summary>
        public Dictionary<string, string> FailedItems { get; } = [];
        public Dictionary<string, string> SkippedItems { get; } = [];
        public Dictionary<string, string> PartiallySucceededItems { get; } = [];

        public ReportingStringExecution(IEnumerable<string> items, string operation = "Execution", string item = "item") : base(items, operation, item) { }

        public override void SetObjectOperationResult(string item, OperationResult operationResult, string reason = null)
        {
            // Succeeded and NotRun results reach only the base class and get no reason entry. A
            // null reason is stored as an empty string. Setting a new result for an item does not
            // remove it from a map it was added to earlier.
            base.SetObjectOperationResult(item, operationResult, reason);
            switch (operationResult)
            {
                case OperationResult.PartiallySucceeded:
                    PartiallySucceededItems[item] = reason ?? "";
                    break;
                case OperationResult.Failed:
                    FailedItems[item] = reason ?? "";
                    break;
                case OperationResult.Skipped:
                    SkippedItems[item] = reason ?? "";
                    break;
            }
        }

        /// <summary>
        /// Writes a single info log entry: a summary sentence followed by one indented list for
        /// each non-empty reason map. For example, 10 items with 7 succeeded, 2 failed and 1
        /// skipped produce the sentence, then a "Failed" block of two "item: reason" lines and a
        /// "Skipped" block of one.
        /// </summary>
        public override void LogObjectOperationResults()
        {
            // Missing Items or Results count as zero, so the report still renders.
            var total = Items?.Count() ?? 0;
            var succeeded = Results?.Count(r => r.Value == OperationResult.Succeeded) ?? 0;
            var partiallySucceeded = Results?.Count(r => r.Value == OperationResult.PartiallySucceeded) ?? 0;
            var failed = Results?.Count(r => r.Value == OperationResult.Failed) ?? 0;
            var skipped = Results?.Count(r => r.Value == OperationResult.Skipped) ?? 0;
            var notRun = Results?.Count(r => r.Value == OperationResult.NotRun) ?? 0;

            var report = $"Out of {total} {ItemType?.ToLower()}s that were found, {Operation?.ToLower()} succeeded for {succeeded}, " +
                         $"partially succeded for {partiallySucceeded}, failed for {failed}, skipped for {skipped}, and was not run for {notRun}.";

            if (PartiallySucceededItems.Any())
            {
                report += $"\nPartially succeded {ItemType}s:\n  - {string.Join("\n  - ", PartiallySucceededItems.Select(kvp => $"{kvp.Key}: {kvp.Value}"))}";
            }

            if (FailedItems.Any())
            {
                report += $"\nFailed {ItemType}s:\n  - {string.Join("\n  - ", FailedItems.Select(kvp => $"{kvp.Key}: {kvp.Value}"))}";
            }

            if (SkippedItems.Any())
            {
                report += $"\nSkipped {ItemType}s:\n  - {string.Join("\n  - ", SkippedItems.Select(kvp => $"{kvp.Key}: {kvp.Value}"))}";
            }

            Log.Info(report);
        }

        /// <summary>
        /// Kept as a plain entry point that simply returns the HTML form.
        /// </summary>
        public string GenerateEmailBody()
        {
            return GenerateHtmlEmailBody();
        }

        /// <summary>
        /// Builds a complete HTML document with a count list and, for each non-empty reason map, a
        /// list of items. Keys and reasons are HTML-encoded, so markup in item names shows as text.
        /// </summary>
        public string GenerateHtmlEmailBody()
        {
            var total = Items?.Count() ?? 0;
            var succeeded = Results?.Count(r => r.Value == OperationResult.Succeeded) ?? 0;
            var partiallySucceeded = Results?.Count(r => r.Value == OperationResult.PartiallySucceeded) ?? 0;
            var failed = Results?.Count(r => r.Value == OperationResult.Failed) ?? 0;
            var skipped = Results?.Count(r => r.Value == OperationResult.Skipped) ?? 0;
            var notRun = Results?.Count(r => r.Value == OperationResult.NotRun) ?? 0;

            var sb = new StringBuilder();
            sb.AppendLine("<html><body>");
            // Operation and ItemType are inserted here without encoding.
            sb.AppendLine("<p><strong>Operation report:</strong> " + Operation + " on " + ItemType + "s</p>");
            sb.AppendLine("<hr/>");

            sb.AppendLine("<ul>");
            sb.AppendLine($"<li><strong>Total {ItemType}s:</strong> {total}</li>");
            sb.AppendLine($"<li><strong>Succeeded:</strong> {succeeded}</li>");
            sb.AppendLine($"<li><strong>Partially succeeded:</strong> {partiallySucceeded}</li>");
            sb.AppendLine($"<li><strong>Failed:</strong> {failed}</li>");
            sb.AppendLine($"<li><strong>Skipped:</strong> {skipped}</li>");
            sb.AppendLine($"<li><strong>Not Run:</strong> {notRun}</li>");
            sb.AppendLine("</ul>");

            if (PartiallySucceededItems.Any())
            {
                sb.AppendLine("<p><strong>Partially succeeded items:</strong></p>");
                sb.AppendLine("<ul>");
                foreach (var kvp in PartiallySucceededItems)
                {
                    sb.AppendLine("<li>" + WebUtility.HtmlEncode(kvp.Key) + ", (Reason: " + WebUtility.HtmlEncode(kvp.Value) + ")</li>");
                }
                sb.AppendLine("</ul>");
            }

            if (FailedItems.Any())
            {
                sb.AppendLine("<p><strong>Failed items:</strong></p>");
                sb.AppendLine("<ul>");
                foreach (var kvp in FailedItems)
                {
                    sb.AppendLine("<li>" + WebUtility.HtmlEncode(kvp.Key) + ", (Reason: " + WebUtility.HtmlEncode(kvp.Value) + ")</li>");
                }
                sb.AppendLine("</ul>");
            }

            if (SkippedItems.Any())
            {
                sb.AppendLine("<p><strong>Skipped items:</strong></p>");
                sb.AppendLine("<ul>");
                foreach (var kvp in SkippedItems)
                {
                    sb.AppendLine("<li>" + WebUtility.HtmlEncode(kvp.Key) + ", (Reason: " + WebUtility.HtmlEncode(kvp.Value) + ")</li>");
                }
                sb.AppendLine("</ul>");
            }

            sb.AppendLine("</body></html>");

            return sb.ToString();
        }

        /// <summary>
        /// Returns an in-memory CSV. It starts with label/value summary rows and two blank lines,
        /// then an Item,Result,Reason header. One row follows for each partially succeeded, failed
        /// or skipped result, in the order of Results.
        /// </summary>
        public Stream GenerateCsvReportStream()
        {
            // The writer is left open, because disposing it would also close the stream that is
            // returned.
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);

            var total = Items?.Count() ?? 0;
            var succeeded = Results?.Count(r => r.Value == OperationResult.Succeeded) ?? 0;
            var partiallySucceeded = Results?.Count(r => r.Value == OperationResult.PartiallySucceeded) ?? 0;
            var failed = Results?.Count(r => r.Value == OperationResult.Failed) ?? 0;
            var skipped = Results?.Count(r => r.Value == OperationResult.Skipped) ?? 0;
            var notRun = Results?.Count(r => r.Value == OperationResult.NotRun) ?? 0;

            writer.WriteLine($"Operation,{Operation} on {ItemType}s");
            writer.WriteLine($"Total {ItemType}s,{total}");
            writer.WriteLine($"Succeeded,{succeeded}");
            writer.WriteLine($"Partially succeeded,{partiallySucceeded}");
            writer.WriteLine($"Failed,{failed}");
            writer.WriteLine($"Skipped,{skipped}");
            writer.WriteLine($"Not Run,{notRun}");
            writer.WriteLine();
            writer.WriteLine();


            writer.WriteLine("Item,Result,Reason");

            foreach (var result in (Results ?? Enumerable.Empty<KeyValuePair<string, OperationResult>>())
                .Where(r => r.Value == OperationResult.PartiallySucceeded || r.Value == OperationResult.Failed || r.Value == OperationResult.Skipped))
            {
                var item = result.Key;
                var resultStatus = result.Value.ToString();
                var reason = GetReasonFromResults(result, item);

                writer.WriteLine($"{EscapeCsv(item)},{resultStatus},{EscapeCsv(reason)}");
            }

            // Flushing pushes buffered text into the stream, and rewinding lets the caller read
            // from the start.
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Looks up the reason in the map that matches the result. When the item is missing there,
        /// TryGetValue leaves reason null, and EscapeCsv turns that into an empty field.
        /// </summary>
        private string GetReasonFromResults(KeyValuePair<string, OperationResult> result, string item)
        {
            string reason = "";

            if (result.Value == OperationResult.PartiallySucceeded)
            {
                PartiallySucceededItems.TryGetValue(item, out reason);
            }

            if (result.Value == OperationResult.Failed)
            {
                FailedItems.TryGetValue(item, out reason);
            }

            if (result.Value == OperationResult.Skipped)
            {
                SkippedItems.TryGetValue(item, out reason);
            }

            return reason;
        }

        /// <summary>
        /// Applies CSV quoting. A field with a comma, quote or line break is wrapped in quotes with
        /// inner quotes doubled, so a,"b" becomes "a,""b""". Null or empty input gives an empty
        /// field.
        /// </summary>
        private string EscapeCsv(string input)
        {
            if (string.IsNullOrEmpty(input)) return "";
            if (input.Contains(',') || input.Contains('"') || input.Contains('\n') || input.Contains('\r'))
            {
                input = input.Replace("\"", "\"\"");
                return $"\"{input}\"";
            }

            return input;
        }


    }
}
