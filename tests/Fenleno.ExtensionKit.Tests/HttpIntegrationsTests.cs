using System;
using System.Collections.Generic;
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
    // Part 034: an HTTP rule's call (query string from object properties) and its XPath mapping of the reply, run at
    // the module's own step below the licence check against a local HTTP listener.
    public class HttpIntegrationsTests
    {
        [Fact]
        public void QueryValueWithAnAmpersandReachesTheServerWholeAndComesBackAsText()
        {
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
                try { ctx = listener.GetContext(); } catch { return; }
                var bytes = Encoding.UTF8.GetBytes($"<customer><name>{System.Security.SecurityElement.Escape(ctx.Request.QueryString["code"])}</name></customer>");
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }) { IsBackground = true }.Start();

            using (listener)
            {
                var vault = new Vault("HTTP integrations vault", "{0F0F0F0F-0000-0000-0000-000000000342}");
                int code = AddProperty(vault, "Customer code"), name = AddProperty(vault, "Customer name");
                var props = new PropertyValues();
                foreach (var (pd, type, value) in new (int, MFDataType, object)[] { (100, MFDataType.MFDatatypeLookup, 0), (0, MFDataType.MFDatatypeText, "Order"), (code, MFDataType.MFDatatypeText, "Smith & Sons") })
                {
                    var pv = new PropertyValue { PropertyDef = pd };
                    pv.TypedValue.SetValue(type, value);
                    props.Add(-1, pv);
                }
                var order = vault.ObjectOperations.CreateNewObjectEx(0, props, null, true, true).ObjVer;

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

                module.CommitRule(vault, $"({order.Type}-{order.ID}-{order.Version})", null, "Customer", ExecutionContext.External, MFEventHandlerType.MFEventHandlerBeforeCheckInChangesFinalize);
                var latest = vault.ObjectPropertyOperations.GetProperties(vault.ObjectOperations.GetLatestObjVer(order.ObjID, false, true));
                Assert.Equal("Smith & Sons", latest.SearchForProperty(name).TypedValue.DisplayValue);
            }
        }

        private static int AddProperty(Vault vault, string name)
        {
            var pd = new PropertyDefAdmin();
            pd.PropertyDef.Name = name;
            pd.PropertyDef.DataType = MFDataType.MFDatatypeText;
            return vault.PropertyDefOperations.AddPropertyDefAdmin(pd).PropertyDef.ID;
        }
    }
}
