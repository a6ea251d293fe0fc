using System.IO;
using System.Linq;
using Fenleno.ExtensionKit.VAF;
using Fenleno.VaultHost;
using Xunit;

namespace Fenleno.ExtensionKit.Tests
{
    // Part 007 through the host: install and start VaultApplication, apply the example configuration,
    // raise an object-created event and render the dashboard; the licence stays refused.
    [Collection("VaultHost")]
    public class VaultHostTests
    {
        private static string Example(string name) => File.ReadAllText(Path.Combine(FindRoot(), "examples", name));

        // The examples lie at the repository root, two folders above this source file.
        private static string FindRoot([System.Runtime.CompilerServices.CallerFilePath] string here = "")
            => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", ".."));

        [Fact]
        public void StartsTheApplicationAndRaisesEventsToIt()
        {
            var output = new StringWriter();
            var script = "[{\"op\":\"verbose\",\"on\":true},{\"op\":\"create\",\"objectType\":0,\"class\":\"CL.Invoice\",\"title\":\"T\",\"properties\":{\"PD.Amount\":5.0}},{\"op\":\"extensionmethod\",\"name\":\"ExecuteAndCommit\",\"input\":{\"ModuleName\":\"Property Operations\",\"RuleName\":\"Invoice number from title\",\"SourceObjVerString\":\"(0-1-1)\"}},{\"op\":\"objects\"},{\"op\":\"dashboard\"}]";
            var rc = new Host(output).Run(Example("vault.json"), Example("config.json"), script);
            var text = output.ToString();
            Assert.Equal(0, rc);
            Assert.Contains("Application installed and started.", text);
            Assert.Contains("validation: 0 finding(s)", text);
            Assert.Contains("[event] MFEventHandlerAfterCreateNewObjectFinalize", text);
            Assert.Contains("{\"Error\":null,\"Modifications\":true}", text);
            Assert.Contains("1001 = INV Invoice from ACME", text);
            Assert.Contains("<html>", text);
            Assert.Contains("License is not installed", text);
        }

        [Fact]
        public void AScheduledRuleGetsItsTaskAndTheTaskReachesTheModule()
        {
            var log = Path.Combine(Path.GetTempPath(), "sched-" + System.Guid.NewGuid().ToString("N"), "app.log");
            var config = "{\"VafLogging\":{\"Enabled\":true,\"FileTargetConfigurations\":[{\"Name\":\"file\",\"MinimumLogLevel\":\"Trace\",\"FileName\":" + Newtonsoft.Json.JsonConvert.ToString(log) + "}]},"
                + "\"CopyProperties\":{\"Enabled\":true,\"RuleGroups\":[{\"Name\":\"G\",\"Enabled\":true,\"Rules\":[{\"Name\":\"Hourly\",\"Enabled\":true,\"Trigger\":\"Scheduled\",\"Schedule\":[{\"Frequency\":\"Hourly\",\"Minutes\":5}]}]}]}}";
            var output = new StringWriter();
            var host = new Host(output);
            host.Run(Example("vault.json"), config, "[{\"op\":\"queues\"}]");
            Assert.Contains("Fenleno.ExtensionKit.VAF.VaultApplication.Scheduled/Scheduled", output.ToString());

            var task = host.Application.App.TaskManager.GetAllTasks().Single(t => t.TaskType == "Scheduled");
            host.Application.App.TaskManager.RunTask(task);
            Assert.Contains("Executing rule on-demand.", File.ReadAllText(log));
        }

        [Fact]
        public void APropertyAliasInTextExtractionIsResolved()
        {
            var config = "{\"DocumentApproval\":{\"Enabled\":true,\"RuleGroups\":[{\"Name\":\"S\",\"Enabled\":true,\"Rules\":[{\"Name\":\"Scan\",\"Enabled\":true,"
                + "\"Workflow\":{\"Alias\":\"WF.InvoiceApproval\"},\"WorkflowState\":{\"Alias\":\"WFS.Approved\"},\"StateActions\":[{\"Action\":\"OpticalTextExtraction\","
                + "\"OpticalTextExtraction\":{\"OpticalTextExtractions\":[{\"Property\":{\"Alias\":\"PD.InvoiceNumber\"},\"ExtractionTextLocationType\":\"AnchorText\",\"AnchorText\":\"number\"}]}}]}]}]}}";
            var host = new Host(new StringWriter());
            host.Run(Example("vault.json"), config, "[]");
            var rule = ((VaultApplication)host.Application.App).Configuration.DocumentProcessing.RuleGroups[0].Rules[0];
            Assert.Equal(1001, rule.DocumentStateActions.Single().OpticalTextExtraction.OpticalTextExtraction.Single().Property.ID);
        }
    }
}
