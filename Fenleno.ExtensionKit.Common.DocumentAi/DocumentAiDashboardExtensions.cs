/*
 * Builds an HTML fragment for a dashboard that lists the AI services held in the given dictionary.
 * Each service appears as one list item showing its ToString text, and the dictionary keys are not
 * shown. A fallback sentence replaces the list when the dictionary is null or empty. A second
 * paragraph with a restart reminder is appended in every case.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using AiService = Fenleno.DocumentAi.AiService;

namespace Fenleno.ExtensionKit.Common.DocumentAi
{
    public static class DocumentAiDashboardExtensions
    {
        public static string GenerateServicesEnabledParagraph(this Dictionary<string, AiService> documentAiServices)
        {
            var sb = new StringBuilder();
            sb.Append("<p>");
            // Null and empty are treated alike, so callers can pass the factory result without
            // checking it first.
            if (documentAiServices == null || !documentAiServices.Any())
            {
                sb.Append("No Document AI services are initialized or available in the license.");
            }
            else
            {
                sb.Append("AI services available in Document AI Module:");
                sb.AppendLine("<ul>");
                foreach (var aiService in documentAiServices)
                {
                    var service = aiService.Value;
                    // The text is HTML-encoded so that characters such as < or & in a service's
                    // text show as literal text and do not become markup.
                    sb.Append(($"<li>{WebUtility.HtmlEncode(service.ToString())}</li>"));
                }
                sb.AppendLine("</ul>");
            }
            // This paragraph is appended in both branches, so the restart reminder appears even
            // when no services are listed.
            sb.Append("</p>");
            sb.Append("<p>");
            sb.Append("Always restart the vault after applying new license to ensure that the AI services are properly initialized.");
            sb.Append("</p>");
            return sb.ToString();
        }
    }
}
