/*
 * Drives the host end to end from text. Each test builds a Host over a StringWriter, hands Run the
 * vault, configuration and script JSON, and then checks either the printed transcript or the
 * application state the host keeps after Run returns. The example files are found from this source
 * file's build-time path, so the tests depend on the repository layout and not on the working
 * directory.
 */
using System.IO;
using System.Linq;
using Fenleno.ExtensionKit.VAF;
using Fenleno.VaultHost;
using Xunit;

namespace Fenleno.ExtensionKit.Tests
{
    // Fenleno.ExtensionKit.VAF through the host with the example vault, configuration and script: install and start VaultApplication,
    // raise events, call the "ExecuteAndCommit" extension method and the "Execute RunOnce rules" command, render the
    // dashboard. The licence stays refused, so the rules stop at the modules' Enabled check and the objects stay as they were.
    [Collection("VaultHost")]
    public class VaultHostTests
    {
        /// <summary>
        /// Reads the whole file again on each call, with nothing cached; a missing example makes
        /// File.ReadAllText throw and fails the test.
        /// </summary>
        private static string Example(string name) => File.ReadAllText(Path.Combine(FindRoot(), "examples", name));

        // The examples lie at the repository root, two folders above this source file.
        private static string FindRoot([System.Runtime.CompilerServices.CallerFilePath] string here = "")
            => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", ".."));

        [Fact]
        public void StartsTheApplicationAndRefusesTheRulesWhileTheLicenceRefuses()
        {
            var output = new StringWriter();
            // Run takes the three JSON texts in the order vault, configuration, script and returns
            // an exit code, which must be 0 here.
            var rc = new Host(output).Run(Example("vault.json"), Example("config.json"), Example("script.json"));
            var text = output.ToString();
            Assert.Equal(0, rc);
            Assert.Contains("Application installed and started.", text);
            Assert.Contains("validation: 0 finding(s)", text);
            Assert.Contains("[event] MFEventHandlerAfterCreateNewObjectFinalize", text);
            // The serialized ExecuteAndCommit result reports no error and no modifications, which
            // matches rules that never got past the Enabled check.
            Assert.Contains("{\"Error\":null,\"Modifications\":false}", text);
            Assert.Contains("RunOnce/RunOnce", text);
            Assert.DoesNotContain("1001 =", text);   // no invoice number on any object
            Assert.Contains("<html>", text);
            // The rendered dashboard HTML carries the licence message, so the refusal is visible
            // in the transcript as well as in the rule results.
            Assert.Contains("License is not installed", text);
        }

        [Fact]
        public void AScheduledRuleGetsItsTaskAndTheTaskReachesTheModule()
        {
            // A fresh GUID folder for each run keeps this log apart from other runs, so the later
            // ReadAllText sees only this test's lines.
            var log = Path.Combine(Path.GetTempPath(), "sched-" + System.Guid.NewGuid().ToString("N"), "app.log");
            // Turns on Trace logging to that file and adds one CopyProperties rule triggered
            // hourly at minute 5; JsonConvert.ToString quotes the path and escapes its backslashes
            // so the JSON stays valid.
            var config = "{\"VafLogging\":{\"Enabled\":true,\"FileTargetConfigurations\":[{\"Name\":\"file\",\"MinimumLogLevel\":\"Trace\",\"FileName\":" + Newtonsoft.Json.JsonConvert.ToString(log) + "}]},"
                + "\"CopyProperties\":{\"Enabled\":true,\"RuleGroups\":[{\"Name\":\"G\",\"Enabled\":true,\"Rules\":[{\"Name\":\"Hourly\",\"Enabled\":true,\"Trigger\":\"Scheduled\",\"Schedule\":[{\"Frequency\":\"Hourly\",\"Minutes\":5}]}]}]}}";
            var output = new StringWriter();
            var host = new Host(output);
            // The script's single "queues" op prints the registered task types, and the next
            // assertion looks for the Scheduled task type in that listing.
            host.Run(Example("vault.json"), config, "[{\"op\":\"queues\"}]");
            Assert.Contains("Fenleno.ExtensionKit.VAF.VaultApplication.Scheduled/Scheduled", output.ToString());

            // Single throws on zero or several matches, so this also checks that exactly one
            // Scheduled task exists after Run.
            var task = host.Application.App.TaskManager.GetAllTasks().Single(t => t.TaskType == "Scheduled");
            // Runs the task at once rather than waiting for minute 5 of the hour.
            host.Application.App.TaskManager.RunTask(task);
            var text = File.ReadAllText(log);
            // The log names the rule and lacks the refusal text, which shows the task reached the
            // module's rule code.
            Assert.Contains("rule \"Hourly\".", text);
            Assert.DoesNotContain("Rule will not be executed", text);
            // After the run, another Scheduled task with a different ID is waiting, which is how
            // the schedule carries on to its next hour.
            Assert.Contains(host.Application.App.TaskManager.GetAllTasks(), t => t.TaskType == "Scheduled" && t.TaskID != task.TaskID && t.State == MFilesAPI.MFTaskState.MFTaskStateWaiting);
        }

        [Fact]
        public void APropertyAliasInTextExtractionIsResolved()
        {
            // Workflow, state and property are given only by alias, so the test depends on the
            // configuration loader turning each alias into a vault ID.
            var config = "{\"DocumentApproval\":{\"Enabled\":true,\"RuleGroups\":[{\"Name\":\"S\",\"Enabled\":true,\"Rules\":[{\"Name\":\"Scan\",\"Enabled\":true,"
                + "\"Workflow\":{\"Alias\":\"WF.InvoiceApproval\"},\"WorkflowState\":{\"Alias\":\"WFS.Approved\"},\"StateActions\":[{\"Action\":\"OpticalTextExtraction\","
                + "\"OpticalTextExtraction\":{\"OpticalTextExtractions\":[{\"Property\":{\"Alias\":\"PD.InvoiceNumber\"},\"ExtractionTextLocationType\":\"AnchorText\",\"AnchorText\":\"number\"}]}}]}]}]}}";
            var host = new Host(new StringWriter());
            host.Run(Example("vault.json"), config, "[]");
            // The DocumentApproval section of the JSON is read back through
            // Configuration.DocumentProcessing.
            var rule = ((VaultApplication)host.Application.App).Configuration.DocumentProcessing.RuleGroups[0].Rules[0];
            // The alias PD.InvoiceNumber is expected to resolve to property ID 1001 in the example
            // vault.
            Assert.Equal(1001, rule.DocumentStateActions.Single().OpticalTextExtraction.OpticalTextExtraction.Single().Property.ID);
        }
    }
}
