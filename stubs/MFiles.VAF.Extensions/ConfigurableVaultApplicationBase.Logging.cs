// Stand-in for MFiles.VAF.Extensions (not served here): the logging part of ConfigurableVaultApplicationBase -
// the configuration's logging settings (IConfigurationWithLoggingConfiguration) handed to the log manager on
// start and on each configuration update, and the dashboard's logging section rendering those settings.
using System;
using System.Collections;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFiles.VAF.Configuration.Domain.Dashboards;
using MFiles.VAF.Configuration.Logging;
using MFiles.VAF.Configuration.Logging.NLog.Configuration;
using MFiles.VAF.Configuration.Logging.Targets;
using MFiles.VAF.Extensions.Configuration;

namespace MFiles.VAF.Extensions
{
    public partial class ConfigurableVaultApplicationBase<TSecureConfiguration>
    {
        /// <summary>The logging settings of the current configuration (null when it carries none).</summary>
        private ILoggingConfiguration CurrentLoggingConfiguration
            => (Configuration as IConfigurationWithLoggingConfiguration)?.GetLoggingConfiguration();

        /// <summary>Hands the configuration's logging settings to the log manager (at start: Initialize with the vault).</summary>
        private void ApplyLoggingConfiguration(bool starting)
        {
            try
            {
                if (starting) LogManager.Initialize(PermanentVault, CurrentLoggingConfiguration);
                else LogManager.UpdateConfiguration(CurrentLoggingConfiguration);
            }
            catch (Exception e)
            {
                // A logging setting that cannot be applied must not stop the application.
                Console.Error.WriteLine("Logging configuration could not be applied: " + e.Message);
            }
        }

        protected override void UninitializeApplication(MFilesAPI.Vault vault)
        {
            base.UninitializeApplication(vault);
            LogManager.Shutdown();
        }

        /// <summary>Dashboard section about logging: on/off and each configured target with its settings.</summary>
        public virtual IDashboardContent GetLoggingDashboardContent(IConfigurationRequestContext context)
        {
            var logging = CurrentLoggingConfiguration;
            var section = new DashboardContentCollection { new DashboardCustomContent("<h2>Logging</h2>") };
            if (logging == null || !logging.Enabled)
            {
                section.Add(new DashboardCustomContent(logging == null ? "<p>Logging is not configured.</p>" : "<p>Logging is disabled.</p>"));
                return section;
            }
            var targets = (logging as NLogLoggingConfiguration)?.GetAllLogTargetConfigurations().Where(t => t != null).ToList();
            section.Add(new DashboardCustomContent("<p>Logging is enabled.</p>"));
            if (targets == null || targets.Count == 0)
            {
                section.Add(new DashboardCustomContent("<p>No log targets are configured.</p>"));
                return section;
            }
            var table = new DashboardTable();
            table.AddRow(DashboardTableRowType.Header).AddCells("Target", "Name", "Enabled", "Minimum level", "Settings");
            foreach (var t in targets)
                table.AddRow().AddCells(Html(t.TypeName), Html(t.Name), t.Enabled ? "Yes" : "No",
                    Html(string.IsNullOrEmpty(t.MinimumLogLevel) ? "Info" : t.MinimumLogLevel), TargetSettings(t));
            section.Add(table);
            return section;
        }

        private static string Html(string text) => WebUtility.HtmlEncode(text ?? "");

        /// <summary>The settings a kind of target adds (file name, folder, server...), secrets left out.</summary>
        private static string TargetSettings(NLogLogTargetConfigurationBase target)
        {
            var lines = target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.DeclaringType != typeof(NLogLogTargetConfigurationBase) && p.GetIndexParameters().Length == 0
                            && p.GetCustomAttribute<DataMemberAttribute>(true) != null)
                .Select(p =>
                {
                    var label = p.GetCustomAttribute<JsonConfEditorAttribute>(true)?.Label;
                    if (string.IsNullOrEmpty(label) || label.StartsWith("$$")) label = p.Name;
                    var value = p.GetValue(target);
                    if (value == null || (value is string s && s.Length == 0)) return null;
                    if (p.GetCustomAttribute<SecurityAttribute>(true)?.IsPassword == true || p.Name.EndsWith("Key"))
                        return Html(label) + ": (hidden)";
                    if (value is IEnumerable list && !(value is string))
                        return Html(label) + ": " + list.Cast<object>().Count() + " item(s)";
                    return Html(label) + ": " + Html(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                })
                .Where(l => l != null);
            return string.Join("<br/>", lines);
        }
    }
}
