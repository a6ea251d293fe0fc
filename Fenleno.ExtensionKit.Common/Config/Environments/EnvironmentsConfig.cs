/*
 * Keeps the loaded environments configuration in a static property and turns each of its alias
 * lists into editor options whose label and value are both the alias. The option providers call
 * these methods, so they return entries only after Environments has been assigned.
 */
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonEditor;
using System.Collections.Generic;
using System.Linq;

namespace Fenleno.ExtensionKit.Common.Config.Environments
{
    public static class EnvironmentsConfig
    {
        /// <summary>
        /// Shared process-wide state: whatever assigns it changes the options that every provider
        /// returns from then on.
        /// </summary>
        public static EnvironmentsConfiguration Environments { get; set; }
        public static IEnumerable<ValueOption> GetMailServerOptions()
        {
            // A missing configuration or a null list gives an empty sequence, so the editor shows
            // no choices instead of failing.
            if (Environments?.MailServers == null) return Enumerable.Empty<ValueOption>();

            // The projection is deferred, so the aliases are read when the editor enumerates the
            // result; duplicate aliases give duplicate options.
            return Environments.MailServers.Select(s => new ValueOption
            {
                Label = s.Alias,
                Value = s.Alias
            });
        }

        public static IEnumerable<ValueOption> GetHttpCredentialOptions()
        {
            if (Environments?.HttpCredentials == null) return Enumerable.Empty<ValueOption>();

            return Environments.HttpCredentials.Select(v => new ValueOption
            {
                Label = v.Alias,
                Value = v.Alias
            });
        }

        public static IEnumerable<ValueOption> GetCalendarOptions()
        {
            if (Environments?.Calendar == null) return Enumerable.Empty<ValueOption>();

            return Environments.Calendar.Select(v => new ValueOption
            {
                Label = v.Alias,
                Value = v.Alias
            });
        }

        public static IEnumerable<ValueOption> GetHttpBaseUrlOptions()
        {
            if (Environments?.HttpBaseUrls == null) return Enumerable.Empty<ValueOption>();

            return Environments.HttpBaseUrls.Select(v => new ValueOption
            {
                Label = v.Alias,
                Value = v.Alias
            });
        }

        public static IEnumerable<ValueOption> GetSqlConnectionOptions()
        {
            if (Environments?.SqlConnections == null) return Enumerable.Empty<ValueOption>();

            return Environments.SqlConnections.Select(v => new ValueOption
            {
                Label = v.Alias,
                Value = v.Alias
            });
        }
    }
}
