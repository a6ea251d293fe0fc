/*
 * Holds the optional environment lists of the configuration (calendars, mail servers, HTTP
 * credentials, base URLs and SQL connections) as a data contract whose member order fixes the
 * serialized order, with editor labels for each list. Only calendar entries can be looked up, by
 * the type name "CalendarAlias" and an alias; the lookup returns the first match or null.
 */
using MFiles.VAF.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Environments
{
    [DataContract]
    public class EnvironmentsConfiguration
    {
        /// <summary>
        /// Stays null until the calendar list is set; the calendar lookup treats null as an empty
        /// list.
        /// </summary>
        private IEnumerable<CalendarEnvironment> _calendar;
        /// <summary>
        /// The explicit Name keeps the serialized key fixed even if the property is renamed.
        /// </summary>
        [DataMember(Order = 0, Name = "Calendar")]
        [JsonConfEditor(Label = "Calendar", IsRequired = false, ChildName = "Calendar environment")]
        public IEnumerable<CalendarEnvironment> Calendar
        {
            get => _calendar;
            set => _calendar = value;
        }

        /// <summary>
        /// Like the other lists, this may be absent; nothing here looks these entries up.
        /// </summary>
        [DataMember(Order = 1, Name = "MailServers")]
        [JsonConfEditor(Label = "Mail servers", IsRequired = false, ChildName = "Mail server")]
        public IEnumerable<MailServerEnvironment.MailServerConfig> MailServers { get; set; }

        [DataMember(Order = 2, Name = "HttpCredentials")]
        [JsonConfEditor(Label = "HTTP credentials", IsRequired = false, ChildName = "Credentials")]
        public IEnumerable<HttpCredentialsEnvironment.CredentialsEnvironment> HttpCredentials { get; set; }

        [DataMember(Order = 3, Name = "HttpBaseUrls")]
        [JsonConfEditor(Label = "HTTP base URLs", IsRequired = false, ChildName = "Base URL")]
        public IEnumerable<HttpBaseUrls.HttpBaseUrlEnvironment> HttpBaseUrls { get; set; }

        [DataMember(Order = 4, Name = "SqlConnections")]
        [JsonConfEditor(Label = "SQL connections", IsRequired = false, ChildName = "SQL connection")]
        public IEnumerable<SqlSettingsEnvironment.SqlSettingsEnvironment> SqlConnections { get; set; }

        /// <summary>
        /// Only "CalendarAlias" is supported; any other type name throws.
        /// </summary>
        public object GetByTypeAndAlias(string type, string alias)
        {
            // Exact, case-sensitive match, so "calendaralias" throws. The result is typed object,
            // so callers must cast it to CalendarEnvironment.
            if (type == "CalendarAlias") return GetCalendarEnvironment(alias);
            throw new Exception("Not supported");
        }

        private object GetCalendarEnvironment(string alias)
        {
            // A null list or null entries are skipped rather than throwing.
            foreach (var calendarEnv in this.Calendar ?? Enumerable.Empty<CalendarEnvironment>())
            {
                // Exact, case-sensitive match; the first environment with that alias wins.
                if (calendarEnv?.Alias == alias) return calendarEnv;
            }
            // Null signals that no calendar with that alias exists.
            return null;
        }
    }
}
