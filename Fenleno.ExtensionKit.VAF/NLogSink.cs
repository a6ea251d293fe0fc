using NLog;
using Serilog.Core;
using Serilog.Events;

namespace Fenleno.ExtensionKit.VAF
{
    /// <summary>
    /// Hands each Serilog event on to NLog (the configured logging), under the event's SourceContext as the
    /// logger name; NLog's rules decide what is kept.
    /// </summary>
    public class NLogSink : ILogEventSink
    {
        public void Emit(LogEvent logEvent)
        {
            string name = (logEvent.Properties.TryGetValue("SourceContext", out var context) && context is ScalarValue scalar ? scalar.Value as string : null) ?? "Serilog";
            // Serilog's levels Verbose..Fatal have the ordinals of NLog's Trace..Fatal.
            LogManager.GetLogger(name).Log(LogEventInfo.Create(LogLevel.FromOrdinal((int)logEvent.Level), name, logEvent.Exception, null, logEvent.RenderMessage()));
        }
    }
}
