/*
 * Runs the vault-to-vault sync module's create, update, delete and read actions between two
 * in-memory vaults, and checks how it fails to log in. xUnit builds a new instance per test, so
 * each test gets its own local and remote vault, property IDs and temp directory from the
 * constructor. A test creates source objects with files, builds a rule through Rule and With,
 * wraps it with Module and runs it with Run. It then reads the remote objects back through the
 * Contract class search and compares property texts and file contents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Xunit;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Modules.VaultToVaultSync;
using Fenleno.ExtensionKit.Modules.VaultToVaultSync.Config;
using Fenleno.ExtensionKit.Modules.VaultToVaultSync.Config.Actions;
using Fenleno.ExtensionKit.Modules.VaultToVaultSync.Config.Vault;
using ExecutionContext = Fenleno.ExtensionKit.Common.ExecutionContext;
using SyncConfiguration = Fenleno.ExtensionKit.Modules.VaultToVaultSync.Config.Configuration;

namespace Fenleno.ExtensionKit.Tests
{
    // Fenleno.ExtensionKit.Modules.VaultToVaultSync: vault-to-vault sync, built as VaultApplication.VaultToVaultSyncModule_Startup builds it. The licence
    // stand-in refuses, so each job goes in at ExecuteAndCommitLogic (the module's own step right after its Enabled
    // check, RuleStep). The other vault is a second in-memory vault on
    // 127.0.0.1, reached through MFilesServerApplication with a login account and a user it knows.
    public class SyncJobTests
    {
        /// <summary>
        /// Every run is reported to the module as this before-check-in-finalize event.
        /// </summary>
        private const MFEventHandlerType CheckIn = MFEventHandlerType.MFEventHandlerBeforeCheckInChangesFinalize;
        /// <summary>
        /// Unique per test instance, this directory holds both the files uploaded to objects and
        /// the copies downloaded for comparison.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "sync-" + Guid.NewGuid().ToString("N"));
        private readonly Vault local = new Vault("Sync local vault", Guid.NewGuid().ToString("B").ToUpperInvariant());
        /// <summary>
        /// The remote name is made unique because rules find that vault by name and every test
        /// registers its own remote vault.
        /// </summary>
        private readonly Vault remote = new Vault("Sync remote " + Guid.NewGuid().ToString("N"), Guid.NewGuid().ToString("B").ToUpperInvariant());
        /// <summary>
        /// IDs assigned by the vaults in the constructor. code, remoteId and status belong to the
        /// local vault, while rStatus, rCode, contract and syncUser belong to the remote one.
        /// </summary>
        private readonly int code, remoteId, status, rStatus, rCode, contract, syncUser;

        public SyncJobTests()
        {
            Directory.CreateDirectory(dir);
            code = Prop(local, "Code");
            // This is an integer property because the create rule stores the new remote object's
            // ID in it.
            remoteId = Prop(local, "Remote ID", MFDataType.MFDatatypeInteger);
            status = Prop(local, "Status");
            rStatus = Prop(remote, "Status");
            // Named "Contract code" because mappings and conditions find remote properties by name
            // through Named.
            rCode = Prop(remote, "Contract code");
            contract = remote.ClassOperations.AddObjectClassAdmin(new ObjectClassAdmin { Name = "Contract", ObjectType = 0, NamePropertyDef = 0 }).ID;
            // The only user account of the remote vault, which the create test expects the module
            // to be logged in as.
            syncUser = remote.UserOperations.AddUserAccount(new UserAccount { LoginName = "sync" }).ID;
            MFilesServerApplication.RegisterVault(remote, "127.0.0.1");
            MFilesServerApplication.SetLoginAccountPassword("sync", "s3cret", "127.0.0.1");
            // stranger has a password but is never added as a user of the remote vault, which the
            // login test relies on.
            MFilesServerApplication.SetLoginAccountPassword("stranger", "pw", "127.0.0.1");
        }

        /// <summary>
        /// Creates a text property unless another type is given, and returns the ID the vault
        /// assigned.
        /// </summary>
        private static int Prop(Vault vault, string name, MFDataType type = MFDataType.MFDatatypeText)
        {
            var pd = new PropertyDefAdmin { PropertyDef = { Name = name, DataType = type } };
            return vault.PropertyDefOperations.AddPropertyDefAdmin(pd).PropertyDef.ID;
        }

        /// <summary>
        /// Writes each text to a new file under dir and adds it with its title and a txt extension.
        /// </summary>
        private SourceObjectFiles Files(params (string name, string text)[] files)
        {
            var source = new SourceObjectFiles();
            foreach (var (name, text) in files)
            {
                var path = Path.Combine(dir, Guid.NewGuid().ToString("N") + ".txt");
                File.WriteAllText(path, text);
                source.AddFile(name, "txt", path);
            }
            return source;
        }

        private static ObjVerEx Create(Vault vault, int cls, string title, int textPd, string text, SourceObjectFiles files)
        {
            var props = new PropertyValues();
            foreach (var (pd, type, value) in new (int, MFDataType, object)[] { (100, MFDataType.MFDatatypeLookup, cls), (0, MFDataType.MFDatatypeText, title), (textPd, MFDataType.MFDatatypeText, text) })
            {
                var pv = new PropertyValue { PropertyDef = pd };
                pv.TypedValue.SetValue(type, value);
                props.Add(-1, pv);
            }
            // Exactly one file makes the object a single-file document, and the object is created
            // checked in.
            return new ObjVerEx(vault, vault.ObjectOperations.CreateNewObjectEx(0, props, files, files.Count == 1, true));
        }

        private static ObjVerEx Latest(Vault vault, ObjID id) => new ObjVerEx(vault, vault.ObjectOperations.GetLatestObjVer(id, false, true));

        /// <summary>
        /// Returns null when the property is absent, which the login test uses to show that
        /// remoteId was never written.
        /// </summary>
        private static string Text(ObjVerEx obj, int pd) => obj.GetProperty(pd)?.TypedValue.DisplayValue;

        /// <summary>
        /// Downloads each file to a new path and joins the "title=content" pairs sorted as strings,
        /// so file order does not matter. For example, files contract and annex give "annex=annex
        /// text,contract=v2 text".
        /// </summary>
        private string FileTexts(Vault vault, ObjVerEx obj) => string.Join(",", vault.ObjectFileOperations.GetFiles(obj.ObjVer).Cast<ObjectFile>()
            .Select(f => { var p = Path.Combine(dir, Guid.NewGuid().ToString("N")); vault.ObjectFileOperations.DownloadFile(f.ID, f.Version, p); return f.Title + "=" + File.ReadAllText(p); })
            .OrderBy(t => t));

        /// <summary>
        /// All Contract-class objects in the remote vault. The tests count this result and pick
        /// objects from it.
        /// </summary>
        private List<ObjVerEx> Contracts() => new MFSearchBuilder(remote).Class(contract).FindEx();

        private static TargetVaultStructureItem Named(string name) => new TargetVaultStructureItem { Name = name };

        /// <summary>
        /// Matches a remote object whose Contract code equals the source's code property, filled in
        /// through the %PROPERTY_id% placeholder. For example, C-8 finds only the Order 8 contract.
        /// </summary>
        private TargetVaultPropertyCondition[] SameCode() => new[] { new TargetVaultPropertyCondition { Property = Named("Contract code"), Value = $"%PROPERTY_{code}%" } };

        /// <summary>
        /// Defaults to the ObjectCreated trigger and logs in with the sync account the constructor
        /// set up.
        /// </summary>
        private VaultToVaultSyncRule Rule(VaultToVaultAction action) => new VaultToVaultSyncRule
        {
            Name = action + " rule", Enabled = true, Trigger = Trigger.ObjectCreated, Action = action,
            VaultConnection = new VaultConnection { VaultName = remote.Name, LoginType = LoginType.MFiles, Username = "sync", Password = "s3cret", NetworkAddress = "127.0.0.1", Port = 2266 }
        };

        /// <summary>
        /// An enabled configuration with one group holding only this rule, run against the local
        /// vault.
        /// </summary>
        private VaultToVaultSyncModule Module(VaultToVaultSyncRule rule) => new VaultToVaultSyncModule(null, new SyncConfiguration
        {
            Enabled = true, RuleGroups = new List<VaultToVaultSyncRuleGroup> { new VaultToVaultSyncRuleGroup { Name = "G", Enabled = true, Rules = new List<VaultToVaultSyncRule> { rule } } }
        }, new EnvironmentsConfiguration(), "SyncJobTests", local, null);

        /// <summary>
        /// Names the object in "(type-id-version)" form and the rule by name. A non-null result
        /// from CommitRule counts as a run that did something.
        /// </summary>
        private static bool Run(VaultToVaultSyncModule module, ObjVerEx source, VaultToVaultSyncRule rule) =>
            module.CommitRule(source.Vault, $"({source.ObjVer.Type}-{source.ObjVer.ID}-{source.ObjVer.Version})", null, rule.Name, ExecutionContext.EventHandler, CheckIn) != null;

        /// <summary>
        /// Copies the title (property 0 to 0) and the code into Contract code, sets Status to the
        /// constant "Open", and writes the created object's ID into remoteId on the source.
        /// </summary>
        private VaultToVaultSyncRule CreateRule() => Rule(VaultToVaultAction.CreateObject).With(r => r.CreateObjectAction = new CreateObjectActionConfiguration
        {
            ObjType = new TargetVaultStructureItem { Id = 0 }, ObjClass = Named("Contract"), PropertyOnSource = new MFIdentifier(remoteId),
            PropertyMappings = new[]
            {
                new PropertyMapping { SourceProperty = new MFIdentifier(0), Target = new TargetVaultStructureItem { Id = 0 } },
                new PropertyMapping { SourceProperty = new MFIdentifier(code), Target = Named("Contract code") },
                new PropertyMapping { SourceType = PropertyMappingSourceType.Constant, SourceConstant = "Open", Target = Named("Status") }
            }
        });

        [Fact]
        public void CreateRuleMakesTheObjectInTheOtherVaultWithMappedPropertiesAndFilesAndKeepsItsIdOnTheSource()
        {
            var order = Create(local, 0, "Order 7", code, "C-7", Files(("contract", "signed text")));
            var rule = CreateRule();
            var module = Module(rule);
            Assert.False(module.Enabled);   // licence gate closed

            Assert.True(Run(module, order, rule));
            // Assert.Single also checks that exactly one contract exists.
            var made = Assert.Single(Contracts());
            Assert.Equal("Order 7", Text(made, 0));
            Assert.Equal("C-7", Text(made, rCode));
            Assert.Equal("Open", Text(made, rStatus));
            Assert.Equal("contract=signed text", FileTexts(remote, made));
            Assert.Equal(syncUser, made.Vault.SessionInfo.UserID);   // logged in as the configured user
            // The remote ID is written to a newer source version, and the test compares it as the
            // integer's text.
            Assert.Equal(made.ObjID.ID.ToString(), Text(Latest(local, order.ObjID), remoteId));

            // The loop guard: a create rule writing back to the source on "ObjectChanged" with no monitored property is skipped.
            rule.Trigger = Trigger.ObjectChanged;
            rule.MonitoredProperties = null;   // not configured (absent from the JSON)
            // Runs on the latest version, the one that already carries remoteId.
            Assert.False(Run(module, Latest(local, order.ObjID), rule));
            Assert.Single(Contracts());
        }

        [Fact]
        public void UpdateRuleWritesMappedPropertiesAndFilesByItsFileUpdateBehaviour()
        {
            var order = Create(local, 0, "Order 8", code, "C-8", Files(("contract", "v2 text"), ("annex", "annex text")));
            // Matches by code C-8 and starts with a contract file plus a note file that the source
            // lacks.
            var target = Create(remote, contract, "Order 8", rCode, "C-8",
                Files(("contract", "v1 text"), ("note", "remote note")));
            // A contract with another code, which must stay untouched.
            Create(remote, contract, "Order 9", rCode, "C-9", Files(("contract", "other")));
            // Only Status is mapped, from an expression in which %PROPERTY_0% expands to the
            // source title, giving "Signed Order 8".
            var rule = Rule(VaultToVaultAction.UpdateObject).With(r => r.UpdateObjectAction = new UpdateObjectActionConfiguration
            {
                ObjType = new TargetVaultStructureItem { Id = 0 }, ObjClass = Named("Contract"), PropertyConditions = SameCode(),
                CreateIfDoesNotExist = false, FileUpdateBehavior = FileUpdateBehavior.Append,
                PropertyMappings = new[] { new PropertyMapping { SourceType = PropertyMappingSourceType.Expression, SourceExpression = "Signed %PROPERTY_0%", Target = Named("Status") } }
            });
            var module = Module(rule);

            // Append: same-named files are replaced, the others are added, the target's own files stay.
            Assert.True(Run(module, order, rule));
            var updated = Latest(remote, target.ObjID);
            Assert.Equal("Signed Order 8", Text(updated, rStatus));
            Assert.Equal("annex=annex text,contract=v2 text,note=remote note", FileTexts(remote, updated));
            // The non-matching contract keeps its single original file.
            Assert.Equal("contract=other", FileTexts(remote, Contracts().Single(c => c.ObjID.ID != target.ObjID.ID)));

            // Replace: the target's files become the source's files.
            rule.UpdateObjectAction.FileUpdateBehavior = FileUpdateBehavior.Replace;
            Assert.True(Run(module, order, rule));
            // The note file is gone because Replace drops target files that the source does not
            // have.
            Assert.Equal("annex=annex text,contract=v2 text", FileTexts(remote, Latest(remote, target.ObjID)));

            // No match and CreateIfDoesNotExist: the object is created in the other vault instead.
            rule.UpdateObjectAction.CreateIfDoesNotExist = true;
            // C-10 matches no remote contract.
            var other = Create(local, 0, "Order 10", code, "C-10", Files(("contract", "new")));
            Assert.True(Run(module, other, rule));
            // The two existing contracts plus the newly created one.
            Assert.Equal(3, Contracts().Count);
        }

        [Fact]
        public void DeleteRuleDeletesTheMatchingObjectInTheOtherVault()
        {
            var order = Create(local, 0, "Order 11", code, "C-11", Files(("contract", "x")));
            var target = Create(remote, contract, "Order 11", rCode, "C-11", Files(("contract", "x")));
            // keep has a different code and so must survive the delete.
            var keep = Create(remote, contract, "Order 12", rCode, "C-12", Files(("contract", "y")));
            var rule = Rule(VaultToVaultAction.DeleteObject).With(r => r.DeleteObjectAction = new DeleteObjectActionConfiguration
            {
                ObjType = new TargetVaultStructureItem { Id = 0 }, ObjClass = Named("Contract"), PropertyConditions = SameCode()
            });

            Assert.True(Run(Module(rule), order, rule));
            // The deleted object can still be read by ID but is marked Deleted, and the class
            // search no longer returns it.
            Assert.True(remote.ObjectOperations.GetObjectInfo(Latest(remote, target.ObjID).ObjVer, true, false).Deleted);
            Assert.Equal(keep.ObjID.ID, Assert.Single(Contracts()).ObjID.ID);
        }

        [Fact]
        public void ReadRuleCopiesTheOtherVaultsValuesIntoTheSourceProperties()
        {
            var order = Create(local, 0, "Order 13", code, "C-13", Files(("contract", "x")));
            // A second version on the remote object sets Status to Archived, which is the value
            // the read rule should copy.
            Create(remote, contract, "Order 13", rCode, "C-13", Files(("contract", "x")))
                .With(t => t.SaveProperty(rStatus, MFDataType.MFDatatypeText, "Archived"));
            // Type and class of a read rule are resolved in the source vault (ResolveReadActionConfiguration): the type
            // (document, 0 in both) and the code condition find the object here.
            var rule = Rule(VaultToVaultAction.ReadObject).With(r => r.ReadObjectAction = new ReadObjectActionConfiguration
            {
                ObjType = new TargetVaultStructureItem { Id = 0 }, PropertyConditions = SameCode(),
                ReadPropertyMappings = new[] { new ReadPropertyMapping { SourceProperty = new MFIdentifier(status), Target = Named("Status") } }
            });

            Assert.True(Run(Module(rule), order, rule));
            var read = Latest(local, order.ObjID);
            // The source's status property now holds the remote Status value.
            Assert.Equal("Archived", Text(read, status));
            Assert.Equal("contract=x", FileTexts(local, read));   // DoNotUpdate leaves the source's files
        }

        [Fact]
        public void ReadRuleWritesNoNewVersionWhenNothingDiffersAndSkipsASourceWithNoMatch()
        {
            var order = Create(local, 0, "Order 15", code, "C-15", Files(("contract", "x")));
            var lone = Create(local, 0, "Order 16", code, "C-16", Files(("contract", "y")));
            Create(remote, contract, "Order 15", rCode, "C-15", Files(("contract", "x")))
                .With(t => t.SaveProperty(rStatus, MFDataType.MFDatatypeText, "Archived"));
            var rule = Rule(VaultToVaultAction.ReadObject).With(r => r.ReadObjectAction = new ReadObjectActionConfiguration
            {
                ObjType = new TargetVaultStructureItem { Id = 0 }, PropertyConditions = SameCode(),
                ReadPropertyMappings = new[] { new ReadPropertyMapping { SourceProperty = new MFIdentifier(status), Target = Named("Status") } }
            });
            var module = Module(rule);

            Assert.True(Run(module, order, rule));
            var read = Latest(local, order.ObjID);
            // A second run over the version written by the first. The values are already equal, so
            // the version number must not grow.
            Assert.True(Run(module, read, rule));   // the same values again
            Assert.Equal(read.Version, Latest(local, order.ObjID).Version);

            Assert.True(Run(module, lone, rule));   // no object with code C-16 in the other vault
            // Still the creation version, so the source without a match got no new version.
            Assert.Equal(lone.Version, Latest(local, lone.ObjID).Version);
        }

        [Fact]
        public void LoginWithWrongCredentialsOrAsNoUserOfTheVaultFailsBeforeAnythingIsWritten()
        {
            var order = Create(local, 0, "Order 14", code, "C-14", Files(("contract", "x")));
            // Each case changes one connection setting and names text that the exception message
            // must contain.
            foreach (var (rule, message) in new[]
            {
                (CreateRule().With(r => r.VaultConnection.Password = "wrong"), "wrong user name or password"),
                (CreateRule().With(r => { r.VaultConnection.Username = "stranger"; r.VaultConnection.Password = "pw"; }), "is not a user of the vault"),
                (CreateRule().With(r => r.VaultConnection.VaultName = "No such vault"), "No such vault"),
                (CreateRule().With(r => r.VaultConnection.NetworkAddress = "mfiles.example.invalid"), "mfiles.example.invalid")
            })
            {
                // ThrowsAny accepts any exception type, so only the message is checked.
                var ex = Assert.ThrowsAny<Exception>(() => Run(Module(rule), order, rule));
                Assert.Contains(message, ex.Message);
            }
            // No failed login created a contract in the remote vault.
            Assert.Empty(Contracts());
            // Nor was remoteId written back to the source.
            Assert.Null(Text(Latest(local, order.ObjID), remoteId));
        }
    }

    internal static class SyncJobTestsExtensions
    {
        /// <summary>
        /// Runs the change on the item itself and returns that same item, so an object initialiser
        /// can be followed by further edits in one expression.
        /// </summary>
        public static T With<T>(this T item, Action<T> change) { change(item); return item; }
    }
}
