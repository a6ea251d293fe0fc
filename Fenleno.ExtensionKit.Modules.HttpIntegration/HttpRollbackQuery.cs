using System.Collections.Generic;

namespace Fenleno.ExtensionKit.Modules.HttpIntegration
{
    /// <summary>
    /// The rollback request of an HTTP rule, resolved when the rule runs and stored with the transaction, so
    /// HttpIntegrations.Invoke can send it if the transaction rolls back.
    /// </summary>
    public class HttpRollbackQuery
    {
        /// <summary>Base URL (placeholders already expanded).</summary>
        public string BaseUrl { get; set; }

        /// <summary>Query parameters appended to the base URL.</summary>
        public IEnumerable<KeyValuePair<string, string>> QueryParams { get; set; }

        /// <summary>Request headers, including Content-Type for requests with a body.</summary>
        public IEnumerable<KeyValuePair<string, string>> Headers { get; set; }

        /// <summary>Request timeout in seconds; null leaves the client's timeout.</summary>
        public double? Timeout { get; set; }
    }
}
