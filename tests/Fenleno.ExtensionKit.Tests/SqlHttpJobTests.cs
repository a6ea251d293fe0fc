/*
 * End-to-end tests for the SQL and HTTP integration modules on an in-memory vault, with real
 * PostgreSQL tables and a local HTTP listener as back ends. Small helpers create property
 * definitions, build second-version documents and read property values back; other helpers
 * assemble rules, queries, HTTP calls and modules from those pieces. Each test builds a module
 * with one rule group and runs a rule through RuleStep.CommitRule, giving the document's
 * "(type-id-version)" string as the trigger. The rollback tests first call EventHandler with a
 * transaction id so the rollback is kept in named value storage, then call RollbackEventHandler
 * with the same id and check the back end and the storage.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Text;
using Dapper;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using MFilesAPI;
using Xunit;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.Config.Http;
using Fenleno.ExtensionKit.Common.Config.Http.OAuth;
using Fenleno.ExtensionKit.Common.Config.Http.Parameters;
using Fenleno.ExtensionKit.Common.Config.Http.Parameters.Simple;
using Fenleno.ExtensionKit.Common.Config.Http.Variables;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using Fenleno.ExtensionKit.Common.NamedValueStorage;
using Fenleno.ExtensionKit.Modules.HttpIntegration.Config;
using Fenleno.ExtensionKit.Modules.HttpIntegration.Exceptions;
using Fenleno.ExtensionKit.Modules.SqlIntegration;
using Fenleno.ExtensionKit.Modules.SqlIntegration.Config;
using Fenleno.ExtensionKit.Modules.SqlIntegration.Exceptions;
using Fenleno.ExtensionKit.VAF.HttpIntegration;
using Sql = Fenleno.ExtensionKit.Common.Sql.Config;
using ExecutionContext = Fenleno.ExtensionKit.Common.ExecutionContext;
using HttpMethod = Fenleno.ExtensionKit.Common.Config.Http.HttpMethod;
using KeyValuePair = Fenleno.ExtensionKit.Common.Config.Common.KeyValuePair;

namespace Fenleno.ExtensionKit.Tests
{
    // Fenleno.ExtensionKit.Modules.SqlIntegration (SQL integration on Fenleno.ExtensionKit.Common.Sql) and Fenleno.ExtensionKit.Modules.HttpIntegration (HTTP integration; module class in Fenleno.ExtensionKit.VAF/HttpIntegration), built as
    // VaultApplication's startups build them. The licence stand-in refuses, so the runs go in at ExecuteAndCommitLogic (the
    // rule, RuleStep), EventHandler with the rule list (keeps the rollback) and RollbackEventHandler (BeforeRollbackTransaction).
    // SQL runs against the local PostgreSQL, HTTP against an HttpListener on 127.0.0.1.
    public class SqlHttpJobTests
    {
        /// <summary>
        /// Connection string for the local PostgreSQL database; both the Pgsql helper and every SQL
        /// rule use it.
        /// </summary>
        private const string Pg = "Host=127.0.0.1;Port=5432;Username=fenleno;Password=fenleno;Database=fenleno_test";
        /// <summary>
        /// Namespace of the named value storage where EventHandler keeps rollback data under the
        /// transaction id; the rollback test reads it back through this name.
        /// </summary>
        private const string Nvs = "Fenleno.ExtensionKit.VAF.VaultApplication.Transactions";
        /// <summary>
        /// All rule runs here use the before-check-in-finalize event, which is also the event
        /// passed to EventHandler.
        /// </summary>
        private const MFEventHandlerType CheckIn = MFEventHandlerType.MFEventHandlerBeforeCheckInChangesFinalize;

        /// <summary>
        /// Adds a property definition to the vault (text unless a type is given) and returns its
        /// new ID for use in documents and mappings.
        /// </summary>
        private static int Prop(Vault vault, string name, MFDataType type = MFDataType.MFDatatypeText)
        {
            var pd = new PropertyDefAdmin();
            pd.PropertyDef.Name = name;
            pd.PropertyDef.DataType = type;
            return vault.PropertyDefOperations.AddPropertyDefAdmin(pd).PropertyDef.ID;
        }

        // A document in its second version ("ObjectChanged" wants a changed object).
        private static ObjVerEx Doc(Vault vault, string title, int property, string value)
        {
            // The three values set property 100 to lookup 0, property 0 to the title, and the
            // test's own property to the given text.
            var props = new PropertyValues();
            foreach (var (pd, type, v) in new (int, MFDataType, object)[] { (100, MFDataType.MFDatatypeLookup, 0), (0, MFDataType.MFDatatypeText, title), (property, MFDataType.MFDatatypeText, value) })
            {
                var pv = new PropertyValue { PropertyDef = pd };
                pv.TypedValue.SetValue(type, v);
                props.Add(-1, pv);
            }
            // Creates the document as object type 0; its first version holds the three values
            // above.
            var doc = vault.ObjectOperations.CreateNewObjectEx(0, props, null, true, true);
            var name = new PropertyValue { PropertyDef = 0 };
            name.TypedValue.SetValue(MFDataType.MFDatatypeText, title + " (rev 2)");
            // Changing the title makes a new version, and the returned ObjVerEx points at that
            // version rather than the first.
            return new ObjVerEx(vault, vault.ObjectPropertyOperations.SetProperty(doc.ObjVer, name));
        }

        /// <summary>
        /// Reads from the latest version, so the result reflects what a rule wrote after the
        /// document was built; it gives null when the property is not on the object.
        /// </summary>
        private static string Text(Vault vault, ObjID id, int property)
        {
            var props = vault.ObjectPropertyOperations.GetProperties(vault.ObjectOperations.GetLatestObjVer(id, false, true));
            return props.IndexOf(property) > 0 ? props.SearchForProperty(property).TypedValue.DisplayValue : null;
        }

        /// <summary>
        /// Produces the string that ObjVerEx.Parse reads in CommitRule, for example "(0-5-2)" for
        /// type 0, ID 5, version 2.
        /// </summary>
        private static string Ver(ObjVerEx o) => $"({o.ObjVer.Type}-{o.ObjVer.ID}-{o.ObjVer.Version})";
        /// <summary>
        /// A dynamic value that takes its input from the given property of the object being
        /// processed.
        /// </summary>
        private static DynamicProperty From(int pd) => new DynamicProperty { Property = new MFIdentifier(pd) };

        /// <summary>
        /// Names and enables any trigger-based rule and makes it trigger on objects of type 0, the
        /// type Doc creates.
        /// </summary>
        private static T Rule<T>(T rule, string name) where T : TriggerBasedRule
        {
            rule.Name = name;
            rule.Enabled = true;
            rule.TriggerObjConfig = new TriggerSourceObj { ObjType = new MFIdentifier(0) };
            return rule;
        }

        #region SQL integration

        /// <summary>
        /// Opens its own connection for each statement; Dapper's scalar result is read as long?, so
        /// statements without a result (DDL, INSERT) give 0 and count(*) gives the count.
        /// </summary>
        private static long Pgsql(string sql, object args = null)
        {
            using (var c = Common.Sql.DatabaseConnectionFactory.CreateConnection(Sql.Database.PostgreSql, Pg))
                return c.ExecuteScalar<long?>(sql, args) ?? 0;
        }

        private static string Table(string columns)
        {
            // Eight hex characters of a new GUID make the table name unique for each test, and
            // each test drops its table in its finally block.
            var table = "sqlint_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Pgsql($"CREATE TABLE {table}({columns})");
            return table;
        }

        /// <summary>
        /// A plain query with one dynamic string parameter "code", filled from the given property
        /// of the processed object.
        /// </summary>
        private static Sql.SqlQueryConfiguration Query(string sql, int codePd) => new Sql.SqlQueryConfiguration
        {
            QueryType = Sql.QueryType.Query, SqlQuery = sql,
            QueryParameters = new[] { new Sql.SqlQueryParameter { Name = "code", ParameterType = DbType.String, Mode = ParameterMode.Dynamic, DynamicType = DynamicParameterType.Property, DynamicPropertyValue = From(codePd) } }
        };

        /// <summary>
        /// The rollback query is optional; when it is given, EventHandler keeps it for the
        /// transaction.
        /// </summary>
        private static SqlIntegrationRule SqlRule(string name, Sql.SqlQueryConfiguration query, Sql.SqlQueryConfiguration rollback = null) => Rule(new SqlIntegrationRule
        {
            SqlSettings = new Sql.SqlSettings { ConnectionString = new Sql.ConnectionString { Database = Sql.Database.PostgreSql, Value = Pg }, ExecuteQuery = query, RollbackSqlQuery = rollback }
        }, name);

        /// <summary>
        /// One enabled group "G" holding only this rule, so CommitRule finds the rule by name in
        /// that group.
        /// </summary>
        private static SqlIntegrationModule SqlModule(Vault vault, SqlIntegrationRule rule) => new SqlIntegrationModule(null, new Modules.SqlIntegration.Config.Configuration
        {
            Enabled = true, RuleGroups = new List<SqlIntegrationRuleGroup> { new SqlIntegrationRuleGroup { Name = "G", Enabled = true, Rules = new List<SqlIntegrationRule> { rule } } }
        }, new EnvironmentsConfiguration(), "SqlHttpJobTests", vault, null);

        [Fact]
        public void SqlRuleWritesTheQueryResultIntoPropertiesOfTheSourceAndOfSearchTargets()
        {
            var table = Table("code text, name text, credit int");
            try
            {
                // Test rows are inserted with Dapper parameters, so the codes reach the table
                // unchanged.
                Pgsql($"INSERT INTO {table} VALUES (@a, 'Ann', 100), (@b, 'Bob', 250)", new { a = "C-1", b = "C-2" });
                var vault = new Vault("SQL integration vault", "{0F0F0F0F-0000-0000-0000-000000000170}");
                int code = Prop(vault, "Customer code"), name = Prop(vault, "Customer name"), credit = Prop(vault, "Credit", MFDataType.MFDatatypeInteger);
                var order = Doc(vault, "Order 1", code, "C-2");
                var rule = SqlRule("Customer lookup", Query($"SELECT name, credit FROM {table} WHERE code = @code", code));
                // The name column is mapped by its name, and credit by position: index 1 is the
                // second selected column.
                rule.ResultProperties = new[]
                {
                    new Sql.SqlQueryResultProperty { Property = new MFIdentifier(name), ColumnReferenceType = Sql.SqlQueryColumnReferenceType.Name, ColumnName = "name" },
                    new Sql.SqlQueryResultProperty { Property = new MFIdentifier(credit), ColumnIndex = 1 }
                };
                var module = SqlModule(vault, rule);
                // The configuration says Enabled = true, yet the module still reports false, which
                // is why the tests call the rule step directly.
                Assert.False(module.Enabled);   // licence gate closed

                // The order carries "C-2", so the query returns Bob's row; no search object is
                // given.
                module.CommitRule(vault, Ver(order), null, rule.Name, ExecutionContext.External, CheckIn);
                Assert.Equal("Bob", Text(vault, order.ObjID, name));
                // The integer property is read as its display text, hence "250".
                Assert.Equal("250", Text(vault, order.ObjID, credit));

                // Search targets: each document with a customer code gets the row of its own code (value from the target).
                var other = Doc(vault, "Order 2", code, "C-1");
                // Specify makes the rule write to the objects its search filter finds and take the
                // parameter value from each of those objects, not from the trigger.
                rule.SetPropertiesOn = rule.SqlSettings.ValueFrom = ValueFromExt.Specify;
                // "Not equal to empty text" matches every document that has a customer code, so
                // both orders are found.
                rule.StaticSpecifySearchFilters = new[] { new Filter { SearchConditions = new SearchConditionsJA { new SearchConditionJA
                {
                    Expression = new ExpressionJA { PropertyDef = new MFIdentifier(code) }, ConditionType = MFConditionType.MFConditionTypeNotEqual,
                    TypedValue = new TypedValueJA { DataType = MFDataType.MFDatatypeText, Value = "" }
                } } } };
                // Only the name mapping stays, so the credit values written by the first run are
                // not touched this time.
                rule.ResultProperties = rule.ResultProperties.Take(1).ToList();
                module.CommitRule(vault, Ver(order), null, rule.Name, ExecutionContext.External, CheckIn);
                Assert.Equal("Ann", Text(vault, other.ObjID, name));
                // Each target is looked up with its own code: Order 2 ("C-1") gets Ann, and the
                // order keeps Bob.
                Assert.Equal("Bob", Text(vault, order.ObjID, name));

                // A mapping to no property stops the rule (error handling Stop), naming it.
                rule.ResultProperties = new[] { new Sql.SqlQueryResultProperty { Property = null } };
                // With error handling set to Stop, the failure surfaces as a SqlRuleException
                // instead of being logged and skipped.
                var ex = Assert.Throws<SqlRuleException>(() => module.CommitRule(vault, Ver(order), null, rule.Name, ExecutionContext.External, CheckIn));
                Assert.Contains("Customer lookup", ex.Message);
            }
            finally { Pgsql($"DROP TABLE IF EXISTS {table}"); }
        }

        [Fact]
        public void RolledBackTransactionRunsTheRollbackSqlKeptForIt()
        {
            var table = Table("code text, note text");
            try
            {
                var vault = new Vault("SQL rollback vault", "{0F0F0F0F-0000-0000-0000-000000000171}");
                int code = Prop(vault, "Order code");
                var order = Doc(vault, "Order 7", code, "O-7");
                var rule = SqlRule("Export order", Query($"INSERT INTO {table}(code, note) VALUES (@code, 'exported')", code),
                    Query($"DELETE FROM {table} WHERE code = @code", code));
                var module = SqlModule(vault, rule);
                // A fresh transaction id keeps the kept rollback entries of different runs apart
                // in named value storage.
                var tx = "{TX-SQL-" + Guid.NewGuid().ToString("N") + "}";
                string count = $"SELECT count(*) FROM {table} WHERE code = @c";

                // The check-in event keeps the resolved rollback query under the transaction; then the rule runs.
                module.EventHandler(vault, module.Config, module.Config.Rules, order, 1, tx, CheckIn);
                Assert.True(vault.TryGetValueFromNVS<TransactionRollbackNvsValue>(tx, out var kept, Nvs));
                Assert.Equal("Export order", kept.Rules.Single().RuleName);
                module.CommitRule(vault, Ver(order), null, rule.Name, ExecutionContext.External, CheckIn);
                // The INSERT ran with the order's code, so exactly one "O-7" row exists.
                Assert.Equal(1, Pgsql(count, new { c = "O-7" }));

                // The transaction rolls back: the DELETE runs with the object's value and the record goes.
                module.RollbackEventHandler(tx);
                Assert.Equal(0, Pgsql(count, new { c = "O-7" }));
                // After the rollback runs, its entry is removed from storage, so it cannot run
                // twice.
                Assert.False(vault.TryGetValueFromNVS<TransactionRollbackNvsValue>(tx, out _, Nvs));

                // With no source object the query runs with its static parameters (a stored procedure here).
                Pgsql($"CREATE PROCEDURE {table}_add(c text) LANGUAGE sql AS $$ INSERT INTO {table}(code, note) VALUES (c, 'manual') $$");
                rule.SqlSettings.ExecuteQuery = new Sql.SqlQueryConfiguration
                {
                    QueryType = Sql.QueryType.StoredProcedure, StoredProcedureName = table + "_add",
                    StoredProcedureParameters = new[] { new Sql.SqlQueryParameter { Name = "c", ParameterType = DbType.String, Mode = ParameterMode.Static, StringValue = "M-1" } }
                };
                // A null trigger makes CommitRule pass TriggerMatchType.None, so only the static
                // "M-1" value feeds the procedure.
                module.CommitRule(vault, null, null, rule.Name, ExecutionContext.External, CheckIn);
                Assert.Equal(1, Pgsql(count, new { c = "M-1" }));
            }
            finally { Pgsql($"DROP TABLE IF EXISTS {table}; DROP PROCEDURE IF EXISTS {table}_add(text)"); }
        }

        [Fact]
        public void PlaceholderValueWithAnApostropheIsReadAsOneTextLiteral()
        {
            var table = Table("name text, credit int");
            try
            {
                Pgsql($"INSERT INTO {table} VALUES (@n, 300)", new { n = "O'Brien" });
                var vault = new Vault("SQL placeholder vault", "{0F0F0F0F-0000-0000-0000-000000000172}");
                int name = Prop(vault, "Customer name"), credit = Prop(vault, "Credit", MFDataType.MFDatatypeInteger);
                var order = Doc(vault, "Order 3", name, "O'Brien");
                // The placeholder is replaced inside the quotes of the SQL text itself, not passed
                // as a parameter.
                var rule = SqlRule("Credit by name", new Sql.SqlQueryConfiguration { QueryType = Sql.QueryType.Query, SqlQuery = $"SELECT credit FROM {table} WHERE name = '%PROPERTY_{name}%'" });
                rule.ResultProperties = new[] { new Sql.SqlQueryResultProperty { Property = new MFIdentifier(credit), ColumnIndex = 0 } };

                SqlModule(vault, rule).CommitRule(vault, Ver(order), null, rule.Name, ExecutionContext.External, CheckIn);
                // The row is found only if "O'Brien" matched as a whole, apostrophe included, so
                // the rule writes 300.
                Assert.Equal("300", Text(vault, order.ObjID, credit));
            }
            finally { Pgsql($"DROP TABLE IF EXISTS {table}"); }
        }

        #endregion

        #region HTTP integration

        // /json and /xml answer with a customer, /token with an OAuth token, /rollback with 204, anything else with 500 and a text body.
        private sealed class Server : IDisposable
        {
            /// <summary>
            /// Serves each request on the one background thread started by the constructor.
            /// </summary>
            private readonly HttpListener _listener = new HttpListener();
            public readonly string Url;
            /// <summary>
            /// Each entry has the form "METHOD path?query Authorization body" with whitespace
            /// stripped from the body and the line trimmed, so requests without a header or body
            /// end without trailing spaces.
            /// </summary>
            public readonly List<string> Requests = new List<string>();

            public Server()
            {
                // Binding to port 0 makes the system choose a free port; the probe is then
                // released and the listener takes that port.
                var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
                probe.Stop();
                _listener.Prefixes.Add(Url);
                _listener.Start();
                // The loop ends when Answer returns false, which happens once Dispose closes the
                // listener; the thread is a background thread, so it never keeps the test process
                // alive.
                new System.Threading.Thread(() => { while (Answer()) { } }) { IsBackground = true }.Start();
            }

            private bool Answer()
            {
                HttpListenerContext ctx;
                // GetContext throws after the listener is closed, and that is the signal to stop
                // serving.
                try { ctx = _listener.GetContext(); } catch { return false; }
                var rq = ctx.Request;
                // Whitespace is removed so that request bodies compare the same however they were
                // formatted.
                var body = System.Text.RegularExpressions.Regex.Replace(new System.IO.StreamReader(rq.InputStream).ReadToEnd(), @"\s+", "");
                // Locked because this thread adds entries while the test thread can read the list.
                lock (Requests) Requests.Add($"{rq.HttpMethod} {rq.Url.PathAndQuery} {rq.Headers["Authorization"]} {body}".Trim());
                // The /xml answer echoes the "code" query value into an attribute, so the raw-body
                // test can see the value that was sent.
                var (status, answer) = rq.Url.AbsolutePath == "/json" ? (200, "{\"customer\":{\"name\":\"Bob\",\"tags\":[\"a\",\"b\"]}}")
                    : rq.Url.AbsolutePath == "/xml" ? (200, $"<customer code=\"{rq.QueryString["code"]}\"><name>Ann</name></customer>")
                    : rq.Url.AbsolutePath == "/token" ? (200, "{\"access_token\":\"T1\",\"expires_in\":3600}")
                    : rq.Url.AbsolutePath == "/rollback" ? (204, "") : (500, "internal error");
                ctx.Response.StatusCode = status;
                var bytes = Encoding.UTF8.GetBytes(answer);
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                // Closing the response sends it to the client; the listener then waits for the
                // next request.
                ctx.Response.Close();
                return true;
            }

            public void Dispose() => _listener.Close();
        }

        /// <summary>
        /// A call with a "code" query parameter filled from the given property; GET unless another
        /// method is given.
        /// </summary>
        private static HttpSettings Call(string url, int codePd, HttpMethod method = HttpMethod.GET) => new HttpSettings
        {
            URL = url, Method = method, RequestTimeout = 5,
            QueryParameters = new[] { new KeyValuePair { Name = "code", Type = KeyValuePair.DynamicParameterType.Property, DynamicProperty = From(codePd) } }
        };

        /// <summary>
        /// The same path goes into both JsonPath and XPath, so one helper serves either
        /// transformation; with None the path is null.
        /// </summary>
        private static TargetProperty Target(int pd, Transformation t, string path) => new TargetProperty
        {
            Property = new MFIdentifier(pd), ResponseTransformation = t, JsonPath = path, XPath = path
        };

        /// <summary>
        /// Credentials are set on the group, so every rule passed in calls with the same
        /// authentication.
        /// </summary>
        private static HttpIntegrationModule HttpModule(Vault vault, ServiceCredentials credentials, params HttpIntegrationRule[] rules) => new HttpIntegrationModule(null, new Modules.HttpIntegration.Config.Configuration
        {
            Enabled = true, RuleGroups = new List<HttpIntegrationRuleGroup> { new HttpIntegrationRuleGroup { Name = "G", Enabled = true, Credentials = credentials, Rules = rules.ToList() } }
        }, new EnvironmentsConfiguration(), "SqlHttpJobTests", vault, null);

        [Fact]
        public void HttpRulesMapJsonByJsonPathAndXmlByXPathIntoProperties()
        {
            using (var server = new Server())
            {
                var vault = new Vault("HTTP integration vault", "{0F0F0F0F-0000-0000-0000-000000000340}");
                int code = Prop(vault, "Customer code"), name = Prop(vault, "Customer name"), tags = Prop(vault, "Tags"), raw = Prop(vault, "Raw");
                var order = Doc(vault, "Order 1", code, "C-2");
                var tagList = Target(tags, Transformation.JsonPath, "$.customer.tags[*]");
                // Array cardinality with Concatenate joins all matched values into one text; the
                // test expects "a;b".
                tagList.ResultCardinality = ResultCardinality.Array;
                tagList.ArrayToTextBehavior = ArrayToTextBehavior.Concatenate;
                var json = Rule(new HttpIntegrationRule { HttpSettings = Call(server.Url + "json", code), ResultProperties = new[] { Target(name, Transformation.JsonPath, "$.customer.name"), tagList } }, "JSON customer");
                var xml = Rule(new HttpIntegrationRule { HttpSettings = Call(server.Url + "xml", code), ResultProperties = new[] { Target(name, Transformation.XPath, "name"), Target(raw, Transformation.None, null) } }, "XML customer");
                // Client-credentials OAuth pointed at the listener's /token path, which always
                // answers with token "T1".
                var oauth = new ServiceCredentials { AuthType = AuthenticationType.OAuth2, OAuth2ServiceCredentialsConfig = new OAuth2ServiceCredentials() };
                oauth.OAuth2ServiceCredentialsConfig.AuthorizationRequest = new AuthorizationRequestSettings { AuthorizationUrl = server.Url + "token", GrantType = GrantType.ClientCredentials, ClientId = "id", ClientSecret = "secret" };
                var module = HttpModule(vault, oauth, json, xml);
                Assert.False(module.Enabled);   // licence gate closed

                module.CommitRule(vault, Ver(order), null, json.Name, ExecutionContext.External, CheckIn);
                Assert.Equal("Bob", Text(vault, order.ObjID, name));
                Assert.Equal("a;b", Text(vault, order.ObjID, tags));
                // The token request comes first with the client credentials, and then the data
                // call carries "Bearer T1" taken from the token answer.
                Assert.Equal(new[] { "POST /token Basic aWQ6c2VjcmV0 grant_type=client_credentials", "GET /json?code=C-2 Bearer T1" }, server.Requests);

                module.CommitRule(vault, Ver(order), null, xml.Name, ExecutionContext.External, CheckIn);
                Assert.Equal("Ann", Text(vault, order.ObjID, name));
                // Transformation None stores the whole response body in the property.
                Assert.Equal("<customer code=\"C-2\"><name>Ann</name></customer>", Text(vault, order.ObjID, raw));   // pass-through
                Assert.Equal("GET /xml?code=C-2 Bearer T1", server.Requests.Last());   // the token kept in named value storage, no new /token call
                // Three requests in all: one token, one JSON call and one XML call.
                Assert.Equal(3, server.Requests.Count);
            }
        }

        [Fact]
        public void FailingHttpCallStopsTheRuleAndTheRollbackCallIsSent()
        {
            using (var server = new Server())
            {
                var vault = new Vault("HTTP rollback vault", "{0F0F0F0F-0000-0000-0000-000000000341}");
                int code = Prop(vault, "Order code"), name = Prop(vault, "Customer name");
                var order = Doc(vault, "Order 9", code, "O-9");
                // The /fail path answers 500 with a plain-text body.
                var post = Call(server.Url + "fail", code, HttpMethod.POST);
                post.BodyType = BodyType.Json;
                // "@no" is replaced by the value of the JSON body variable named "no"; as a Text
                // parameter it is sent as a quoted string, as the logged body
                // "{\"order\":\"O-9\"}" shows.
                post.JsonBody = "{\"order\":@no}";
                post.JsonBodyVariables = new[] { new JsonHttpBodyVariable { SingleValue = new JsonHttpBodySimpleParameter
                    { Name = "no", ParameterType = HttpParameterType.Text, Mode = ParameterMode.Dynamic, DynamicType = DynamicParameterType.Property, DynamicPropertyValue = From(code) } } };
                // The rollback call is a DELETE to /rollback with the same "code" query parameter.
                var rule = Rule(new HttpIntegrationRule
                {
                    HttpSettings = post, RollbackHttpSettings = Call(server.Url + "rollback", code, HttpMethod.DELETE),
                    ResultProperties = new[] { Target(name, Transformation.JsonPath, "$.name") }
                }, "Register order");
                // Basic credentials on the group; both the failing call and the rollback call
                // carry the same Basic header.
                var basic = new ServiceCredentials { AuthType = AuthenticationType.Basic, BasicServiceCredentialsConfig = new BasicServiceCredentials { ServiceUsername = "user", ServicePassword = "pass" } };
                var module = HttpModule(vault, basic, rule);
                var tx = "{TX-HTTP-" + Guid.NewGuid().ToString("N") + "}";

                // EventHandler keeps the rollback call under the transaction id.
                module.EventHandler(vault, module.Config, module.Config.Rules, order, 1, tx, CheckIn);
                Assert.Empty(server.Requests);   // the rollback call is only kept, not sent

                // The 500 answer is no JSON: the mapping fails and the rule stops the check-in.
                var ex = Assert.Throws<HttpRuleException>(() => module.CommitRule(vault, Ver(order), null, rule.Name, ExecutionContext.External, CheckIn));
                Assert.Contains("Register order", ex.Message);
                // The mapping failed, so no name was written to the order.
                Assert.True(string.IsNullOrEmpty(Text(vault, order.ObjID, name)));

                // BeforeRollbackTransaction: the kept call goes out once, with the object's value and the credentials.
                module.RollbackEventHandler(tx);
                // The second call finds no kept entry and sends nothing, so only one DELETE is
                // logged.
                module.RollbackEventHandler(tx);
                // The log shows both calls with the order's "O-9" value: the failing POST with its
                // JSON body, then the DELETE, which has no body.
                Assert.Equal(new[] { "POST /fail?code=O-9 Basic dXNlcjpwYXNz {\"order\":\"O-9\"}", "DELETE /rollback?code=O-9 Basic dXNlcjpwYXNz" }, server.Requests);
            }
        }

        #endregion
    }
}
