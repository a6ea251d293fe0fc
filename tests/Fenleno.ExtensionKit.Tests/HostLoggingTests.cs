using System;
using System.IO;
using System.Text.RegularExpressions;
using Fenleno.VaultHost;
using Xunit;

namespace Fenleno.ExtensionKit.Tests
{
    // Fenleno.ExtensionKit.VAF's VafLogging section through the host: the application base hands it to the log manager on each
    // configuration update, the program's own loggers write the configured file, the dashboard shows the target.
    [Collection("VaultHost")]
    public class HostLoggingTests
    {
        private static string Root([System.Runtime.CompilerServices.CallerFilePath] string here = "")
            => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", ".."));

        [Fact]
        public void VafLoggingFileTargetGetsTheProgramsLinesUntilLoggingIsTurnedOff()
        {
            var log = Path.Combine(Path.GetTempPath(), "hostlog-" + Guid.NewGuid().ToString("N"), "app.log");
            string Config(bool on) => "{ \"VafLogging\": { \"Enabled\": " + (on ? "true" : "false") + ", \"FileTargetConfigurations\": [ { \"Name\": \"file\", "
                + "\"MinimumLogLevel\": \"Debug\", \"FileName\": " + Newtonsoft.Json.JsonConvert.ToString(log) + " } ] } }";
            var script = "[ { \"op\": \"create\", \"objectType\": 0, \"class\": \"CL.Invoice\", \"title\": \"Logged\", \"properties\": { \"PD.Amount\": 1.0 } },"
                + " { \"op\": \"dashboard\" }, { \"op\": \"config\", \"configuration\": " + Config(false) + " } ]";
            var output = new StringWriter();

            Assert.Equal(0, new Host(output).Run(File.ReadAllText(Path.Combine(Root(), "examples", "vault.json")), Config(true), script));

            // The configuration update logged through the program's NLog logger into the configured file; after
            // the update that turns logging off, the second update's line is not written.
            var lines = Regex.Matches(File.ReadAllText(log), @"\|DEBUG\|Fenleno\.ExtensionKit\.VAF\.VaultApplication\|Update of all modules started");
            Assert.Single(lines);
            var text = output.ToString();
            Assert.Contains("<p>Logging is enabled.</p>", text);
            Assert.Contains("<td>File</td><td>file</td><td>Yes</td><td>Debug</td><td>File name: " + log, text);
        }

        [Fact]
        public void PropertyRuleWarningWrittenToSerilogLandsInTheVafLoggingFileTarget()
        {
            var log = Path.Combine(Path.GetTempPath(), "hostlog-" + Guid.NewGuid().ToString("N"), "app.log");
            var config = "{ \"MacroProperties\": { \"Enabled\": true, \"RuleGroups\": [ { \"Rules\": [ { \"Name\": \"Broken\", \"Enabled\": true, "
                + "\"Property\": { \"ID\": 0 }, \"Value\": \"oops>> <<TOUPPER('%PROPERTY_1002%')\" } ] } ] }, \"VafLogging\": { \"Enabled\": true, "
                + "\"FileTargetConfigurations\": [ { \"Name\": \"file\", \"MinimumLogLevel\": \"Debug\", \"FileName\": " + Newtonsoft.Json.JsonConvert.ToString(log) + " } ] } }";
            var host = new Host(new StringWriter());
            Assert.Equal(0, host.Run(File.ReadAllText(Path.Combine(Root(), "examples", "vault.json")), config, "[]"));

            // The licence refuses: the rule is run at the module's step just behind the check (RuleStep).
            var module = Fenleno.ExtensionKit.VAF.VaultApplication.AutoPropertiesModule;
            Assert.False(module.CalculateAndSaveProperties(new MFiles.VAF.Common.ObjVerEx(host.Vault, 0, 1, -1), -1, module.Config.RuleGroups[0].Rules));
            Assert.Contains("|WARN|Serilog|Error calculating value for property", File.ReadAllText(log));
        }
    }
}
