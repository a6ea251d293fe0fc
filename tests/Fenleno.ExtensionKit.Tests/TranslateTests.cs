/*
 * Tests for the vault translator with the Microsoft translator service, pointed at an HTTP
 * listener run by the test itself on a free local port. Serve answers on a background thread,
 * records each request's path and query in Requests, and answers by the header key, the path and a
 * small dictionary. Each test makes a translator (or builds one by hand with a storage) and checks
 * what it returns and which requests reached the listener; Dispose closes the listener, which ends
 * Serve.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Fenleno.VaultTranslate;
using Fenleno.VaultTranslate.Framework;
using Fenleno.VaultTranslate.Service.MicrosoftTranslate;
using Fenleno.VaultTranslate.Storage;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Fenleno.ExtensionKit.Tests
{
    // Fenleno.VaultTranslate, Fenleno.VaultTranslate.Framework, Fenleno.VaultTranslate.Storage.SqlServer: VaultTranslator with the Microsoft translator service, pointed at a local HTTP stand-in
    // (word-by-word en->de dictionary, /detect answers "de" for German words, key checked).
    public class TranslateTests : IDisposable
    {
        /// <summary>
        /// Requests must send this value in the Ocp-Apim-Subscription-Key header, or Serve answers
        /// 401.
        /// </summary>
        private const string Key = "test-key";
        /// <summary>
        /// Translation maps each lowercased word through this table and leaves unknown words as
        /// they are. Detection answers "de" only when every word is one of its values, so "hallo
        /// welt" detects as German.
        /// </summary>
        private static readonly Dictionary<string, string> EnDe = new Dictionary<string, string> { ["hello"] = "hallo", ["world"] = "welt" };
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _endpoint;
        private readonly List<string> Requests = new List<string>();

        public TranslateTests()
        {
            // Binding to port 0 lets the OS pick a free port; the probe is stopped at once so
            // HttpListener can take that port for the endpoint.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _endpoint = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            _listener.Prefixes.Add(_endpoint);
            _listener.Start();
            // A background thread does not keep the test process alive if the listener is never
            // closed.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                // GetContext throws once Dispose has closed the listener; returning then ends the
                // thread.
                try { ctx = _listener.GetContext(); } catch { return; }
                // Locked because the test thread reads Requests while this thread adds to it.
                lock (Requests) Requests.Add(ctx.Request.Url.PathAndQuery);
                // The body is a JSON array whose first element's Text field holds the text to
                // translate or detect.
                var text = (string)JArray.Parse(new StreamReader(ctx.Request.InputStream).ReadToEnd())[0]["Text"];
                var words = text.ToLowerInvariant().Split(' ');
                JToken answer;
                if (ctx.Request.Headers["Ocp-Apim-Subscription-Key"] != Key)
                {
                    ctx.Response.StatusCode = 401;
                    answer = new JObject { ["error"] = "invalid key" };
                }
                else if (ctx.Request.Url.AbsolutePath == "/detect")
                    answer = new JArray(new JObject { ["language"] = words.All(EnDe.ContainsValue) ? "de" : "en", ["alternatives"] = new JArray() });
                else
                    answer = new JArray(new JObject { ["translations"] = new JArray(new JObject { ["text"] = string.Join(" ", words.Select(w => EnDe.TryGetValue(w, out var t) ? t : w)) }) });
                var bytes = Encoding.UTF8.GetBytes(answer.ToString());
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();

        /// <summary>
        /// Storage None means no cache, so every call goes to the service.
        /// </summary>
        private VaultTranslator Translator(string key) => VaultTranslateFramework.CreateVautTranslator(new VaultTranslateConfiguration
        {
            Service = new ServiceConfiguration { Type = ServiceType.MicrosoftTranslator, SecurityKey = key, Endpoint = _endpoint },
            Storage = new StorageConfiguration { Type = StorageType.None }
        });

        [Fact]
        public void TextIsTranslatedByTheConfiguredService()
        {
            Assert.Equal("hallo welt", Translator(Key).Translate("Hello world", "en", "de"));
            // The request path shows the API version and the language pair the translator sent.
            Assert.Contains("/translate?api-version=3.0&from=en&to=de", Requests);
        }

        [Fact]
        public void ServiceErrorsAndForeignInputGiveNull()
        {
            // A 401 from the service makes Translate return null, not throw.
            Assert.Null(Translator("wrong-key").Translate("Hello", "en", "de"));
            // checkLanguage: German input declared as English is refused.
            Assert.Null(Translator(Key).Translate("hallo welt", "en", "de", true));
            // With checkLanguage the English text detects as "en", matches the declared language
            // and is translated.
            Assert.Equal("hallo", Translator(Key).Translate("hello", "en", "de", true));
        }

        private class MemoryStorage : IStorage
        {
            public readonly Dictionary<string, string> Rows = new Dictionary<string, string>();
            /// <summary>
            /// Rows are keyed by plain concatenation, so from "en", to "de" and text "hello" give
            /// "endehello".
            /// </summary>
            public string GetTranslation(string from, string to, string text) => Rows.TryGetValue(from + to + text, out var t) ? t : null;
            public void SaveTranslation(string from, string to, string text, string translation) => Rows[from + to + text] = translation;
        }

        [Fact]
        public void CachedTranslationsAndSameLanguageSkipTheService()
        {
            var storage = new MemoryStorage();
            // Built by hand so the test can look into and change the cache.
            var translator = new VaultTranslator(new MSTranslator(Key, _endpoint), storage);
            Assert.Equal("hallo", translator.Translate("hello", "en", "de"));
            Assert.Equal("hallo", storage.Rows["endehello"]);
            // Changing the cached row proves the second call reads storage and does not call the
            // service.
            storage.Rows["endehello"] = "servus";
            Assert.Equal("servus", translator.Translate("hello", "en", "de"));
            // "en" and "EN" count as the same language, so the input comes back unchanged without
            // a request.
            Assert.Equal("hello", translator.Translate("hello", "en", "EN"));
            // Only the first translation reached the listener.
            Assert.Single(Requests);
        }
    }
}
