// Stand-in for NLog.Targets.Seq (the NLog target that sends events to a Seq server): SeqTarget and
// SeqPropertyItem as Fenleno.VAF.Logging's SeqTargetConfiguration uses them. Each event is posted to
// <ServerUrl>/api/events/raw?clef as one compact JSON line (@t, @mt, @m, @l, @x and the properties),
// with the API key in the X-Seq-ApiKey header.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using NLog.Config;
using NLog.Layouts;

namespace NLog.Targets.Seq
{
    /// <summary>A name and a layout whose rendered text is attached to every event.</summary>
    [NLogConfigurationItem]
    public class SeqPropertyItem
    {
        public string Name { get; set; }
        public Layout Value { get; set; }
    }

    [Target("Seq")]
    public class SeqTarget : Target
    {
        private static readonly HttpClient Client = new HttpClient();

        public string ServerUrl { get; set; }
        public string ApiKey { get; set; }
        public IList<SeqPropertyItem> Properties { get; } = new List<SeqPropertyItem>();

        protected override void Write(LogEventInfo logEvent)
        {
            var line = new JObject
            {
                ["@t"] = logEvent.TimeStamp.ToUniversalTime().ToString("o"),
                ["@mt"] = logEvent.Message,
                ["@m"] = logEvent.FormattedMessage,
                ["@l"] = logEvent.Level.Name,
            };
            if (logEvent.Exception != null) line["@x"] = logEvent.Exception.ToString();
            if (logEvent.HasProperties)
                foreach (var p in logEvent.Properties)
                    line[p.Key?.ToString() ?? ""] = p.Value == null ? JValue.CreateNull() : JToken.FromObject(p.Value.ToString());
            foreach (var item in Properties)
                if (!string.IsNullOrEmpty(item?.Name)) line[item.Name] = item.Value?.Render(logEvent);

            var request = new HttpRequestMessage(HttpMethod.Post, ServerUrl.TrimEnd('/') + "/api/events/raw?clef")
            {
                Content = new StringContent(line.ToString(Newtonsoft.Json.Formatting.None) + "\n", Encoding.UTF8, "application/vnd.serilog.clef")
            };
            if (!string.IsNullOrEmpty(ApiKey)) request.Headers.Add("X-Seq-ApiKey", ApiKey);
            using (var response = Client.SendAsync(request).GetAwaiter().GetResult())
                response.EnsureSuccessStatusCode();
        }
    }
}
