/*
 * Wraps the static Serilog logger so that, when a module with a non-blank key is attached, each
 * message is written with ModuleKey, ModuleName and EventId pushed onto Serilog's LogContext.
 * Every level method, with or without an exception, hands its Serilog call to Write as a delegate,
 * and Write decides whether to enrich it. A Log without a module writes plain Serilog events.
 */
using Serilog;
using Serilog.Context;
using System;
using Fenleno.ExtensionKit.VAF.Common.Modules;

namespace Fenleno.ExtensionKit.VAF.Logging
{
    public class Log
    {
        private readonly IEKModule module;
        /// <summary>
        /// Fallback EventId, used only when the attached module's EventId is null.
        /// </summary>
        private readonly ushort rootEventId;

        /// <summary>
        /// Passing no module turns off all context enrichment for this instance.
        /// </summary>
        public Log(ushort rootEventId, IEKModule module = null)
        {
            this.rootEventId = rootEventId;
            this.module = module;
        }

        /// <summary>
        /// Each level method defers its Serilog call in a lambda so that Write can run it inside or
        /// outside the pushed properties.
        /// </summary>
        public void Verbose(string messageTemplate, params object[] propertyValues)
            => Write(() => Serilog.Log.Verbose(messageTemplate, propertyValues));

        public void Debug(string messageTemplate, params object[] propertyValues)
            => Write(() => Serilog.Log.Debug(messageTemplate, propertyValues));

        public void Information(string messageTemplate, params object[] propertyValues)
            => Write(() => Serilog.Log.Information(messageTemplate, propertyValues));

        public void Warning(string messageTemplate, params object[] propertyValues)
            => Write(() => Serilog.Log.Warning(messageTemplate, propertyValues));

        public void Error(string messageTemplate, params object[] propertyValues)
            => Write(() => Serilog.Log.Error(messageTemplate, propertyValues));

        public void Fatal(string messageTemplate, params object[] propertyValues)
            => Write(() => Serilog.Log.Fatal(messageTemplate, propertyValues));

        public void Verbose(Exception exception, string messageTemplate, params object[] propertyValues)
            => Write(() => Serilog.Log.Verbose(exception, messageTemplate, propertyValues));

        public void Debug(Exception exception, string messageTemplate, params object[] propertyValues)
            => Write(() => Serilog.Log.Debug(exception, messageTemplate, propertyValues));

        public void Information(Exception exception, string messageTemplate, params object[] propertyValues)
            => Write(() => Serilog.Log.Information(exception, messageTemplate, propertyValues));

        public void Warning(Exception exception, string messageTemplate, params object[] propertyValues)
            => Write(() => Serilog.Log.Warning(exception, messageTemplate, propertyValues));

        public void Error(Exception exception, string messageTemplate, params object[] propertyValues)
            => Write(() => Serilog.Log.Error(exception, messageTemplate, propertyValues));

        public void Fatal(Exception exception, string messageTemplate, params object[] propertyValues)
            => Write(() => Serilog.Log.Fatal(exception, messageTemplate, propertyValues));

        private void Write(Action action)
        {
            // A null module, or a null, empty or whitespace key, skips enrichment entirely, so
            // ModuleName and EventId are never pushed without ModuleKey.
            if (string.IsNullOrWhiteSpace(module?.Key))
            {
                action();
                return;
            }

            // The nested using blocks pop the three properties when the block exits, even if the
            // action throws, so they attach only to this event; for example, key "Sales" with a
            // null module EventId and rootEventId 500 logs EventId 500.
            using (LogContext.PushProperty("ModuleKey", module?.Key ?? string.Empty))
            using (LogContext.PushProperty("ModuleName", module?.Name ?? string.Empty))
            using (LogContext.PushProperty("EventId", module?.EventId ?? rootEventId))
            {
                action();
            }
        }
    }
}
