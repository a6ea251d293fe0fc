using System.IO;
using Fenleno.VaultHost;
using Xunit;

namespace Fenleno.ExtensionKit.Tests
{
    // Part 007 through the host with the example vault, configuration and script: install and start VaultApplication,
    // raise events, call the "ExecuteAndCommit" extension method and the "Execute RunOnce rules" command, render the
    // dashboard. The licence stays refused, so the rules stop at the modules' Enabled check and the objects stay as they were.
    [Collection("VaultHost")]
    public class VaultHostTests
    {
        private static string Example(string name) => File.ReadAllText(Path.Combine(FindRoot(), "examples", name));

        // The examples lie at the repository root, two folders above this source file.
        private static string FindRoot([System.Runtime.CompilerServices.CallerFilePath] string here = "")
            => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", ".."));

        [Fact]
        public void StartsTheApplicationAndRefusesTheRulesWhileTheLicenceRefuses()
        {
            var output = new StringWriter();
            var rc = new Host(output).Run(Example("vault.json"), Example("config.json"), Example("script.json"));
            var text = output.ToString();
            Assert.Equal(0, rc);
            Assert.Contains("Application installed and started.", text);
            Assert.Contains("validation: 0 finding(s)", text);
            Assert.Contains("[event] MFEventHandlerAfterCreateNewObjectFinalize", text);
            Assert.Contains("{\"Error\":null,\"Modifications\":false}", text);
            Assert.Contains("RunOnce/RunOnce", text);
            Assert.DoesNotContain("1001 =", text);   // no invoice number on any object
            Assert.Contains("<html>", text);
            Assert.Contains("License is not installed", text);
        }
    }
}
