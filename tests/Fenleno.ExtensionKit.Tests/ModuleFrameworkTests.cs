/*
 * Defines a minimal trigger-based module whose rule writes a text into a property of the
 * triggering object, and drives its matching and execution through Run on in-memory vaults. Other
 * tests check Validate's duplicate-alias report, the required-value check of settings, and how two
 * operator factories compare empty lookups. A further test runs a SQL query through the SQL
 * integration. That test creates a uniquely named table and drops it in finally, so runs do not
 * collide.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Xunit;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using Fenleno.ExtensionKit.Module.Config;
using Fenleno.ExtensionKit.Module.Modules.TriggerBased;
using ExecutionContext = Fenleno.ExtensionKit.Common.ExecutionContext;
using Sql = Fenleno.ExtensionKit.Common.Sql;

namespace Fenleno.ExtensionKit.Tests
{
    // Fenleno.ExtensionKit.Module: a trigger-based rule through TriggerBasedModule on in-memory vault objects; Fenleno.ExtensionKit.Common.Sql: a query whose
    // parameter comes from an object's property, against the local PostgreSQL of .ci/services.sh.
    public class ModuleFrameworkTests
    {
        /// <summary>
        /// Connection to the local PostgreSQL database used by the SQL test, which makes and drops
        /// its own table there.
        /// </summary>
        private const string Pg = "Host=127.0.0.1;Port=5432;Username=fenleno;Password=fenleno;Database=fenleno_test";

        /// <summary>
        /// Carries the stamp property ID and text; its execution mode is the event handler.
        /// </summary>
        public class StampRule : TriggerBasedRule
        {
            public int StampProperty { get; set; }
            public string StampText { get; set; }
            public override ExecutionMode ExecutionMode => ExecutionMode.EventHandler;
        }
        public class StampGroup : RuleGroup<StampRule> { }
        public class StampConfig : TriggerBasedModuleConfig<StampGroup, StampRule, AdvancedModuleSettings> { }

        // Writes the rule's text into a property of the triggering object.
        public class StampModule : TriggerBasedModuleUnsafe<StampConfig, StampGroup, StampRule, AdvancedModuleSettings>
        {
            /// <summary>
            /// No task manager and no first argument, with an empty environments configuration.
            /// </summary>
            public StampModule(StampConfig config, Vault vault)
                : base(null, config, new EnvironmentsConfiguration(), "ModuleFrameworkTests", vault, null) { }
            public override ushort EventId => 4242;
            public override string Key => "STAMP";
            public override string Name => "Stamp module (test)";
            public override string Description => "Writes a text into a property of the triggering object.";
            /// <summary>
            /// Incremented on each ExecuteRule call, so a test can see how many matches actually
            /// ran.
            /// </summary>
            public int Executions;

            /// <summary>
            /// Sets the text property on the trigger version itself and always reports success.
            /// </summary>
            protected override bool ExecuteRule(ObjVerEx triggerObj, ObjVerEx vaultSearch, StampRule rule, ExecutionContext executionContext, int currentUserID = -1)
            {
                Executions++;
                var pv = new PropertyValue { PropertyDef = rule.StampProperty };
                pv.TypedValue.SetValue(MFDataType.MFDatatypeText, rule.StampText);
                triggerObj.Vault.ObjectPropertyOperations.SetProperty(triggerObj.ObjVer, pv);
                return true;
            }

            // The licence gate stays closed, so the test goes in where the event handler would: match, then run.
            public (TriggerMatchType match, bool ran) Run(StampRule rule, ObjVerEx source)
            {
                var eventType = MFEventHandlerType.MFEventHandlerBeforeCheckInChangesFinalize;
                // The transaction ID and the before-check-in event are fixed; only a None match
                // skips execution.
                var match = SourceMatches(rule, source, "tx-1", eventType);
                if (match == TriggerMatchType.None) return (match, false);
                // A non-null result from ExecuteAndCommitLogic counts as ran.
                return (match, ExecuteAndCommitLogic(source, null, rule, match, ExecutionContext.EventHandler, eventType, 1) != null);
            }
        }

        /// <summary>
        /// Adds a text property definition and returns its new ID.
        /// </summary>
        private static int AddTextProperty(Vault vault, string name)
        {
            var pd = new PropertyDefAdmin();
            pd.PropertyDef.Name = name;
            pd.PropertyDef.DataType = MFDataType.MFDatatypeText;
            return vault.PropertyDefOperations.AddPropertyDefAdmin(pd).PropertyDef.ID;
        }

        /// <summary>
        /// Type 0 gets class 0 and is created as a single-file document, and any other type gets
        /// class -100. Every object is checked in, and the extra text property is added only for a
        /// positive ID.
        /// </summary>
        private static ObjVerEx Create(Vault vault, int type, string title, int extraProperty = -1, string extraValue = null)
        {
            var props = new PropertyValues();
            var cls = new PropertyValue { PropertyDef = 100 };
            cls.TypedValue.SetValue(MFDataType.MFDatatypeLookup, type == 0 ? 0 : -100);
            var name = new PropertyValue { PropertyDef = 0 };
            name.TypedValue.SetValue(MFDataType.MFDatatypeText, title);
            props.Add(-1, cls);
            props.Add(-1, name);
            if (extraProperty > 0)
            {
                var extra = new PropertyValue { PropertyDef = extraProperty };
                extra.TypedValue.SetValue(MFDataType.MFDatatypeText, extraValue);
                props.Add(-1, extra);
            }
            return new ObjVerEx(vault, vault.ObjectOperations.CreateNewObjectEx(type, props, null, type == 0, true));
        }

        private static string Text(Vault vault, ObjID id, int property)
        {
            // Null when the latest version lacks the property.
            var props = vault.ObjectPropertyOperations.GetProperties(vault.ObjectOperations.GetLatestObjVer(id, false, true));
            return props.IndexOf(property) > 0 ? props.SearchForProperty(property).TypedValue.DisplayValue : null;
        }

        [Fact]
        public void ObjectChangedRuleRunsThroughTheTriggerBasedModuleOnMatchingObjectsOnly()
        {
            var vault = new Vault("Module framework test vault", "{0F0F0F0F-0000-0000-0000-000000000010}");
            int stampPd = AddTextProperty(vault, "Stamp");
            var doc = Create(vault, 0, "Contract A");
            // Object type 10, not the rule's type 0.
            var assignment = Create(vault, 10, "Review contract A");
            var title = new PropertyValue { PropertyDef = 0 };
            title.TypedValue.SetValue(MFDataType.MFDatatypeText, "Contract A (rev 2)");
            // SetProperty returns the new version, so doc now points at a changed version for the
            // ObjectChanged trigger.
            doc = new ObjVerEx(vault, vault.ObjectPropertyOperations.SetProperty(doc.ObjVer, title));   // a changed version

            // Triggers on changes to objects of type 0 and writes StampText into the Stamp
            // property.
            var rule = new StampRule
            {
                Name = "StampDocuments", Enabled = true, TriggerDropdown = "ObjectChanged", StampProperty = stampPd, StampText = "stamped by rule",
                TriggerObjConfig = new TriggerSourceObj { ObjType = new MFIdentifier(0) }
            };
            var config = new StampConfig { Enabled = true, RuleGroups = new List<StampGroup> { new StampGroup { Name = "G", Rules = new List<StampRule> { rule } } } };
            var module = new StampModule(config, vault);
            Assert.False(module.Enabled);   // licence gate closed

            // The document matches as the source, and the rule runs.
            Assert.Equal((TriggerMatchType.Source, true), module.Run(rule, doc));
            Assert.Equal("stamped by rule", Text(vault, doc.ObjID, stampPd));

            // Another object type does not match the rule's source.
            Assert.Equal((TriggerMatchType.None, false), module.Run(rule, assignment));
            Assert.True(string.IsNullOrEmpty(Text(vault, assignment.ObjID, stampPd)));

            // A disabled rule does not match at all.
            rule.Enabled = false;
            // Checked against the document's latest version.
            var latest = new ObjVerEx(vault, vault.ObjectOperations.GetLatestObjVer(doc.ObjID, false, true));
            Assert.Equal((TriggerMatchType.None, false), module.Run(rule, latest));
            // Only the first Run executed the rule.
            Assert.Equal(1, module.Executions);
        }

        [Fact]
        public void SqlQueryTakesItsParameterFromTheObjectsProperty()
        {
            // Eight hex characters from a new GUID keep the table name unique per run.
            var table = "modfw_customers_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var connection = Sql.DatabaseConnectionFactory.CreateConnection(Sql.Config.Database.PostgreSql, Pg))
            {
                connection.Open();
                // Three rows, of which only C-2 should be selected.
                connection.Execute($"CREATE TABLE {table}(code text, name text); INSERT INTO {table} VALUES ('C-1', 'Ann'), ('C-2', 'Bob'), ('C-3', 'Cid')");
            }
            try
            {
                var vault = new Vault("SQL test vault", "{0F0F0F0F-0000-0000-0000-000000000016}");
                int codePd = AddTextProperty(vault, "Customer code");
                var customer = Create(vault, 0, "Order 17", codePd, "C-2");

                var settings = new Sql.Config.SqlSettings
                {
                    ConnectionString = new Sql.Config.ConnectionString { Database = Sql.Config.Database.PostgreSql, Value = Pg },
                    ExecuteQuery = new Sql.Config.SqlQueryConfiguration
                    {
                        QueryType = Sql.Config.QueryType.Query,
                        SqlQuery = $"SELECT code, name FROM {table} WHERE code = @code",
                        QueryParameters = new[]
                        {
                            new Sql.Config.SqlQueryParameter
                            {
                                // The @code value is read from the object's Customer code
                                // property, here C-2, so the query returns Bob alone.
                                Name = "code", ParameterType = DbType.String, Mode = ParameterMode.Dynamic, DynamicType = DynamicParameterType.Property,
                                DynamicPropertyValue = new DynamicProperty { Property = new MFIdentifier(codePd) }
                            }
                        }
                    }
                };

                // The result is cast to a sequence of dynamic rows whose columns are read by name.
                var rows = ((IEnumerable<dynamic>)Sql.SqlIntegrations.ExecuteQueryAndGetResult(settings, customer.ObjVer, vault)).ToList();
                Assert.Single(rows);
                Assert.Equal("Bob", (string)rows[0].name);
            }
            finally
            {
                using (var connection = Sql.DatabaseConnectionFactory.CreateConnection(Sql.Config.Database.PostgreSql, Pg))
                {
                    connection.Open();
                    connection.Execute($"DROP TABLE IF EXISTS {table}");
                }
            }
        }

        [Fact]
        public void RulesWithoutAnAliasPassTheAliasCheck()
        {
            // Neither rule has an alias set.
            var rules = new List<StampRule> { new StampRule { Name = "A" }, new StampRule { Name = "B" } };
            var config = new StampConfig { Enabled = true, RuleGroups = new List<StampGroup> { new StampGroup { Name = "G", Rules = rules } } };
            var module = new StampModule(config, new Vault());
            Assert.DoesNotContain(module.Validate(config), f => f.Context == "Duplicate rule aliases detected.");
            // Giving both rules the same alias makes Validate report the duplicate.
            rules.ForEach(r => r.Alias = "Same");
            Assert.Contains(module.Validate(config), f => f.Context == "Duplicate rule aliases detected.");
        }

        public class DatedSettings
        {
            public DateTime Since { get; set; } = new DateTime(2024, 1, 1);
            [Fenleno.ExtensionKit.Common.OptionallyRequired]
            public string Approver { get; set; }
        }

        [Fact]
        public void RequiredCheckOfASettingWithADateEndsAndReportsTheMissingValue()
        {
            // Run on a task and awaited for up to thirty seconds, so a check that does not end
            // fails the test instead of hanging it.
            var run = System.Threading.Tasks.Task.Run(() => Fenleno.ExtensionKit.Common.OptionallyRequiredAttribute.Validate(new DatedSettings()));
            Assert.True(run.Wait(TimeSpan.FromSeconds(30)));
            // Only Approver is reported; the date property, which has a value, raises nothing.
            Assert.Equal("Approver", Assert.Single(run.Result).Context);
        }

        [Fact]
        public void TwoEmptyLookupsAreNeitherGreaterNorLess()
        {
            // Returns a new lookup typed value with no value on each call.
            TypedValue Empty() { var tv = new TypedValue(); tv.SetValue(MFDataType.MFDatatypeLookup, null); return tv; }
            foreach (var type in new[] { MFConditionType.MFConditionTypeGreaterThan, MFConditionType.MFConditionTypeLessThan })
            {
                // Both operator factories, the extension kit's and the one in Fenleno.VAF.Helpers,
                // must answer false for two empty values.
                Assert.False(Fenleno.ExtensionKit.Common.Operators.OperatorsFactory.GetOperator(type).Compare(Empty(), Empty()));
                Assert.False(Fenleno.VAF.Helpers.Operators.OperatorsFactory.GetOperator(type).Compare(Empty(), Empty()));
            }
            // GreaterThanOrEqual holds for two empty lookups, which compare as equal.
            Assert.True(Fenleno.ExtensionKit.Common.Operators.OperatorsFactory.GetOperator(MFConditionType.MFConditionTypeGreaterThanOrEqual).Compare(Empty(), Empty()));
        }
    }
}
