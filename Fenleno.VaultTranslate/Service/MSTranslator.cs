// Microsoft Translator (Translator Text API v3.0) client of Fenleno.VaultTranslate, created by
// VaultTranslateFramework.CreateService as its IService. Endpoint is a setting
// (ServiceConfiguration.Endpoint), so the client can be pointed at any compatible host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Fenleno.VaultTranslate.Service.MicrosoftTranslate
{
  /// <summary>
  /// Each public call sends the text through Post as a one-element JSON array and reads the first
  /// element of the JSON array that comes back.
  /// </summary>
  public class MSTranslator : IService
  {
    public const string DefaultEndpoint = "https://api.cognitive.microsofttranslator.com";

    /// <summary>
    /// This client is shared by every instance, so the key is not set on the client but added to
    /// each request in Post.
    /// </summary>
    private static readonly HttpClient _client = new HttpClient();
    private readonly string _securityKey;
    private readonly string _endpoint;

    public MSTranslator(string securityKey, string endpoint = null)
    {
      _securityKey = securityKey ?? throw new ArgumentNullException(nameof(securityKey));
      _endpoint = (string.IsNullOrWhiteSpace(endpoint) ? DefaultEndpoint : endpoint).TrimEnd('/');
    }

    /// <summary>
    /// POST {endpoint}/translate?api-version=3.0&amp;from=..&amp;to=..; returns the first translation's text.
    /// </summary>
    public string Translate(string from, string to, string inputText)
    {
      // The language codes are URL-escaped into the query string, while the text goes in the
      // request body.
      var result = Post($"/translate?api-version=3.0&from={Uri.EscapeDataString(from)}&to={Uri.EscapeDataString(to)}", inputText);
      // Returns null, rather than throwing, when the reply is empty or has no translations or
      // text.
      return (string)result.FirstOrDefault()?["translations"]?.FirstOrDefault()?["text"];
    }

    /// <summary>
    /// POST {endpoint}/detect?api-version=3.0; the detected language first, then its alternatives.
    /// </summary>
    public IEnumerable<string> DetectLanguages(string inputText)
    {
      var first = Post("/detect?api-version=3.0", inputText).FirstOrDefault();
      // An empty reply gives an empty list.
      if (first == null) return new List<string>();
      var languages = new List<string> { (string)first["language"] };
      languages.AddRange((first["alternatives"] as JArray ?? new JArray()).Select(a => (string)a["language"]));
      // Entries whose "language" is missing or empty are dropped, so the list may be shorter than
      // one plus the number of alternatives.
      return languages.Where(l => !string.IsNullOrEmpty(l)).ToList();
    }

    private JArray Post(string pathAndQuery, string text)
    {
      using (var request = new HttpRequestMessage(HttpMethod.Post, _endpoint + pathAndQuery))
      {
        request.Headers.Add("Ocp-Apim-Subscription-Key", _securityKey);
        // The body has the shape [{"Text": "..."}].
        request.Content = new StringContent(JsonConvert.SerializeObject(new[] { new { Text = text } }), Encoding.UTF8, "application/json");
        using (var response = _client.SendAsync(request).GetAwaiter().GetResult())
        {
          // The body is read before the status check so that the exception message can carry the
          // service's error text.
          var body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
          if (!response.IsSuccessStatusCode)
            throw new HttpRequestException($"Translator service returned {(int)response.StatusCode}: {body}");
          return JArray.Parse(body);
        }
      }
    }
  }
}
