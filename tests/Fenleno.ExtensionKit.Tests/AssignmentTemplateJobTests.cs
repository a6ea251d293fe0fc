/*
 * Builds small object graphs in in-memory vaults and checks what two modules do when their
 * execution members are called directly: ExtendedObjectTemplatesModule.ExecuteMatchedRule cloning
 * the references an instance shares with its template, and ExtendedAssignmentsModule's
 * SyncCompletions reached by reflection. AddProperty creates property definitions and returns the
 * vault-assigned IDs, and CreateDocument creates checked-in objects whose lookups use those IDs.
 * Latest and LookupID read back the newest version, so assertions see what the modules checked in.
 * Each test uses its own vault with a distinct GUID.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Xunit;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Modules.ExtendedAssignments;
using Fenleno.ExtensionKit.Modules.ExtendedObjectTemplates;
using Fenleno.ExtensionKit.Modules.ExtendedObjectTemplates.Config;
using TemplatesConfiguration = Fenleno.ExtensionKit.Modules.ExtendedObjectTemplates.Config.Configuration;
using AssignmentsConfiguration = Fenleno.ExtensionKit.Modules.ExtendedAssignments.Config.Configuration;

namespace Fenleno.ExtensionKit.Tests
{
    // Fenleno.ExtensionKit.Modules.ExtendedAssignments and Fenleno.ExtensionKit.Modules.ExtendedObjectTemplates: module jobs on in-memory vault objects, behind the licence check (the stand-in refuses, so
    // the modules stay Unavailable); the tests go in at the module's own execution member below the Enabled gate.
    public class AssignmentTemplateJobTests
    {
        /// <summary>
        /// No ID is set, so the returned value is the one the vault assigns; valueList is 0 unless
        /// a caller points the lookup at a list.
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
        /// Creates an object of type 0 in class 0 (built-in Class 100) named title (built-in Name
        /// or Title 0); each lookups pair sets one single-select lookup, so (part, child.ID) makes
        /// the new object point at child.
        /// </summary>
        private static ObjVerEx CreateDocument(Vault vault, string title, params (int Property, int Lookup)[] lookups)
        {
            var props = new PropertyValues();
            var cls = new PropertyValue { PropertyDef = 100 };
            cls.TypedValue.SetValue(MFDataType.MFDatatypeLookup, 0);
            var name = new PropertyValue { PropertyDef = 0 };
            name.TypedValue.SetValue(MFDataType.MFDatatypeText, title);
            props.Add(-1, cls);
            props.Add(-1, name);
            foreach (var l in lookups)
            {
                var pv = new PropertyValue { PropertyDef = l.Property };
                pv.TypedValue.SetValue(MFDataType.MFDatatypeLookup, l.Lookup);
                props.Add(-1, pv);
            }
            // No files are attached although the object is marked single-file (true); the final
            // true checks it in at creation.
            return new ObjVerEx(vault, vault.ObjectOperations.CreateNewObjectEx(0, props, null, true, true));
        }

        /// <summary>
        /// Reads the newest version with checked-out versions excluded (false) and refreshed from
        /// the server (true), so tests see what was last checked in.
        /// </summary>
        private static PropertyValues Latest(Vault vault, ObjID id) =>
            vault.ObjectPropertyOperations.GetProperties(vault.ObjectOperations.GetLatestObjVer(id, false, true));

        private static int LookupID(Vault vault, ObjID id, int property) =>
            Latest(vault, id).SearchForProperty(property).TypedValue.GetLookupID();

        #region Extended object templates

        [Fact]
        public void NewObjectFromTemplateGetsDeepClonesOfTheTemplatesReferences()
        {
            var vault = new Vault("Templates test vault", "{0F0F0F0F-0000-0000-0000-000000000331}");
            // original links an instance to its template, while part and sub form a two-level
            // chain: template → child → leaf.
            int original = AddProperty(vault, "Original template", MFDataType.MFDatatypeLookup, 0);
            int part = AddProperty(vault, "Part", MFDataType.MFDatatypeLookup, 0);
            int sub = AddProperty(vault, "Sub part", MFDataType.MFDatatypeLookup, 0);

            var leaf = CreateDocument(vault, "Template leaf");
            var child = CreateDocument(vault, "Template child", (sub, leaf.ID));
            var template = CreateDocument(vault, "Template", (part, child.ID));
            // The instance looks as if it was created from the template: it names the template in
            // original and shares the template's part value, child.
            var instance = CreateDocument(vault, "Instance", (original, template.ID), (part, child.ID));

            // Object type 0 and class 0 cover every object CreateDocument makes, so the rule
            // matches the instance and all referenced objects are in a class to clone.
            var rule = new ExtendedObjectTemplatesRule
            {
                Name = "EOT", Enabled = true, ObjType = new MFIdentifier(0),
                OriginalTemplatePropertyDef = new MFIdentifier(original),
                ClassesToClone = new List<MFIdentifier> { new MFIdentifier(0) }
            };
            var config = new TemplatesConfiguration
            {
                Enabled = true,
                RuleGroups = new List<ExtendedObjectTemplateRuleGroup> { new ExtendedObjectTemplateRuleGroup { Name = "G", Rules = new List<ExtendedObjectTemplatesRule> { rule } } }
            };
            var module = new ExtendedObjectTemplatesModule(null, config, new EnvironmentsConfiguration(), "AssignmentTemplateJobTests", vault, null);
            Assert.False(module.Enabled);   // licence gate closed
            Assert.True(rule.ObjectMatches(instance));

            // The background task's entry refuses while the licence refuses: nothing is cloned.
            module.ExecuteInBackground(vault, instance.ObjID, 1);
            Assert.Equal(child.ID, LookupID(vault, instance.ObjID, part));

            // Called with the already matched rule; the assertions below read its result from the
            // instance's latest version, expecting instance.part to become a copy of child whose
            // sub is a copy of leaf.
            module.ExecuteMatchedRule(rule, instance, 1);

            // The instance now points at a new copy of the child, not at the template's child.
            int clonedChild = LookupID(vault, instance.ObjID, part);
            Assert.NotEqual(child.ID, clonedChild);
            // The clone is read back as object type 0, the same type as the child it copies.
            var childClone = new ObjID(); childClone.SetIDs(0, clonedChild);
            // The copy keeps the child's title.
            Assert.Equal("Template child", Latest(vault, childClone).SearchForProperty(0).TypedValue.DisplayValue);
            // Deep: the copy's own reference is cloned too (leaf), and the template's objects are unchanged.
            int clonedLeaf = LookupID(vault, childClone, sub);
            Assert.NotEqual(leaf.ID, clonedLeaf);
            Assert.Equal(leaf.ID, LookupID(vault, child.ObjID, sub));
            Assert.Equal(child.ID, LookupID(vault, template.ObjID, part));
            Assert.Equal(template.ID, LookupID(vault, instance.ObjID, original));
        }

        [Fact]
        public void CopiesOfObjectsReferringToTheTemplateLinkToTheNewCopiesOfItsReferences()
        {
            var vault = new Vault("Templates test vault", "{0F0F0F0F-0000-0000-0000-000000000333}");
            int original = AddProperty(vault, "Original template", MFDataType.MFDatatypeLookup, 0);
            int part = AddProperty(vault, "Part", MFDataType.MFDatatypeLookup, 0);
            int project = AddProperty(vault, "Project", MFDataType.MFDatatypeLookup, 0);

            var child = CreateDocument(vault, "Template child");
            var template = CreateDocument(vault, "Template", (part, child.ID));
            // A third object that refers to the template through project and to child through
            // part, which is what makes it a candidate for copying.
            var task = CreateDocument(vault, "Template task", (project, template.ID), (part, child.ID));
            var instance = CreateDocument(vault, "Instance", (original, template.ID), (part, child.ID));

            var rule = new ExtendedObjectTemplatesRule
            {
                Name = "EOT", Enabled = true, ObjType = new MFIdentifier(0),
                OriginalTemplatePropertyDef = new MFIdentifier(original),
                ClassesToClone = new List<MFIdentifier> { new MFIdentifier(0) }
            };
            // The configuration has no rule groups; ExecuteMatchedRule receives the rule directly,
            // so none are needed.
            var module = new ExtendedObjectTemplatesModule(null, new TemplatesConfiguration { Enabled = true }, new EnvironmentsConfiguration(), "AssignmentTemplateJobTests", vault, null);

            module.ExecuteMatchedRule(rule, instance, 1);

            // The task refers to the template, so it is copied for the instance; its copy links to
            // the instance's copy of the child, not to the template's child.
            int clonedChild = LookupID(vault, instance.ObjID, part);
            Assert.NotEqual(child.ID, clonedChild);
            var search = new MFSearchBuilder(vault);
            // The task's copy is found by its project lookup now pointing at the instance rather
            // than the template, then picked out by its unchanged title.
            search.Property(project, MFDataType.MFDatatypeLookup, instance.ID);
            var taskCopy = search.FindEx().Single(o => o.Title == "Template task");
            Assert.Equal(clonedChild, LookupID(vault, taskCopy.ObjID, part));
            // The original task still links to the template's child.
            Assert.Equal(child.ID, LookupID(vault, task.ObjID, part));
        }

        [Fact]
        public void ObjectWithAnEmptyOriginalTemplateIsCheckedInAgainWithoutClones()
        {
            var vault = new Vault("Templates test vault", "{0F0F0F0F-0000-0000-0000-000000000332}");
            int original = AddProperty(vault, "Original template", MFDataType.MFDatatypeLookup, 0);
            var instance = CreateDocument(vault, "Instance");
            // Empties original through a check-out, a set and a check-in, which produces a new
            // version of the instance.
            var empty = new PropertyValue { PropertyDef = original };
            empty.TypedValue.SetValueToNULL(MFDataType.MFDatatypeLookup);
            var checkedOut = vault.ObjectOperations.CheckOut(instance.ObjID);
            vault.ObjectPropertyOperations.SetProperty(checkedOut.ObjVer, empty);
            vault.ObjectOperations.CheckIn(checkedOut.ObjVer);

            var rule = new ExtendedObjectTemplatesRule
            {
                Name = "EOT", Enabled = true, ObjType = new MFIdentifier(0),
                OriginalTemplatePropertyDef = new MFIdentifier(original),
                ClassesToClone = new List<MFIdentifier> { new MFIdentifier(0) }
            };
            var module = new ExtendedObjectTemplatesModule(null, new TemplatesConfiguration { Enabled = true }, new EnvironmentsConfiguration(), "AssignmentTemplateJobTests", vault, null);

            // Nothing to clone from: both passes find no references and the object is checked in again.
            module.ExecuteMatchedRule(rule, new ObjVerEx(vault, vault.ObjectOperations.GetLatestObjVer(instance.ObjID, false, true)), 1);
            // The call above is given the latest version, not instance, which still names the
            // version from before original was emptied; afterwards the object must not be left
            // checked out and must keep its title.
            Assert.False(vault.ObjectOperations.IsObjectCheckedOut(instance.ObjID));
            Assert.Equal("Instance", Latest(vault, instance.ObjID).SearchForProperty(0).TypedValue.DisplayValue);
        }

        #endregion

        #region Extended assignments

        [Fact]
        public void TwoLinkedCompletionsOfOneUserDoNotStopTheCompletionSync()
        {
            var vault = new Vault("Assignments test vault", "{0F0F0F0F-0000-0000-0000-000000000211}");
            int alice = vault.UserOperations.AddUserAccount(new UserAccount { LoginName = "alice" }).ID;
            // A lookup into value list 16 holding alice's user ID; completions is a multi-select
            // lookup that links the assignment to its completion objects.
            int user = AddProperty(vault, "User", MFDataType.MFDatatypeLookup, 16);
            int completions = AddProperty(vault, "Completions", MFDataType.MFDatatypeMultiSelectLookup, 0);
            // Two completion objects for the same user: the case that, per the test name, must not
            // stop the sync.
            var first = CreateDocument(vault, "Completion 1", (user, alice));
            var second = CreateDocument(vault, "Completion 2", (user, alice));
            var assignment = CreateDocument(vault, "Review contract", (45, alice));
            var links = new PropertyValue { PropertyDef = completions };
            // The assignment links both completions at once, first.ID and second.ID, set through a
            // check-out and check-in.
            links.TypedValue.SetValue(MFDataType.MFDatatypeMultiSelectLookup, new[] { first.ID, second.ID });
            var checkedOut = vault.ObjectOperations.CheckOut(assignment.ObjID);
            vault.ObjectPropertyOperations.SetProperty(checkedOut.ObjVer, links);
            vault.ObjectOperations.CheckIn(checkedOut.ObjVer);

            var module = new ExtendedAssignmentsModule(null, new AssignmentsConfiguration { Enabled = true }, new EnvironmentsConfiguration(), "AssignmentTemplateJobTests", vault, null);
            Assert.False(module.Enabled);   // licence gate closed

            // The check-out step's sync, below the gate: Alice already has a completion, so none is added.
            var synced = (List<ObjVerEx>)typeof(ExtendedAssignmentsModule).GetMethod("SyncCompletions", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(module, new object[] { new ObjVerEx(vault, vault.ObjectOperations.GetLatestObjVer(assignment.ObjID, false, true)), new MFIdentifier(user), null, new MFIdentifier(completions) });
            // SyncCompletions is non-public and is looked up by name, so renaming it or changing
            // its four parameters fails here at run time, not at compile time. It must return
            // exactly the two linked completions, so no new completion was created.
            Assert.Equal(new[] { first.ID, second.ID }, synced.Select(o => o.ID).OrderBy(i => i));
        }

        #endregion
    }
}
