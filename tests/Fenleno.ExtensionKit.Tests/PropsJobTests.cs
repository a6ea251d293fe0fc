/*
 * Runs module jobs of the extension kit against in-memory vaults. Each test builds property
 * definitions and objects with the helpers below, configures one module with rules, and then calls
 * that module's calculation or private steps directly, because its Enabled check stays false.
 * Vault events raised by check-out and check-in are hooked, so rules run inside a save the way the
 * application's dispatch runs them. Results are always read back from the object's latest version.
 * The translation test answers the parser's web requests from a local HttpListener, and the
 * property builder test needs a PostgreSQL server at the connection string it uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Dapper;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Newtonsoft.Json.Linq;
using Xunit;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Calendar;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.Sql;
using Fenleno.ExtensionKit.Common.Sql.Config;
using Fenleno.ExtensionKit.Modules.AutoProperties;
using Fenleno.ExtensionKit.Modules.AutoProperties.Config;
using Fenleno.ExtensionKit.Modules.AutoProperties.Parsers.AfterExpansion;
using Fenleno.ExtensionKit.Modules.ExtendedAssignments;
using Fenleno.ExtensionKit.Modules.ExtendedAssignments.Config;
using Fenleno.ExtensionKit.Modules.PropertyBuilder;
using Fenleno.ExtensionKit.Modules.PropertyBuilder.Config;
using Fenleno.VaultTranslate;
using Fenleno.VaultTranslate.Service.MicrosoftTranslate;
using AssignmentsConfiguration = Fenleno.ExtensionKit.Modules.ExtendedAssignments.Config.Configuration;

namespace Fenleno.ExtensionKit.Tests
{
    // Fenleno.ExtensionKit.Modules.AutoProperties, Fenleno.ExtensionKit.Modules.PropertyBuilder, Fenleno.ExtensionKit.Modules.ExtendedAssignments and Fenleno.VaultTranslate (through Fenleno.ExtensionKit.Modules.AutoProperties's TRANSLATE parser): module jobs on in-memory vault objects behind the
    // closed licence gate, entered at the module's own step right after its Enabled check (CalculateAndSaveProperties, see RuleStep).
    public class PropsJobTests
    {
        /// <summary>
        /// Short alias for the text data type, used by nearly every property value built here.
        /// </summary>
        private const MFDataType T = MFDataType.MFDatatypeText;
        private static MFIdentifier M(int id) => new MFIdentifier(id);

        /// <summary>
        /// A null value is stored as a typed NULL of the given type, so the property is present but
        /// empty, and Text later reads it as "".
        /// </summary>
        private static PropertyValue Pv(int property, MFDataType type, object value)
        {
            var pv = new PropertyValue { PropertyDef = property };
            if (value == null) pv.TypedValue.SetValueToNULL(type); else pv.TypedValue.SetValue(type, value);
            return pv;
        }

        /// <summary>
        /// An empty id list becomes a NULL multi-select rather than an empty array, so a cleared
        /// list is written the same way as an unset one.
        /// </summary>
        private static PropertyValue Ml(int property, params int[] ids) => Pv(property, MFDataType.MFDatatypeMultiSelectLookup, ids.Length == 0 ? null : ids);

        /// <summary>
        /// Returns the new definition's ID. valueList stays 0 for non-lookup types and names the
        /// list or object type for lookups.
        /// </summary>
        private static int AddProperty(Vault vault, string name, MFDataType type, int valueList = 0)
        {
            var pd = new PropertyDefAdmin();
            pd.PropertyDef.Name = name;
            pd.PropertyDef.DataType = type;
            pd.PropertyDef.ValueList = valueList;
            return vault.PropertyDefOperations.AddPropertyDefAdmin(pd).PropertyDef.ID;
        }

        /// <summary>
        /// Property 100 is set to the class before the caller's values. The last argument checks
        /// the object in, so it starts at version 1 and a single save by a rule makes version 2.
        /// </summary>
        private static ObjVerEx Create(Vault vault, int type, int cls, params PropertyValue[] values)
        {
            var props = new PropertyValues();
            props.Add(-1, Pv(100, MFDataType.MFDatatypeLookup, cls));
            foreach (var v in values) props.Add(-1, v);
            return new ObjVerEx(vault, vault.ObjectOperations.CreateNewObjectEx(type, props, null, false, true));
        }

        /// <summary>
        /// Always reloads the latest version instead of using a possibly stale ObjVerEx, so writes
        /// made by the module are seen. An unset NULL value displays as "".
        /// </summary>
        private static string Text(Vault vault, ObjID id, int property) =>
            vault.ObjectPropertyOperations.GetProperties(vault.ObjectOperations.GetLatestObjVer(id, false, true)).SearchForProperty(property).TypedValue.DisplayValue;

        // An invoice with Amount (summary - 1), Summary and Due.
        private static (Vault vault, ObjVerEx doc, int summary, int due) Invoice()
        {
            // A new GUID per call gives every test its own vault, so objects and definitions never
            // leak between tests.
            var vault = new Vault("Props vault", Guid.NewGuid().ToString("B"));
            int amount = AddProperty(vault, "Amount", MFDataType.MFDatatypeFloating);
            // Summary is added right after Amount, so Amount's ID is summary - 1; the templates
            // below rely on that to reference Amount without returning it.
            int summary = AddProperty(vault, "Summary", T), due = AddProperty(vault, "Due", T);
            // Summary and Due start as typed NULLs, so a test can tell whether a rule wrote them.
            var doc = Create(vault, 0, 0, Pv(0, T, "Invoice from ACME"), Pv(amount, MFDataType.MFDatatypeFloating, 120.5),
                Pv(summary, T, null), Pv(due, T, null));
            return (vault, doc, summary, due);
        }

        /// <summary>
        /// daily sets RecalculateDaily, which is the flag the periodic job filters on.
        /// </summary>
        private static AutoPropertyRule Rule(string name, int property, string value, bool daily = false) =>
            new AutoPropertyRule { Name = name, Enabled = true, Property = M(property), Value = value, RecalculateDaily = daily };

        /// <summary>
        /// Every rule passed in goes into one rule group of an enabled configuration; Enabled still
        /// reports false because the licence gate is closed.
        /// </summary>
        private static AutoPropertiesModule AutoProperties(Vault vault, params AutoPropertyRule[] rules) => new AutoPropertiesModule(null,
            new Modules.AutoProperties.Config.Configuration { Enabled = true, RuleGroups = new List<PropertyGroup<AutoPropertyRule>> { new PropertyGroup<AutoPropertyRule> { Rules = rules.ToList() } } },
            new EnvironmentsConfiguration(), "PropsJobTests", vault, null);

        [Fact]
        public void AutoPropertyTemplateFillsThePropertyOnSaveThroughTheParserChain()
        {
            var (vault, doc, summary, _) = Invoice();
            // Worked example: after Amount is set to 40, TOUPPER gives the upper-cased name, MUL
            // gives 80, and the comparison takes the 'small' branch, because 40 is below 100 when
            // compared as numbers.
            var rule = Rule("Summary", summary, $"<<TOUPPER('%PROPERTY_0%')>> / <<MUL('%PROPERTY_{summary - 1}%', '2')>> / <<'%PROPERTY_{summary - 1}%' > '100' ? 'large' : 'small'>>");
            var module = AutoProperties(vault, rule);
            Assert.False(module.Enabled);   // licence gate closed

            // The rule runs inside the check-in, as VaultApplication's before-check-in dispatch does.
            vault.VaultEvent += (s, e) =>
            {
                // Only the before-finalize event runs the rule, so its write lands in the
                // checked-out version and becomes part of the same check-in.
                if (e.EventType == MFEventHandlerType.MFEventHandlerBeforeCheckInChangesFinalize)
                    module.CalculateAndSaveProperties(new ObjVerEx(e.Vault, e.ObjVer), e.CurrentUserID, new[] { rule });
            };
            var checkedOut = vault.ObjectOperations.CheckOut(doc.ObjID);
            // Amount is changed before check-in, so the rule must read the new value 40 and not
            // the original 120.5.
            vault.ObjectPropertyOperations.SetProperty(checkedOut.ObjVer, Pv(summary - 1, MFDataType.MFDatatypeFloating, 40.0));
            vault.ObjectOperations.CheckIn(checkedOut.ObjVer);

            Assert.Equal("INVOICE FROM ACME / 80 / small", Text(vault, doc.ObjID, summary));
            // Version 2 shows the rule's write did not add a version of its own on top of the
            // check-in.
            Assert.Equal(2, vault.ObjectOperations.GetLatestObjVer(doc.ObjID, false, true).Version);
        }

        [Fact]
        public void DailyRecalculationTakesOnlyDateRulesFlaggedForIt()
        {
            var (vault, doc, summary, due) = Invoice();
            // Only Due is both flagged for daily recalculation and uses a date function; Plain is
            // flagged but has none, and Unflagged uses NOW but is not flagged.
            var module = AutoProperties(vault, Rule("Due", due, "Checked <<TODAY('yyyy-MM-dd')>>", true), Rule("Plain", summary, "%PROPERTY_0%", true), Rule("Unflagged", summary, "<<NOW>>"));

            module.RecalculatePeriodic(vault);   // the task's own entry stops at the closed gate
            // The gate stopped the job before any rule ran, so Due is still empty.
            Assert.Equal("", Text(vault, doc.ObjID, due));

            var rules = module.GetRulesForPeriodicRecalculation().OfType<AutoPropertyRule>().ToList();
            Assert.Equal(new[] { "Due" }, rules.Select(r => r.Name));
            // The rules are passed explicitly with user ID -1; true means a value changed and was
            // saved.
            Assert.True(module.CalculateAndSaveProperties(doc, -1, rules));
            Assert.Equal("Checked " + DateTime.Now.ToString("yyyy-MM-dd"), Text(vault, doc.ObjID, due));
            // Built from ObjID alone, this reloads the object that now holds today's date, so
            // recomputing gives the same text and nothing is saved.
            Assert.False(module.CalculateAndSaveProperties(new ObjVerEx(vault, doc.ObjID), -1, rules));   // same day: nothing to save
        }

        [Fact]
        public void RecalculationSavesAnObjectFoundByTwoRulesOnce()
        {
            var (vault, _, summary, due) = Invoice();
            // A second object whose Summary and Due hold "-", so both rules have a change to make
            // and both searches return it.
            var doc = Create(vault, 0, 0, Pv(0, T, "Maintenance contract"), Pv(summary, T, "-"), Pv(due, T, "-"));
            var rules = new[] { Rule("Summary", summary, "%PROPERTY_0%"), Rule("Due", due, "Soon") };   // both rules' searches find it
            var module = AutoProperties(vault, rules);

            // RecalculateProperties' steps after its Enabled check: gather the rules' objects, then save each.
            var objs = (IEnumerable<ObjVerEx>)module.GetType().GetMethod("GetObjectsForRecalculation", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(module, new object[] { vault, rules });
            // ToList gathers the whole result before any save, so saving does not run while the
            // search result is still being read.
            foreach (var obj in objs.ToList()) module.CalculateAndSaveProperties(obj, -1, rules);

            Assert.Equal("Maintenance contract", Text(vault, doc.ObjID, summary));
            // Version 2 means the object received one saved version even though two rules found
            // it.
            Assert.Equal(2, vault.ObjectOperations.GetLatestObjVer(doc.ObjID, false, true).Version);
        }

        [Fact]
        public void ExtensionMethodAnswersFalseWhileTheLicenceRefusesAndTheRulesRunBehindTheGate()
        {
            var (vault, doc, summary, due) = Invoice();
            // The broken rule has the closing token before the opening one, so its template cannot
            // be parsed.
            var (run, broken) = (Rule("Summary", summary, "<<SUBSTRING('%PROPERTY_0%', '0', '7')>>"), Rule("Broken", due, "x>> <<y"));
            var module = AutoProperties(vault, run, broken);
            // The extension method takes a JSON input naming the trigger object by type, ID and
            // version, plus the property IDs to populate, and answers with a string.
            string Call(int property) => module.PopulateProperties(new EventHandlerEnvironment
            {
                Vault = vault, Input = $"{{\"TriggerObject\":{{\"Type\":0,\"ID\":{doc.ID},\"Version\":-1}},\"Properties\":[{property}]}}"
            });

            Assert.Equal("", Call(9999));          // no rule for that property
            Assert.Equal("False", Call(summary));  // licence gate closed: the object stays as it was
            Assert.Equal("", Text(vault, doc.ObjID, summary));

            Assert.False(module.CalculateAndSaveProperties(doc, -1, new[] { broken }));   // closing token before the opening one: the rule is skipped
            Assert.True(module.CalculateAndSaveProperties(doc, -1, new[] { run }));
            // SUBSTRING from index 0 with length 7 keeps the first seven characters of the name,
            // "Invoice".
            Assert.Equal("Invoice", Text(vault, doc.ObjID, summary));
        }

        [Fact]
        public void TranslateExpressionIsAnsweredByTheTranslatorService()
        {
            // Binding to port 0 lets the OS choose a free port; the probe is stopped at once so
            // the HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var endpoint = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(endpoint);
            listener.Start();
            var seen = new List<string>();
            new Thread(() =>
            {
                // The loop ends when the listener is closed: GetContext then throws and the thread
                // returns.
                for (HttpListenerContext ctx; listener.IsListening;)
                {
                    try { ctx = listener.GetContext(); } catch { return; }
                    // The request body is a JSON array whose first element's Text holds the phrase
                    // to translate; each request is logged as path plus text.
                    var text = (string)JArray.Parse(new StreamReader(ctx.Request.InputStream).ReadToEnd())[0]["Text"];
                    lock (seen) seen.Add(ctx.Request.Url.PathAndQuery + " " + text);
                    // The text "fail" gets an empty array, meaning no translation; any other text
                    // gets "Hallo".
                    var bytes = Encoding.UTF8.GetBytes(text == "fail" ? "[]" : "[{\"translations\":[{\"text\":\"Hallo\"}]}]");
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
            }) { IsBackground = true }.Start();
            // The finally block closes the listener, which also ends the answering thread.
            try
            {
                var (vault, doc, summary, _) = Invoice();
                // The TRANSLATE argument is unquoted here, and the template's literal text follows
                // it.
                var module = AutoProperties(vault, Rule("Summary", summary, "<<TRANSLATE(Hello)>>: %PROPERTY_0%"));
                // The vault language is German, and the service endpoint points at the local
                // listener; with no storage every phrase goes to the service.
                module.Config.ExpressionParsers.Translate = new Fenleno.ExtensionKit.VAF.Config.MacroProperties.TranslateParserConfig
                {
                    VaultLanguage = "de",
                    Service = new Fenleno.ExtensionKit.VAF.Config.MacroProperties.ServiceConfigurationExt { Type = Fenleno.VaultTranslate.Framework.ServiceType.MicrosoftTranslator, SecurityKey = "key", Endpoint = endpoint },
                    Storage = new Fenleno.ExtensionKit.VAF.Config.MacroProperties.StorageConfigurationExt { Type = Fenleno.VaultTranslate.Framework.StorageType.None }
                };
                module.OnConfigUpdate(vault, null, module.Config, new EnvironmentsConfiguration());   // as a configuration save does
                // A separate parser chain built from the same configuration lets single
                // expressions be parsed without saving the object.
                var parsers = new AutoPropertiesParsers(vault, module.Config).AfterExpansionParsers;
                string Parse(string input) => doc.Parse(new AutoPropertyRule(), input, PropertyReferencingType.Complex, null, parsers);

                Assert.True(module.CalculateAndSaveProperties(doc, -1, module.Config.RuleGroups[0].Rules));
                Assert.Equal("Hallo: Invoice from ACME", Text(vault, doc.ObjID, summary));
                // The logged request shows source language en and target de taken from the
                // configuration.
                Assert.Contains("/translate?api-version=3.0&from=en&to=de Hello", seen);
                // No translation: the argument itself; a blank argument: nothing, without asking the service.
                Assert.Equal("fail", Parse("<<TRANSLATE(fail)>>"));
                Assert.Equal("", Parse("<<TRANSLATE( )>>"));
                // Two requests in all, for "Hello" and for "fail"; the blank argument never
                // reached the service.
                Assert.Equal(2, seen.Count);
                // Settings the translator cannot be built from leave the parser out.
                module.Config.ExpressionParsers.Translate.Storage = null;
                // With Storage removed the translator cannot be built, so the rebuilt chain holds
                // no TranslateParser.
                Assert.DoesNotContain(new AutoPropertiesParsers(vault, module.Config).AfterExpansionParsers, p => p is TranslateParser);
            }
            finally { listener.Close(); }
        }

        [Fact]
        public void PropertyBuilderTakesThePropertyFromTheRulesSqlQuery()
        {
            // The test needs a reachable PostgreSQL server at this local address.
            const string pg = "Host=127.0.0.1;Port=5432;Username=fenleno;Password=fenleno;Database=fenleno_test";
            // The table is dropped and rebuilt on each run, so it always holds exactly one row.
            using (var connection = DatabaseConnectionFactory.CreateConnection(Database.PostgreSql, pg))
                connection.Execute("DROP TABLE IF EXISTS props_customers; CREATE TABLE props_customers(invoice text, customer text); INSERT INTO props_customers VALUES ('Invoice from ACME', 'ACME Ltd')");
            var (vault, doc, summary, due) = Invoice();
            // %PROPERTY_0% is expanded with the object's name before the query runs, which matches
            // the one row and returns its customer.
            var sql = new AutoPropertiesSqlSettings
            {
                ConnectionString = new ConnectionString { Database = Database.PostgreSql, SingleLineConnectionString = true, Value = pg },
                ExecuteQuery = new SqlQueryConfiguration { QueryType = QueryType.Query, SqlQuery = "SELECT customer FROM props_customers WHERE invoice = '%PROPERTY_0%'" }
            };
            // The second rule's SQL settings are empty, so it has no query to run.
            var rules = new List<AutoPropertyBuilderRule>
            {
                new AutoPropertyBuilderRule { Name = "Customer", Enabled = true, Property = M(summary), SqlSettings = sql },
                new AutoPropertyBuilderRule { Name = "NoQuery", Enabled = true, Property = M(due), SqlSettings = new AutoPropertiesSqlSettings() }
            };
            // The module's configuration holds no rules; the rules are passed straight to
            // CalculateAndSaveProperties.
            var module = new PropertyBuilderModule(null, new Modules.PropertyBuilder.Config.Configuration { Enabled = true }, new EnvironmentsConfiguration(), "PropsJobTests", vault, null);

            // A rule without a query fails alone; the others are still saved.
            Assert.True(module.CalculateAndSaveProperties(doc, -1, rules));
            Assert.Equal("ACME Ltd", Text(vault, doc.ObjID, summary));
            // Due is still empty because only the rule with no query failed.
            Assert.Equal("", Text(vault, doc.ObjID, due));
        }

        // Fenleno.ExtensionKit.Modules.ExtendedAssignments: RefreshAssignmentCompletions (after check-out) and AddAssignmentCompletionOnSource (after check-in) begin
        // with the Enabled gate and have no other entry; their private steps below it are called in the same order.
        private static object Step(ExtendedAssignmentsModule module, string name, params object[] args) =>
            typeof(ExtendedAssignmentsModule).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(module, args);

        /// <summary>
        /// Replays the module's two event paths. Reflection writes IsMatch's out argument back into
        /// match[1], and later steps take it from there.
        /// </summary>
        private static void AssignmentEvent(ExtendedAssignmentsModule module, VaultEventArgs e)
        {
            // Events for any other object type are ignored.
            if (e.ObjVer?.Type != 10) return;
            var assignment = new ObjVerEx(e.Vault, e.ObjVer);
            var match = new object[] { assignment, null };
            if (!(bool)Step(module, "IsMatch", match)) return;
            // The reference property taken from the matched filter links the assignment to its
            // source.
            var refProp = (MFIdentifier)Step(module, "GetRefProperty", match[1]);
            // After check-out the completions are synced and written onto the assignment; after
            // check-in the source gets the assignment's direct references through that property.
            if (e.EventType == MFEventHandlerType.MFEventHandlerAfterCheckOut)
                Step(module, "SetCompletionsOnAssignment", assignment, Step(module, "SyncCompletions", assignment, Step(module, "GetUser"), match[1], refProp), refProp);
            else if (e.EventType == MFEventHandlerType.MFEventHandlerAfterCheckInChangesFinalize)
                Step(module, "SetCompletionsOnSource", match[1], assignment, assignment.GetDirectReferences(refProp, false, true));
        }

        [Fact]
        public void AssignmentCheckOutMakesOneCompletionPerCompleterAndCheckInLinksThemOnTheSource()
        {
            var vault = new Vault("Assignments vault", Guid.NewGuid().ToString("B"));
            // Two user accounts; their IDs fill the assignment's user lookups.
            int alice = vault.UserOperations.AddUserAccount(new UserAccount { LoginName = "alice" }).ID;
            int bob = vault.UserOperations.AddUserAccount(new UserAccount { LoginName = "bob" }).ID;
            int cType = vault.ObjectTypeOperations.AddObjectTypeAdmin(new ObjTypeAdmin()).ObjectType.ID;
            int cClass = vault.ClassOperations.AddObjectClassAdmin(new ObjectClassAdmin { Name = "Completion", ObjectType = cType }).ID;
            // User is a lookup on list 16, which holds the completer on each completion object;
            // Identifier holds the filter's identifier.
            int user = AddProperty(vault, "User", MFDataType.MFDatatypeLookup, 16), ident = AddProperty(vault, "Identifier", T);
            // Completions and Review completions are multi-select lookups on the new completion
            // object type.
            int completions = AddProperty(vault, "Completions", MFDataType.MFDatatypeMultiSelectLookup, cType);
            int onSource = AddProperty(vault, "Review completions", MFDataType.MFDatatypeMultiSelectLookup, cType), sourceOf = AddProperty(vault, "Document", MFDataType.MFDatatypeLookup);
            // The source starts with an empty completion list.
            var source = Create(vault, 0, 0, Pv(0, T, "Contract"), Ml(onSource));
            // The assertions below show that the user in property 45 gets a completion and the
            // user in property 44 does not.
            var assignment = Create(vault, 10, -100, Pv(0, T, "Review contract"), Pv(sourceOf, MFDataType.MFDatatypeLookup, source.ID),
                Ml(44, bob), Ml(45, alice), Ml(completions));

            // The single filter matches class -100, finds the source through the Document
            // property, and writes completions to Review completions with identifier "REVIEW".
            var module = new ExtendedAssignmentsModule(null, new AssignmentsConfiguration
            {
                Enabled = true, ModuleMode = AssignmentsConfiguration.AssignmentsMode.Selected,
                VaultStructure = new VaultStructure
                {
                    AssignmentCompletionObjType = M(cType), AssignmentCompletionClass = M(cClass), AssignmentCompletionPropDef = M(completions),
                    AssignmentCompletionProperties = new AssignmentCompletionProperties { CompletionName = M(0), CompletionUser = M(user), Identifier = M(ident) }
                },
                AssignmentFilter = new[] { new AssignmentFilter { Assignment = new AssignmentProperties { Class = M(-100), SourcePropDef = M(sourceOf) },
                    Source = new SourceProperties { CompletionPropertyDef = M(onSource) }, AssignmentCompletionIdentifier = "REVIEW" } }
            }, new EnvironmentsConfiguration(), "PropsJobTests", vault, null);
            // The gate is closed, so only the hooked event handler drives the steps.
            Assert.False(module.Enabled);
            vault.VaultEvent += (s, e) => AssignmentEvent(module, e);

            // Refs reloads the latest version before reading references, so writes made during
            // events are seen.
            List<ObjVerEx> Refs(ObjVerEx obj, int property) => new ObjVerEx(vault, obj.ObjID).GetDirectReferences(M(property));
            // Sorted user IDs make the comparison independent of the order in which completions
            // were created.
            int[] Users() => Refs(assignment, completions).Select(o => o.GetLookupID(M(user))).OrderBy(i => i).ToArray();
            // Check-out fires the completion sync before the new values are set, so a change made
            // in one Save is only acted on at the next check-out.
            void Save(params PropertyValue[] values)
            {
                var co = vault.ObjectOperations.CheckOut(assignment.ObjID);
                foreach (var v in values) vault.ObjectPropertyOperations.SetProperty(co.ObjVer, v);
                vault.ObjectOperations.CheckIn(co.ObjVer);
            }

            // Alice has completed: her completion is made on check-out and linked on the source on check-in.
            Save();
            var first = Refs(assignment, completions).Single();
            // The completion's title joins "Completion", the assignment's name and the login name;
            // it carries the user and the identifier.
            Assert.Equal(("Completion - Review contract - alice", alice, "REVIEW"), (first.Title, first.GetLookupID(M(user)), first.GetPropertyText(M(ident))));
            Assert.Equal(new[] { first.ID }, Refs(source, onSource).Select(o => o.ID));

            // Bob completes too (seen at the next check-out): one more, Alice's kept, both on the source.
            Save(Ml(44), Ml(45, alice, bob));
            Save();
            Assert.Equal(new[] { alice, bob }, Users());
            // Every completion on the assignment is also listed on the source.
            Assert.Equal(Refs(assignment, completions).Select(o => o.ID).OrderBy(i => i), Refs(source, onSource).Select(o => o.ID).OrderBy(i => i));

            // Alice is assigned again: her completion is deleted and dropped from the assignment.
            Save(Ml(44, alice), Ml(45, bob));
            Save();
            Assert.Equal(new[] { bob }, Users());
            // The deleted completion is still found by asking for the latest version including
            // deleted objects.
            Assert.True(vault.ObjectOperations.GetObjectInfo(vault.ObjectOperations.GetLatestObjVer(first.ObjID, true, true), true, false).Deleted);
        }

        [Fact]
        public void DateFunctionsWithTheRulesCalendarCountWorkingDaysOnly()
        {
            var (vault, doc, summary, _) = Invoice();
            // Friday 1 March 2024: three working days on is Wednesday 6 March; to Monday 11 March are six working days.
            var rule = Rule("Due", summary, "<<DATEADD('2024-03-01', '3', 'DAYS')>> / <<DATEDIFF('2024-03-01', '2024-03-11', 'DAYS')>>");
            // Without ExcludeNonWorking the calendar would not be consulted and plain calendar
            // days would be counted.
            rule.ExcludeNonWorking = true;
            // Saturday and Sunday are marked as weekly non-working days.
            rule.NonWorkingDays = new[] { DayOfWeek.Saturday, DayOfWeek.Sunday }
                .Select(d => new NonWorkingDay { Occurrence = NonWorkingDayType.Weekly, WeeklyDate = new WeeklyDate { Weekday = d } }).ToList();
            var module = AutoProperties(vault, rule);

            Assert.True(module.CalculateAndSaveProperties(doc, -1, new[] { rule }));
            // ToShortDateString depends on the current culture, so the expected text is built the
            // same way the date is formatted.
            Assert.Equal(new DateTime(2024, 3, 6).ToShortDateString() + " / 6", Text(vault, doc.ObjID, summary));
        }

        // The invoice with a multi-select Colors property (Red, Blue) that FORMATLOOKUPS lists.
        private static (Vault vault, ObjVerEx doc, int summary, int colors) PaintedInvoice()
        {
            var (vault, _, summary, _) = Invoice();
            // A value list with two items, Red and Blue, backs the multi-select.
            int list = vault.ValueListOperations.AddValueListAdmin(new ObjTypeAdmin { ObjectType = new ObjType { NameSingular = "Color", NamePlural = "Colors" } }).ObjectType.ID;
            int red = vault.ValueListItemOperations.AddValueListItem(list, new ValueListItem { Name = "Red" }).ID;
            int blue = vault.ValueListItemOperations.AddValueListItem(list, new ValueListItem { Name = "Blue" }).ID;
            int colors = AddProperty(vault, "Colors", MFDataType.MFDatatypeMultiSelectLookup, list);
            // Colors is created with Red before Blue, the order FORMATLOOKUPS is expected to keep.
            return (vault, Create(vault, 0, 0, Pv(0, T, "Invoice from ACME"), Pv(summary, T, null), Ml(colors, red, blue)), summary, colors);
        }

        [Fact]
        public void LookupsAfterAnExpressionOfTheLaterPassAreStillFormatted()
        {
            var (vault, doc, summary, colors) = PaintedInvoice();
            // A later-pass expression, TOUPPER, comes before FORMATLOOKUPS in the same template,
            // and the lookups must still be listed with "; ".
            var rule = Rule("Summary", summary, $"<<TOUPPER('%PROPERTY_0%')>>: <<FORMATLOOKUPS('; ', '%PROPERTY_{colors}%')>>");

            Assert.True(AutoProperties(vault, rule).CalculateAndSaveProperties(doc, -1, new[] { rule }));
            Assert.Equal("INVOICE FROM ACME: Red; Blue", Text(vault, doc.ObjID, summary));
        }

        [Fact]
        public void LookupsAreJoinedWithASpaceGivenAsSeparator()
        {
            var (vault, doc, summary, colors) = PaintedInvoice();
            // A single space as separator is kept and not trimmed away.
            var rule = Rule("Summary", summary, $"<<FORMATLOOKUPS(' ', '%PROPERTY_{colors}%')>>");

            Assert.True(AutoProperties(vault, rule).CalculateAndSaveProperties(doc, -1, new[] { rule }));
            Assert.Equal("Red Blue", Text(vault, doc.ObjID, summary));
        }

        [Fact]
        public void DateAddOfAnEmptyUnquotedDateGivesEmptyText()
        {
            var (vault, doc, summary, due) = Invoice();
            // Due is NULL and unquoted, so DATEADD gets an empty date and must give empty text,
            // not an error.
            var rule = Rule("Summary", summary, $"Due: <<DATEADD(%PROPERTY_{due}%, 3, DAYS)>>");

            Assert.True(AutoProperties(vault, rule).CalculateAndSaveProperties(doc, -1, new[] { rule }));
            // The expected text has no trailing space after the colon.
            Assert.Equal("Due:", Text(vault, doc.ObjID, summary));
        }

        [Theory]
        [InlineData(UpdateOptions.OnlyWhenTargetEmpty, "kept")]
        [InlineData(UpdateOptions.OnlyWhenSourceNotEmpty, "Invoice from ACME / A1")]
        public void CalculationUpdateOptionLooksAtTheTargetOrTheSourceItNames(UpdateOptions update, string expected)
        {
            // A vault of its own, with a label that already holds "kept".
            var vault = new Vault("Props calculation vault", Guid.NewGuid().ToString("B"));
            int code = AddProperty(vault, "Code", T), label = AddProperty(vault, "Label", T);
            var doc = Create(vault, 0, 0, Pv(0, T, "Invoice from ACME"), Pv(code, T, "A1"), Pv(label, T, "kept"));
            // Concatenates the name and Code with " / " into Label for a single object.
            var rule = new Modules.PropertyCalculations.Config.PropertyCalculationRule
            {
                Name = "Label", Enabled = true, TriggerDropdown = "ObjectChanged", Mode = Modules.PropertyCalculations.Config.Mode.SingleObject,
                Function = Modules.PropertyCalculations.Config.Function.Concatenate, Separator = " / ", Update = update,
                TriggerObjConfig = new TriggerSourceObj { ObjType = M(0) }, CalculationProps = new List<MFIdentifier> { M(0), M(code) }, CalculatedProp = M(label)
            };
            var module = new Modules.PropertyCalculations.PropertyCalculationsModule(null, new Modules.PropertyCalculations.Config.Configuration { Enabled = true,
                RuleGroups = new List<Modules.PropertyCalculations.Config.PropertyCalculationRuleGroup> { new Modules.PropertyCalculations.Config.PropertyCalculationRuleGroup { Name = "G", Rules = new List<Modules.PropertyCalculations.Config.PropertyCalculationRule> { rule } } } },
                new EnvironmentsConfiguration(), "PropsJobTests", vault, null);

            // The object is named as "(type-id-version)" text, as an external call passes it.
            module.CommitRule(vault, $"({doc.ObjVer.Type}-{doc.ObjVer.ID}-{doc.ObjVer.Version})", null, "Label",
                Common.ExecutionContext.External, MFEventHandlerType.MFEventHandlerAfterCheckInChangesFinalize);
            // OnlyWhenTargetEmpty leaves "kept" because Label is filled; OnlyWhenSourceNotEmpty
            // writes the joined text because both sources have values.
            Assert.Equal(expected, Text(vault, doc.ObjID, label));
        }
    }
}
