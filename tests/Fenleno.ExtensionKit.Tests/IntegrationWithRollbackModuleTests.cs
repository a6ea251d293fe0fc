/*
 * Runs the SQL and the HTTP integration modules side by side on one transaction ID. Both modules
 * keep rollback data for a transaction in the same named value storage record. Each module's
 * EventHandler records its rule under the transaction, and the SQL rule is then committed,
 * inserting a row into a temporary PostgreSQL table. After that only the SQL module's
 * RollbackEventHandler runs. The test checks that its DELETE removed the row and that the shared
 * record still holds the HTTP rule's entry. A finally block drops the table even when an assertion
 * fails.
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
using Fenleno.ExtensionKit.Common.Config.Http;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using Fenleno.ExtensionKit.Common.NamedValueStorage;
using Fenleno.ExtensionKit.Modules.HttpIntegration.Config;
using Fenleno.ExtensionKit.Modules.SqlIntegration;
using Fenleno.ExtensionKit.Modules.SqlIntegration.Config;
using Fenleno.ExtensionKit.VAF.HttpIntegration;
using Sql = Fenleno.ExtensionKit.Common.Sql.Config;
using ExecutionContext = Fenleno.ExtensionKit.Common.ExecutionContext;
using HttpMethod = Fenleno.ExtensionKit.Common.Config.Http.HttpMethod;
using KeyValuePair = Fenleno.ExtensionKit.Common.Config.Common.KeyValuePair;

namespace Fenleno.ExtensionKit.Tests
{
    // Fenleno.ExtensionKit.Module's IntegrationWithRollbackModule under the two modules built on it, SQL (Fenleno.ExtensionKit.Modules.SqlIntegration) and HTTP (Fenleno.ExtensionKit.Modules.HttpIntegration), which keep
    // their undo data for one transaction in one named value storage record. Built as VaultApplication's startups build
    // them; EventHandler and RollbackEventHandler (BeforeRollbackTransaction) run behind the closed licence gate.
    // SQL runs against the local PostgreSQL of .ci/services.sh.
    public class IntegrationWithRollbackModuleTests
    {
        /// <summary>
        /// Connection string for the local PostgreSQL. It is used by the helper queries and by the
        /// SQL rule itself.
        /// </summary>
        private const string Pg = "Host=127.0.0.1;Port=5432;Username=fenleno;Password=fenleno;Database=fenleno_test";
        /// <summary>
        /// Named value storage namespace where the rollback record for each transaction is looked
        /// up.
        /// </summary>
        private const string Nvs = "Fenleno.ExtensionKit.VAF.VaultApplication.Transactions";
        private const MFEventHandlerType CheckIn = MFEventHandlerType.MFEventHandlerBeforeCheckInChangesFinalize;

        /// <summary>
        /// Runs one statement and returns its scalar as a long. A null result, as for CREATE or
        /// DROP, becomes 0.
        /// </summary>
        private static long Pgsql(string sql, object args = null)
        {
            using (var c = Common.Sql.DatabaseConnectionFactory.CreateConnection(Sql.Database.PostgreSql, Pg))
                return c.ExecuteScalar<long?>(sql, args) ?? 0;
        }

        // A document in its second version ("ObjectChanged" wants a changed object) with a text property.
        private static (ObjVerEx doc, int property) Doc(Vault vault, string title, string value)
        {
            // Each call adds a new "Order code" definition, and the rules use its returned ID.
            var pd = new PropertyDefAdmin();
            pd.PropertyDef.Name = "Order code";
            pd.PropertyDef.DataType = MFDataType.MFDatatypeText;
            int property = vault.PropertyDefOperations.AddPropertyDefAdmin(pd).PropertyDef.ID;
            var props = new PropertyValues();
            foreach (var (id, type, v) in new (int, MFDataType, object)[] { (100, MFDataType.MFDatatypeLookup, 0), (0, MFDataType.MFDatatypeText, title), (property, MFDataType.MFDatatypeText, value) })
            {
                var pv = new PropertyValue { PropertyDef = id };
                pv.TypedValue.SetValue(type, v);
                props.Add(-1, pv);
            }
            // Version 1: class lookup 0, the title, and the code value.
            var created = vault.ObjectOperations.CreateNewObjectEx(0, props, null, true, true);
            var name = new PropertyValue { PropertyDef = 0 };
            name.TypedValue.SetValue(MFDataType.MFDatatypeText, title + " (rev 2)");
            // SetProperty changes the title and produces the second version that gets wrapped in
            // the ObjVerEx.
            return (new ObjVerEx(vault, vault.ObjectPropertyOperations.SetProperty(created.ObjVer, name)), property);
        }

        /// <summary>
        /// Fills the fields both rule types share from TriggerBasedRule and returns the same
        /// instance, so it can be used inline.
        /// </summary>
        private static T Rule<T>(T rule, string name) where T : TriggerBasedRule
        {
            rule.Name = name;
            rule.Enabled = true;
            rule.TriggerObjConfig = new TriggerSourceObj { ObjType = new MFIdentifier(0) };
            return rule;
        }

        private static Sql.SqlQueryConfiguration Query(string sql, int codePd) => new Sql.SqlQueryConfiguration
        {
            QueryType = Sql.QueryType.Query, SqlQuery = sql,
            QueryParameters = new[] { new Sql.SqlQueryParameter { Name = "code", ParameterType = DbType.String, Mode = ParameterMode.Dynamic, DynamicType = DynamicParameterType.Property, DynamicPropertyValue = new DynamicProperty { Property = new MFIdentifier(codePd) } } }
        };

        /// <summary>
        /// The HTTP call sends the same code as a query parameter. RequestTimeout limits how long
        /// it waits for a reply.
        /// </summary>
        private static HttpSettings Call(string url, int codePd, HttpMethod method) => new HttpSettings
        {
            URL = url, Method = method, RequestTimeout = 5,
            QueryParameters = new[] { new KeyValuePair { Name = "code", Type = KeyValuePair.DynamicParameterType.Property, DynamicProperty = new DynamicProperty { Property = new MFIdentifier(codePd) } } }
        };

        [Fact]
        public void SqlAndHttpRulesOfOneTransactionBothKeepTheirRollback()
        {
            // Eight hex characters of a GUID give each run its own table name.
            var table = "sqlint_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Pgsql($"CREATE TABLE {table}(code text, note text)");
            try
            {
                var vault = new Vault("Rollback vault", "{0F0F0F0F-0000-0000-0000-000000000172}");
                var (order, code) = Doc(vault, "Order 8", "O-8");
                // The insert runs on commit, and the matching delete is the rule's rollback query.
                var sqlRule = Rule(new SqlIntegrationRule
                {
                    SqlSettings = new Sql.SqlSettings
                    {
                        ConnectionString = new Sql.ConnectionString { Database = Sql.Database.PostgreSql, Value = Pg },
                        ExecuteQuery = Query($"INSERT INTO {table}(code, note) VALUES (@code, 'exported')", code),
                        RollbackSqlQuery = Query($"DELETE FROM {table} WHERE code = @code", code)
                    }
                }, "Export order");
                var sql = new SqlIntegrationModule(null, new Modules.SqlIntegration.Config.Configuration
                {
                    Enabled = true, RuleGroups = new List<SqlIntegrationRuleGroup> { new SqlIntegrationRuleGroup { Name = "G", Enabled = true, Rules = new List<SqlIntegrationRule> { sqlRule } } }
                }, new EnvironmentsConfiguration(), "IntegrationWithRollbackModuleTests", vault, null);
                // The HTTP rule has both a call and a rollback call, so it gets its own entry in
                // the transaction's record.
                var httpRule = Rule(new HttpIntegrationRule
                {
                    HttpSettings = Call("http://127.0.0.1:9/register", code, HttpMethod.POST),
                    RollbackHttpSettings = Call("http://127.0.0.1:9/rollback", code, HttpMethod.DELETE)
                }, "Register order");
                var http = new HttpIntegrationModule(null, new Modules.HttpIntegration.Config.Configuration
                {
                    Enabled = true, RuleGroups = new List<HttpIntegrationRuleGroup> { new HttpIntegrationRuleGroup { Name = "G", Enabled = true, Rules = new List<HttpIntegrationRule> { httpRule } } }
                }, new EnvironmentsConfiguration(), "IntegrationWithRollbackModuleTests", vault, null);
                // One transaction ID is shared by both modules, so their entries meet in one
                // record.
                var tx = "{TX-BOTH-" + Guid.NewGuid().ToString("N") + "}";
                string count = $"SELECT count(*) FROM {table} WHERE code = @c";

                // The check-in event: each module keeps its rollback under the transaction, then the SQL rule runs.
                sql.EventHandler(vault, sql.Config, sql.Config.Rules, order, 1, tx, CheckIn);
                // Runs after the SQL handler on the same tx, so the record now holds both rules.
                http.EventHandler(vault, http.Config, http.Config.Rules, order, 1, tx, CheckIn);
                // Only the SQL rule is committed, which inserts the row for code "O-8".
                sql.CommitRule(vault, $"({order.ObjVer.Type}-{order.ObjVer.ID}-{order.ObjVer.Version})", null, sqlRule.Name, ExecutionContext.External, CheckIn);
                // Exactly one row, from the single INSERT.
                Assert.Equal(1, Pgsql(count, new { c = "O-8" }));

                // BeforeRollbackTransaction runs SQL first: its DELETE runs and the HTTP module's rollback stays kept.
                sql.RollbackEventHandler(tx);
                // The rollback DELETE removed the row again.
                Assert.Equal(0, Pgsql(count, new { c = "O-8" }));
                // The record under tx still exists after the SQL rollback.
                Assert.True(vault.TryGetValueFromNVS<TransactionRollbackNvsValue>(tx, out var kept, Nvs));
                // Only the HTTP rule's entry is left, so the SQL module removed just its own
                // entry.
                Assert.Equal("Register order", kept.Rules.Single().RuleName);
            }
            finally { Pgsql($"DROP TABLE IF EXISTS {table}"); }
        }
    }
}
