/*
 * Tests the HTTP integration rule end to end: request building, the call itself, and mapping the
 * reply back into the vault. Each test starts an HttpListener on a free loopback port that answers
 * exactly one request, on a background thread. The reply echoes what the server received as XML.
 * The test creates a document in a vault and runs the rule through CommitRule. It then reads the
 * latest version's properties or files, where XPath result mappings have stored the echoed parts.
 * So each assertion checks what actually went over the wire.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Xunit;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.Config.Http;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using Fenleno.ExtensionKit.Modules.HttpIntegration.Config;
using Fenleno.ExtensionKit.VAF.HttpIntegration;
using ExecutionContext = Fenleno.ExtensionKit.Common.ExecutionContext;
using HttpMethod = Fenleno.ExtensionKit.Common.Config.Http.HttpMethod;
using KeyValuePair = Fenleno.ExtensionKit.Common.Config.Common.KeyValuePair;

namespace Fenleno.ExtensionKit.Tests
{
    // Fenleno.ExtensionKit.Modules.HttpIntegration: an HTTP rule's call (query string from object properties, Content-Type header, JSON body) and its XPath
    // mapping of the reply to properties and files, run at the module's own step below the licence check against a local
    // HTTP listener.
    public class HttpIntegrationsTests
    {
        /// <summary>
        /// The code "Smith &amp; Sons" contains an ampersand. If it were not encoded in the query,
        /// the server would parse code as "Smith " and treat " Sons" as a separate key.
        /// </summary>
        [Fact]
        public void QueryValueWithAnAmpersandReachesTheServerWholeAndComesBackAsText()
        {
            // Opening a TcpListener on port 0 lets the OS pick a free port. The probe is then
            // stopped so the HttpListener can take that port.
            var listener = new HttpListener();
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            listener.Prefixes.Add(url);
            listener.Start();
            // The reply echoes the received code as the element's text.
            new System.Threading.Thread(() =>
            {
                HttpListenerContext ctx;
                // GetContext throws once the listener is disposed. The thread then simply ends.
                try { ctx = listener.GetContext(); } catch { return; }
                // Escape turns "&" into "&amp;" so the reply is well-formed XML, and the XPath
                // text read returns the decoded "Smith & Sons".
                var bytes = Encoding.UTF8.GetBytes($"<customer><name>{System.Security.SecurityElement.Escape(ctx.Request.QueryString["code"])}</name></customer>");
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }) { IsBackground = true }.Start();

            // Disposing the listener at the end releases the port and unblocks a GetContext that
            // is still waiting.
            using (listener)
            {
                var vault = new Vault("HTTP integrations vault", "{0F0F0F0F-0000-0000-0000-000000000342}");
                // Two new text property definitions: one feeds the query, one receives the reply.
                int code = AddProperty(vault, "Customer code"), name = AddProperty(vault, "Customer name");
                var props = new PropertyValues();
                // Class lookup 0, title "Order", and the customer code that holds the ampersand.
                foreach (var (pd, type, value) in new (int, MFDataType, object)[] { (100, MFDataType.MFDatatypeLookup, 0), (0, MFDataType.MFDatatypeText, "Order"), (code, MFDataType.MFDatatypeText, "Smith & Sons") })
                {
                    var pv = new PropertyValue { PropertyDef = pd };
                    pv.TypedValue.SetValue(type, value);
                    props.Add(-1, pv);
                }
                var order = vault.ObjectOperations.CreateNewObjectEx(0, props, null, true, true).ObjVer;

                // The query parameter "code" takes its value from the code property. The XPath
                // "name" is read against the reply root, so it selects customer/name.
                var rule = new HttpIntegrationRule
                {
                    Name = "Customer", Enabled = true, TriggerObjConfig = new TriggerSourceObj { ObjType = new MFIdentifier(0) },
                    HttpSettings = new HttpSettings
                    {
                        URL = url + "customer", Method = HttpMethod.GET, RequestTimeout = 5,
                        QueryParameters = new[] { new KeyValuePair { Name = "code", Type = KeyValuePair.DynamicParameterType.Property, DynamicProperty = new DynamicProperty { Property = new MFIdentifier(code) } } }
                    },
                    ResultProperties = new[] { new TargetProperty { Property = new MFIdentifier(name), ResponseTransformation = Transformation.XPath, XPath = "name" } }
                };
                var module = new HttpIntegrationModule(null, new Configuration
                {
                    Enabled = true, RuleGroups = new List<HttpIntegrationRuleGroup> { new HttpIntegrationRuleGroup { Name = "G", Enabled = true, Credentials = new ServiceCredentials(), Rules = new List<HttpIntegrationRule> { rule } } }
                }, new EnvironmentsConfiguration(), "HttpIntegrationsTests", vault, null);
                Assert.False(module.Enabled);   // licence gate closed

                // The object version is passed as the text "(type-id-version)", and the rule is
                // chosen by its name "Customer".
                module.CommitRule(vault, $"({order.Type}-{order.ID}-{order.Version})", null, "Customer", ExecutionContext.External, MFEventHandlerType.MFEventHandlerBeforeCheckInChangesFinalize);
                var latest = vault.ObjectPropertyOperations.GetProperties(vault.ObjectOperations.GetLatestObjVer(order.ObjID, false, true));
                // The whole value came back, which shows the query carried it intact in both
                // directions.
                Assert.Equal("Smith & Sons", latest.SearchForProperty(name).TypedValue.DisplayValue);
            }
        }

        [Fact]
        public void ContentTypeWithACharsetIsSentWithTheBody()
        {
            // The reply echoes the received Content-Type and body.
            using (var listener = Listen(out var url, r =>
            {
                // The body is echoed without escaping. That works because "Order 1" contains no
                // XML markup characters.
                using (var reader = new System.IO.StreamReader(r.InputStream, Encoding.UTF8))
                    return $"<sent><type>{r.ContentType}</type><body>{reader.ReadToEnd()}</body></sent>";
            }))
            {
                var (vault, order) = Order();
                int type = AddProperty(vault, "Sent type"), body = AddProperty(vault, "Sent body");
                // The Content-Type header comes from a static expression and includes a charset
                // parameter. The test checks that the parameter survives.
                var rule = Rule(new HttpSettings
                {
                    URL = url + "orders", Method = HttpMethod.POST, RequestTimeout = 5, BodyType = BodyType.Raw, RawBody = "Order 1",
                    Headers = new[] { new KeyValuePair { Name = "Content-Type", Type = KeyValuePair.DynamicParameterType.Expression, DynamicExpression = "text/plain; charset=utf-8" } }
                });
                // Each XPath picks one echoed part into its own property.
                rule.ResultProperties = new[]
                {
                    new TargetProperty { Property = new MFIdentifier(type), ResponseTransformation = Transformation.XPath, XPath = "type" },
                    new TargetProperty { Property = new MFIdentifier(body), ResponseTransformation = Transformation.XPath, XPath = "body" }
                };

                var latest = Run(vault, order, rule);
                // The server saw the full header, including "; charset=utf-8".
                Assert.Equal("text/plain; charset=utf-8", latest.SearchForProperty(type).TypedValue.DisplayValue);
                Assert.Equal("Order 1", latest.SearchForProperty(body).TypedValue.DisplayValue);
            }
        }

        [Fact]
        public void JsonBodyWithEmptyElementsRemovedKeepsADateTextAsWritten()
        {
            // The received JSON is escaped so that characters such as < and & in the body cannot
            // break the XML reply.
            using (var listener = Listen(out var url, r =>
            {
                using (var reader = new System.IO.StreamReader(r.InputStream, Encoding.UTF8))
                    return $"<sent>{System.Security.SecurityElement.Escape(reader.ReadToEnd())}</sent>";
            }))
            {
                var (vault, order) = Order();
                int reply = AddProperty(vault, "Sent body");
                // @ref is a body variable replaced by the static text "A-1". With
                // RemoveEmptyBodyElements, the "note": null member should not be sent.
                var rule = Rule(new HttpSettings
                {
                    URL = url + "orders", Method = HttpMethod.POST, RequestTimeout = 5, BodyType = BodyType.Json, RemoveEmptyBodyElements = true,
                    JsonBody = "{ \"ref\": @ref, \"due\": \"2024-01-31T14:05:00+02:00\", \"note\": null }",
                    JsonBodyVariables = new[] { new Common.Config.Http.Variables.JsonHttpBodyVariable { SingleValue = new Common.Config.Http.Parameters.Simple.JsonHttpBodySimpleParameter
                        { Name = "ref", ParameterType = Common.Config.Http.Parameters.HttpParameterType.Text, Mode = ParameterMode.Static, StringValue = "A-1" } } }
                });
                // The absolute XPath /sent reads the whole echoed body as the property's text.
                rule.ResultProperties = new[] { new TargetProperty { Property = new MFIdentifier(reply), ResponseTransformation = Transformation.XPath, XPath = "/sent" } };

                // DateParseHandling.None keeps "due" as a string. Otherwise Json.NET would turn it
                // into a DateTime, and the string cast could come back in another format or
                // offset.
                var sent = Newtonsoft.Json.Linq.JObject.Load(new Newtonsoft.Json.JsonTextReader(new System.IO.StringReader(Run(vault, order, rule).SearchForProperty(reply).TypedValue.DisplayValue))
                    { DateParseHandling = Newtonsoft.Json.DateParseHandling.None });
                Assert.Equal("A-1", (string)sent["ref"]);
                Assert.Equal("2024-01-31T14:05:00+02:00", (string)sent["due"]);
                // The JObject indexer returns C# null only for a missing key; a JSON null gives a
                // JValue. So this checks that the member was removed, not just sent as null.
                Assert.Null(sent["note"]);
            }
        }

        [Fact]
        public void ResponseFileNamedWithoutADotIsAddedUnderTheWholeName()
        {
            // The reply ignores the request and always returns the same content element.
            using (var listener = Listen(out var url, r => "<reply><content>Release notes</content></reply>"))
            {
                var (vault, order) = Order();
                var rule = Rule(new HttpSettings { URL = url + "notes", Method = HttpMethod.GET, RequestTimeout = 5 });
                // A static file name with no dot. The XML node's string content becomes the file's
                // content.
                rule.ResultFiles = new[]
                {
                    new File { FileResponseType = FileResponseType.Xml, FileXPath = "/reply/content", FileRepresentation = Common.Config.Common.Selector.FileRepresentation.String,
                        JsonFilenameType = FilenameType.Static, Filename = "README" }
                };

                Run(vault, order, rule);
                var files = vault.ObjectFileOperations.GetFiles(vault.ObjectOperations.GetLatestObjVer(order.ObjID, false, true)).Cast<ObjectFile>().ToList();
                var readme = Assert.Single(files, f => f.Title == "README");
                // With no dot, the whole name becomes the title and the extension stays empty.
                Assert.Equal("", readme.Extension);
            }
        }

        // A local HTTP listener that answers one request with the given reply text.
        private static HttpListener Listen(out string url, Func<HttpListenerRequest, string> reply)
        {
            // Same free-port probe and one-shot background responder as in the first test, with
            // the reply text supplied by the caller.
            var listener = new HttpListener();
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            listener.Prefixes.Add(url);
            listener.Start();
            new System.Threading.Thread(() =>
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch { return; }
                var bytes = Encoding.UTF8.GetBytes(reply(ctx.Request));
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }) { IsBackground = true }.Start();
            return listener;
        }

        // A document "Order" in a new vault.
        private static (Vault, ObjVer) Order()
        {
            // A new GUID per call gives each test its own vault.
            var vault = new Vault("HTTP integrations vault", "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}");
            var props = new PropertyValues();
            foreach (var (pd, type, value) in new (int, MFDataType, object)[] { (100, MFDataType.MFDatatypeLookup, 0), (0, MFDataType.MFDatatypeText, "Order") })
            {
                var pv = new PropertyValue { PropertyDef = pd };
                pv.TypedValue.SetValue(type, value);
                props.Add(-1, pv);
            }
            return (vault, vault.ObjectOperations.CreateNewObjectEx(0, props, null, true, true).ObjVer);
        }

        /// <summary>
        /// Every rule triggers on object type 0, matching the documents created by Order().
        /// </summary>
        private static HttpIntegrationRule Rule(HttpSettings settings) => new HttpIntegrationRule
        {
            Name = "Order", Enabled = true, TriggerObjConfig = new TriggerSourceObj { ObjType = new MFIdentifier(0) }, HttpSettings = settings
        };

        // The rule's step below the licence check, on the order's version; returns the latest properties.
        private static PropertyValues Run(Vault vault, ObjVer order, HttpIntegrationRule rule)
        {
            // A fresh module per call, with the rule as the only member of one enabled group.
            // CommitRule then finds it by rule.Name.
            var module = new HttpIntegrationModule(null, new Configuration
            {
                Enabled = true, RuleGroups = new List<HttpIntegrationRuleGroup> { new HttpIntegrationRuleGroup { Name = "G", Enabled = true, Credentials = new ServiceCredentials(), Rules = new List<HttpIntegrationRule> { rule } } }
            }, new EnvironmentsConfiguration(), "HttpIntegrationsTests", vault, null);
            module.CommitRule(vault, $"({order.Type}-{order.ID}-{order.Version})", null, rule.Name, ExecutionContext.External, MFEventHandlerType.MFEventHandlerBeforeCheckInChangesFinalize);
            // Reads the properties after the rule's changes, from the latest version rather than
            // the one passed in.
            return vault.ObjectPropertyOperations.GetProperties(vault.ObjectOperations.GetLatestObjVer(order.ObjID, false, true));
        }

        private static int AddProperty(Vault vault, string name)
        {
            // Adds a text property definition and returns the ID the vault gives it.
            var pd = new PropertyDefAdmin();
            pd.PropertyDef.Name = name;
            pd.PropertyDef.DataType = MFDataType.MFDatatypeText;
            return vault.PropertyDefOperations.AddPropertyDefAdmin(pd).PropertyDef.ID;
        }
    }
}
