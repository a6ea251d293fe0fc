/*
 * Builds an in-memory vault holding a document whose Versions lookup is present but null. It
 * configures a versioning rule with one object snapshot action and commits that rule twice on the
 * document's latest version. The first commit must create a collection and write its reference
 * into the empty property. The second must reuse that referenced collection instead of creating
 * another. The module reports Enabled as false, so the rule is reached through CommitRule and not
 * through a vault event.
 */
using System.Collections.Generic;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Xunit;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.Config.Versioning;
using Fenleno.ExtensionKit.Common.Config.Versioning.Actions.Snapshot;
using Fenleno.ExtensionKit.Modules.Versioning;
using Fenleno.ExtensionKit.Modules.Versioning.Config;
using ExecutionContext = Fenleno.ExtensionKit.Common.ExecutionContext;

namespace Fenleno.ExtensionKit.Tests
{
    // Fenleno.ExtensionKit.Modules.Versioning: the snapshot action of the Versioning module, run at the module's own step below the licence check.
    public class ObjectSnapshotActionTests
    {
        /// <summary>
        /// Turns a raw ID into the MFIdentifier that the configuration classes take.
        /// </summary>
        private static MFIdentifier Id(int id) => new MFIdentifier(id);

        /// <summary>
        /// Fetches the properties of the latest version on every call, so each assertion reads what
        /// the most recent commit wrote and not an earlier version's values.
        /// </summary>
        private static PropertyValues Latest(Vault vault, ObjVerEx obj) =>
            vault.ObjectPropertyOperations.GetProperties(vault.ObjectOperations.GetLatestObjVer(obj.ObjID, false, true));

        [Fact]
        public void SourceWithAnEmptyCollectionReferenceIsLinkedToItsNewCollection()
        {
            var vault = new Vault("Snapshot test vault", "{0F0F0F0F-0000-0000-0000-000000000323}");
            // The lookup property points at value list 9, the same object type the snapshot
            // collection below is created as. Its returned ID is what the snapshot configuration
            // and the assertions refer to.
            var pd = new PropertyDefAdmin();
            pd.PropertyDef.Name = "Versions";
            pd.PropertyDef.DataType = MFDataType.MFDatatypeLookup;
            pd.PropertyDef.BasedOnValueList = true;
            pd.PropertyDef.ValueList = 9;
            int versions = vault.PropertyDefOperations.AddPropertyDefAdmin(pd).PropertyDef.ID;

            // The document's class lists the reference, so it is there but empty.
            var props = new PropertyValues();
            var cls = new PropertyValue { PropertyDef = 100 };
            // Property 100 is the class, and lookup item 0 puts the document in class 0.
            cls.TypedValue.SetValue(MFDataType.MFDatatypeLookup, 0);
            var name = new PropertyValue { PropertyDef = 0 };
            // Property 0 is the name, and %PROPERTY_0% in the collection and snapshot name
            // templates below expands to it.
            name.TypedValue.SetValue(MFDataType.MFDatatypeText, "Spec");
            var empty = new PropertyValue { PropertyDef = versions };
            // Set to a typed null instead of being left out, so the object carries the reference
            // with no value, which is the case under test.
            empty.TypedValue.SetValueToNULL(MFDataType.MFDatatypeLookup);
            // Index -1 appends each value at the end of the collection.
            props.Add(-1, cls);
            props.Add(-1, name);
            props.Add(-1, empty);
            // Object type 0 with no files, created as a single-file document and checked in, so
            // the rule runs on a committed version.
            var doc = new ObjVerEx(vault, vault.ObjectOperations.CreateNewObjectEx(0, props, null, true, true));

            // No RemoveFromSource list is given, so nothing is cleared on the source. %PROPERTY_0%
            // resolves against the source's name, giving "Versions of Spec" for the collection.
            var snapshot = new ObjectSnapshotActionConfig
            {
                SnapshotsCollection = new SnapshotsCollection { Type = Id(9), Class = Id(0), Name = "Versions of %PROPERTY_0%" },
                SnapshotObject = new SnapshotObject { Type = Id(0), Class = Id(0), Name = "%PROPERTY_0% (snapshot)" },
                SourceObject = new SourceObject { CollectionRef = Id(versions) }
            };
            // A single enabled rule holding one ObjectSnapshot action; its name "Snap" is what
            // CommitRule looks it up by.
            var rule = new VersioningRule { Name = "Snap", Enabled = true, Actions = new List<VersioningActionConfig> { new VersioningActionConfig { Type = VersioningActionType.ObjectSnapshot, ObjectSnapshotAction = snapshot } } };
            // The rule sits in a one-rule group named G inside an enabled configuration, with an
            // empty environments configuration.
            var module = new VersioningModule(null, new Configuration { Enabled = true, RuleGroups = new List<VersioningRuleGroup> { new VersioningRuleGroup { Name = "G", Rules = new List<VersioningRule> { rule } } } },
                new EnvironmentsConfiguration(), "ObjectSnapshotActionTests", vault, null);
            Assert.False(module.Enabled);   // licence gate closed

            void Snap()
            {
                // Fetched again on each call because every commit adds a version, so each run is
                // handed the version the previous run left behind.
                var v = vault.ObjectOperations.GetLatestObjVer(doc.ObjID, false, true);
                // The object is passed as type, ID and version joined by dashes in parentheses;
                // document 7 at version 2 would give "(0-7-2)".
                module.CommitRule(vault, $"({v.Type}-{v.ID}-{v.Version})", null, "Snap", ExecutionContext.External, MFEventHandlerType.MFEventHandlerBeforeCheckInChangesFinalize);
            }

            Snap();
            // The formerly empty reference now displays the new collection's name.
            Assert.Equal("Versions of Spec", Latest(vault, doc).SearchForProperty(versions).TypedValue.DisplayValue);
            // Keeps the collection's ID so the result of the second run can be compared with it.
            int collection = Latest(vault, doc).SearchForProperty(versions).TypedValue.GetLookupID();

            // The second snapshot goes into the same collection.
            Snap();
            // The same lookup ID after the second run shows that the filled reference led to the
            // existing collection and that no new one was created.
            Assert.Equal(collection, Latest(vault, doc).SearchForProperty(versions).TypedValue.GetLookupID());
        }
    }
}
