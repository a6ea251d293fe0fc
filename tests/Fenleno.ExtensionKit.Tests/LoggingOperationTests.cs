/*
 * Checks that an Operation writes one start line at its own level and one end line however often
 * it is disposed, and that Fail turns the end line into a Warn line. It also checks that no
 * activity is left current afterwards. NewLogger gives each test a private LogFactory whose
 * in-memory target keeps each line as "level|message", so the assertions compare plain strings.
 */
using System.Diagnostics;
using System.Linq;
using Fenleno.VAF.Logging;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;

namespace Fenleno.ExtensionKit.Tests
{
    // Fenleno.VAF.Logging: Operation logs once at start and once at its end, and restores the ambient activity.
    public class LoggingOperationTests
    {
        private static (Logger, MemoryTarget) NewLogger()
        {
            var target = new MemoryTarget { Layout = "${level}|${message}" };
            var config = new LoggingConfiguration();
            config.AddRuleForAllLevels(target);
            var factory = new LogFactory { Configuration = config };
            return (factory.GetLogger("op"), target);
        }

        [Fact]
        public void DisposeCompletesOnceAndFailLogsAtWarn()
        {
            var (logger, target) = NewLogger();
            var source = new ActivitySource("tests");
            // With a listener that samples all data, the source actually creates activities; with
            // no listener an ActivitySource creates none, and the final check on Activity.Current
            // would prove nothing.
            using (var listener = new ActivityListener { ShouldListenTo = _ => true, Sample = (ref ActivityCreationOptions<ActivityContext> _) => ActivitySamplingResult.AllData })
            {
                ActivitySource.AddActivityListener(listener);
                var op = new Operation(logger, "Import", LogLevel.Info, source, ActivityKind.Internal);
                op.Dispose();
                op.Dispose();
                var failed = new Operation(logger, "Export", LogLevel.Debug, source, ActivityKind.Internal);
                failed.Fail();
                failed.Dispose();
            }
            var logs = target.Logs.ToList();
            Assert.Equal("Info|\"Import\" started", logs[0]);
            Assert.StartsWith("Info|\"Import\" completed in", logs[1]);
            Assert.StartsWith("Warn|\"Export\" failed in", logs[3]);
            // Two lines per operation: the second Dispose of Import adds none, and Export's start
            // line sits at index 2.
            Assert.Equal(4, logs.Count);
            Assert.Null(Activity.Current);
        }
    }
}
