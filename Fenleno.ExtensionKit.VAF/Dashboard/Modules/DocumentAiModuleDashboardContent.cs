/*
 * Dashboard section for the document AI module that reuses the shared module dashboard constructor
 * and adds a list of enabled services between the intro and the background tasks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MFiles.VAF.AppTasks;
using Fenleno.ExtensionKit.Common.DocumentAi;
using Fenleno.ExtensionKit.Modules.DocumentAi;

namespace Fenleno.ExtensionKit.VAF.Dashboard.Modules
{
    public class DocumentAiModuleDashboardContent : ModuleDashboardContent
    {
        public DocumentAiModuleDashboardContent(
            MFilesAPI.Vault vault,
            DocumentAiModule module,
            IEnumerable<TaskInfo<TaskDirective>> taskExecutions,
            Exception moduleTasksFetchError,
            bool dashboardLoggingEnabled)
            : base(vault, module, taskExecutions, moduleTasksFetchError, dashboardLoggingEnabled)
        {
        }

        /// <summary>
        /// Parts are appended in order, so the HTML reads intro, then services, then background
        /// tasks.
        /// </summary>
        protected override string GenerateHtml()
        {
            var html = new StringBuilder();

            AddIntroPart(html);
            AddServicesEnabledPart(html);
            AddBackgroundTasksPart(html);

            return html.ToString();
        }

        /// <summary>
        /// One paragraph built from the module's configured services, appended as a line.
        /// </summary>
        private void AddServicesEnabledPart(StringBuilder html)
        {
            // List services
            html.AppendLine(DocumentAiDashboardExtensions.GenerateServicesEnabledParagraph(DocumentAiModule.Services));
        }
    }
}
