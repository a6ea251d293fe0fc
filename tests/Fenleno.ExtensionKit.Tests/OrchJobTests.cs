/*
 * Exercises the property operations, property calculations, object creator, orchestrator,
 * validator and versioning modules against in-memory vaults built by small helpers that add
 * property definitions, create objects, change a property and read a display value back. Every
 * module here reports Enabled as false. For that reason each test drives the rule directly: either
 * through a subclass that calls SourceMatches and then ExecuteAndCommitLogic, or through
 * CommitRule with the object's version string. Helpers always act on the latest version, and
 * SetText returns the new version, which callers keep for later runs. Orchestrator tests plug
 * subclassed modules into GetTriggerBasedOrchestratedModules, so rules referenced by alias are
 * found and run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Xunit;
using static MFilesAPI.MFDataType;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions;
using Fenleno.ExtensionKit.Common.Config.Common.DuplicateDetection;
using Fenleno.ExtensionKit.Common.OperationExecution;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Module.Modules.TriggerBased;
using Fenleno.ExtensionKit.Modules.Orchestrator.Config;
using Fenleno.ExtensionKit.VAF.Orchestrator.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using TargetObjectWithMappings = Fenleno.ExtensionKit.Common.Config.Common.Target.TargetObjectWithMappings;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.Config.Versioning;
using Fenleno.ExtensionKit.Common.Config.Versioning.Actions.VersionManipulation;
using Fenleno.ExtensionKit.Common.Config.Versioning.Actions.Snapshot;
using Fenleno.ExtensionKit.Common.Numbering;
using Fenleno.ExtensionKit.Modules.ObjectCreator;
using Fenleno.ExtensionKit.Modules.ObjectCreator.Config;
using Fenleno.ExtensionKit.Modules.PropertyCalculations;
using Fenleno.ExtensionKit.Modules.PropertyCalculations.Config;
using Fenleno.ExtensionKit.Modules.PropertyOperations;
using Fenleno.ExtensionKit.Modules.PropertyOperations.Config;
using Fenleno.ExtensionKit.Modules.Versioning;
using Fenleno.ExtensionKit.Modules.Versioning.Config;
using ExecutionContext = Fenleno.ExtensionKit.Common.ExecutionContext;
using CopyMode = Fenleno.ExtensionKit.Modules.PropertyOperations.Config.CopyMode;
using CopyDirection = Fenleno.ExtensionKit.Common.Config.Common.Target.CopyDirection;
using FindTargetsType = Fenleno.ExtensionKit.Common.Config.Common.Target.FindTargetsType;

namespace Fenleno.ExtensionKit.Tests
{
    // Fenleno.ExtensionKit.Modules.Orchestrator/Fenleno.ExtensionKit.VAF (orchestrator), Fenleno.ExtensionKit.Modules.ObjectCreator (object creator), Fenleno.ExtensionKit.Modules.PropertyOperations (property operations), Fenleno.ExtensionKit.Modules.PropertyCalculations (property calculations) and
    // Fenleno.ExtensionKit.Modules.Versioning (versioning): module jobs on in-memory vault objects. The licence stand-in refuses, so each test goes in
    // below the licence check: the module's own match (SourceMatches) and execution (ExecuteAndCommitLogic, also
    // through RuleStep with the rule and objects the "ExecuteAndCommit" extension method hands over).
    public class OrchJobTests
    {
        /// <summary>
        /// One shared, empty environments configuration passed to every module constructor in this
        /// class.
        /// </summary>
        private static readonly EnvironmentsConfiguration Env = new EnvironmentsConfiguration();
        /// <summary>
        /// The event type used for all matching and execution calls; the orchestrated wrappers
        /// below pass default(MFEventHandlerType) instead.
        /// </summary>
        private const MFEventHandlerType Event = MFEventHandlerType.MFEventHandlerBeforeCheckInChangesFinalize;

        private static MFIdentifier Id(int id) => new MFIdentifier(id);

        /// <summary>
        /// Wraps a single rule in a list holding one group named G. TG and TR let the same helper
        /// build the group list for any module's configuration type.
        /// </summary>
        private static List<TG> G<TG, TR>(TR rule) where TG : Fenleno.ExtensionKit.Common.Config.Common.RuleGroup<TR>, new() where TR : Rule
            => new List<TG> { new TG { Name = "G", Rules = new List<TR> { rule } } };

        /// <summary>
        /// Adds a property definition and returns its new ID. valueList is only applied to lookup
        /// and multi-select lookup types and is ignored for all others.
        /// </summary>
        private static int AddProperty(Vault vault, string name, MFDataType type, int valueList = 0)
        {
            var pd = new PropertyDefAdmin();
            pd.PropertyDef.Name = name;
            pd.PropertyDef.DataType = type;
            // Only lookups need a value list; for other data types the property is created without
            // one.
            if (type == MFDatatypeLookup || type == MFDatatypeMultiSelectLookup)
            {
                pd.PropertyDef.BasedOnValueList = true;
                pd.PropertyDef.ValueList = valueList;
            }
            return vault.PropertyDefOperations.AddPropertyDefAdmin(pd).PropertyDef.ID;
        }

        // type 0 = document (class 0), type 10 = assignment (class -100); extra: (property, type, value)
        private static ObjVerEx Create(Vault vault, int type, string title, params (int pd, MFDataType dt, object value)[] extra)
        {
            var props = new PropertyValues();
            var cls = new PropertyValue { PropertyDef = 100 };
            // Object type 0 gets class 0, and any other type gets class -100.
            cls.TypedValue.SetValue(MFDatatypeLookup, type == 0 ? 0 : -100);
            var name = new PropertyValue { PropertyDef = 0 };
            name.TypedValue.SetValue(MFDatatypeText, title);
            props.Add(-1, cls);
            props.Add(-1, name);
            // Each extra tuple becomes one appended property value of the given data type.
            foreach (var (pd, dt, value) in extra)
            {
                var pv = new PropertyValue { PropertyDef = pd };
                pv.TypedValue.SetValue(dt, value);
                props.Add(-1, pv);
            }
            return new ObjVerEx(vault, vault.ObjectOperations.CreateNewObjectEx(type, props, null, type == 0, true));
        }

        /// <summary>
        /// Resolves the object's latest version each time, because an ObjVerEx kept from earlier
        /// points at an older version once a rule or SetText has written.
        /// </summary>
        private static ObjVerEx Latest(Vault vault, ObjVerEx obj) => new ObjVerEx(vault, vault.ObjectOperations.GetLatestObjVer(obj.ObjID, false, true));

        private static string Text(Vault vault, ObjVerEx obj, int property)
        {
            // Reads the latest version, so the result reflects whatever the last rule run
            // committed.
            var props = vault.ObjectPropertyOperations.GetProperties(vault.ObjectOperations.GetLatestObjVer(obj.ObjID, false, true));
            // Returns the display value only when IndexOf reports a position above zero; otherwise
            // it returns null, which tests treat as the property being empty.
            return props.IndexOf(property) > 0 ? props.SearchForProperty(property).TypedValue.DisplayValue : null;
        }

        private static ObjVerEx SetText(Vault vault, ObjVerEx obj, int property, MFDataType type, object value)
        {
            var pv = new PropertyValue { PropertyDef = property };
            pv.TypedValue.SetValue(type, value);
            // Writes onto the latest version and wraps the version SetProperty returns. Tests
            // reassign their variable to it so that later runs see the change.
            return new ObjVerEx(vault, vault.ObjectPropertyOperations.SetProperty(Latest(vault, obj).ObjVer, pv));
        }

        // The named rule on the latest version, in the caller's transaction, as the "ExecuteAndCommit" extension method hands it over.
        private static CommittedRuleVaultModifications Commit(ITriggerBasedModule module, Vault vault, ObjVerEx obj, string rule)
        {
            // Taken from the latest version; for type 0, ID 3 at version 4 the string below
            // becomes "(0-3-4)".
            var v = Latest(vault, obj).ObjVer;
            // The null argument is the vault search result; the rule is found by name and runs in
            // the External execution context.
            return module.CommitRule(vault, $"({v.Type}-{v.ID}-{v.Version})", null, rule, ExecutionContext.External, Event);
        }

        /// <summary>
        /// Builds a mapping that writes the expanded expression into property to. With
        /// %PROPERTY_0%, a source named "Contract C" and the expression "Review of %PROPERTY_0%"
        /// give "Review of Contract C".
        /// </summary>
        private static PropertySetterWithUpdateBehavior Copy(int to, string expression) => new PropertySetterWithUpdateBehavior
        {
            Property = Id(to), Type = PropertySetterValueType.Value, AdditionalProperty = true,
            Value = new TypedValueSetter { Mode = TypedValueSettingMode.Dynamic, DynamicValue = expression }
        };

        #region Property operations

        /// <summary>
        /// Lets a test run one rule on one object through the same match-then-execute sequence,
        /// with the module disabled.
        /// </summary>
        public class CopyModule : PropertyOperationsModule
        {
            public CopyModule(Modules.PropertyOperations.Config.Configuration config, Vault vault)
                : base(null, config, Env, "OrchJobTests", vault, null) { }

            // Where the event handler goes after the licence check: match the object, then run the rule on it.
            public TriggerMatchType Run(PropertyOperationsRule rule, ObjVerEx obj)
            {
                // "tx" is passed as the transaction argument; the returned match type says whether
                // the object matched as source, target or not at all.
                var match = SourceMatches(rule, obj, "tx", Event);
                // Execution is skipped when nothing matched, so a None result leaves the vault
                // unchanged.
                if (match != TriggerMatchType.None)
                    ExecuteAndCommitLogic(obj, null, rule, match, ExecutionContext.EventHandler, Event);
                // Returned so the test can assert which side of the rule the object matched.
                return match;
            }
        }

        private static (CopyModule, PropertyOperationsRule) CopyRule(Vault vault, PropertyOperationsRule rule)
        {
            // Name and alias are both "copy". The trigger is only set to ObjectChanged when the
            // caller has not chosen one.
            rule.Name = rule.Alias = "copy"; rule.Enabled = true; rule.TriggerDropdown = rule.TriggerDropdown ?? "ObjectChanged";
            // The rule goes into a one-group, enabled configuration, and the same rule instance is
            // handed back so tests can mutate it between runs.
            var config = new Modules.PropertyOperations.Config.Configuration { Enabled = true, RuleGroups = G<PropertyOperationsRuleGroup, PropertyOperationsRule>(rule) };
            return (new CopyModule(config, vault), rule);
        }

        [Fact]
        public void PropertyOperationsCopiesToDirectAndIndirectTargetsBackFromATargetAndWithinTheObject()
        {
            var vault = new Vault("Property operations vault", "{0F0F0F0F-0000-0000-0000-000000000201}");
            // The Task lookup points at value list 10, the assignment type, and is the document's
            // direct reference to its assignment.
            int task = AddProperty(vault, "Task", MFDatatypeLookup, 10);
            int note = AddProperty(vault, "Note", MFDatatypeText);
            var assignment = Create(vault, 10, "Review");
            // The document refers to the assignment, which makes the assignment the target when
            // the reference is followed in the Direct direction.
            var doc = Create(vault, 0, "Contract A", (task, MFDatatypeLookup, assignment.ID));

            var (module, rule) = CopyRule(vault, new PropertyOperationsRule
            {
                Mode = CopyMode.FromSourceToTarget, TriggerObjConfig = new TriggerSourceObj { ObjType = Id(0) },
                TargetObj = new TargetObjectWithMappings
                {
                    FindTargets = FindTargetsType.ViaProperty, Reference = Id(task), Direction = CopyDirection.Direct,
                    Mappings = new List<PropertySetterWithUpdateBehavior> { Copy(note, "%PROPERTY_0%") }
                }
            });
            // Enabled is false, so everything below goes through CopyModule.Run.
            Assert.False(module.Enabled);   // licence gate closed

            // Renaming the document and keeping the new version is what gives the rule a name to
            // copy.
            doc = SetText(vault, doc, 0, MFDatatypeText, "Contract A (rev 2)");
            // The document matches as Source, and its new name lands in the assignment's Note.
            Assert.Equal(TriggerMatchType.Source, module.Run(rule, doc));
            Assert.Equal("Contract A (rev 2)", Text(vault, assignment, note));

            // A change on the target finds its source back through the same reference (the direction reversed).
            SetText(vault, doc, 0, MFDatatypeText, "Contract A (rev 3)");
            // The document has meanwhile been renamed to rev 3. The assignment's Note is then
            // overwritten, and that assignment version is what the rule is run on.
            var changedTarget = SetText(vault, assignment, note, MFDatatypeText, "overwritten");
            // The assignment matches as Target. The source is found back through the document's
            // Task reference, and its current name replaces "overwritten".
            Assert.Equal(TriggerMatchType.Target, module.Run(rule, changedTarget));
            Assert.Equal("Contract A (rev 3)", Text(vault, assignment, note));

            // Without TriggerOnTargetChange a target change is ignored.
            rule.TriggerOnTargetChange = false;
            // With target-side triggering off, the changed assignment matches nothing, so its Note
            // keeps the value just written.
            changedTarget = SetText(vault, assignment, note, MFDatatypeText, "kept");
            Assert.Equal(TriggerMatchType.None, module.Run(rule, changedTarget));
            Assert.Equal("kept", Text(vault, assignment, note));

            // Indirect: the target (another assignment) refers to the source (document).
            int contract = AddProperty(vault, "Contract", MFDatatypeLookup, 0);
            // The Sign assignment holds a Contract lookup pointing at the document, which is the
            // reverse of the Task reference.
            var sign = Create(vault, 10, "Sign", (contract, MFDatatypeLookup, doc.ID));
            rule.TargetObj.Reference = Id(contract);
            // Indirect: targets are the objects whose Contract property refers to the source, here
            // only Sign.
            rule.TargetObj.Direction = CopyDirection.Indirect;
            rule.TargetObj.Mappings = new List<PropertySetterWithUpdateBehavior> { Copy(note, "from %PROPERTY_0%") };
            // Refreshed so the rule sees the rev 3 name; the variable still held the rev 2
            // version.
            doc = Latest(vault, doc);
            Assert.Equal(TriggerMatchType.Source, module.Run(rule, doc));
            // Sign's Note receives the mapping's prefix plus the document's current name.
            Assert.Equal("from Contract A (rev 3)", Text(vault, sign, note));

            // OnSourceObject runs in the event handler on the object itself with the rule's own mappings.
            rule.Mode = CopyMode.OnSourceObject;
            // In this mode the rule's own Mappings apply to the document itself, and the TargetObj
            // mappings are not used.
            rule.Mappings = new List<PropertySetterWithUpdateBehavior> { Copy(note, "self %PROPERTY_0%") };
            // The execution mode follows from the copy mode; OnSourceObject gives EventHandler.
            Assert.Equal(ExecutionMode.EventHandler, rule.ExecutionMode);
            Assert.Equal(TriggerMatchType.Source, module.Run(rule, Latest(vault, doc)));
            Assert.Equal("self Contract A (rev 3)", Text(vault, doc, note));
            // Sign's Note is unchanged from before, which shows the target was not written in this
            // mode.
            Assert.Equal("from Contract A (rev 3)", Text(vault, sign, note));
        }

        #endregion

        #region Property calculations

        /// <summary>
        /// Same match-then-execute wrapper as CopyModule, for property calculation rules.
        /// </summary>
        public class CalcModule : PropertyCalculationsModule
        {
            public CalcModule(Modules.PropertyCalculations.Config.Configuration config, Vault vault)
                : base(null, config, Env, "OrchJobTests", vault, null) { }

            public TriggerMatchType Run(PropertyCalculationRule rule, ObjVerEx obj)
            {
                // The returned match type tells whether the object was a child of the rule's
                // parent or the target itself.
                var match = SourceMatches(rule, obj, "tx", Event);
                if (match != TriggerMatchType.None)
                    ExecuteAndCommitLogic(obj, null, rule, match, ExecutionContext.EventHandler, Event);
                return match;
            }
        }

        [Fact]
        public void PropertyCalculationsSumsTheChildrenIntoTheParentWhenAChildOrTheParentChanges()
        {
            var vault = new Vault("Property calculations vault", "{0F0F0F0F-0000-0000-0000-000000000311}");
            // Project is a lookup to value list 10 that each invoice uses to point at its parent.
            int parentRef = AddProperty(vault, "Project", MFDatatypeLookup, 10);
            int amount = AddProperty(vault, "Amount", MFDatatypeInteger);
            int total = AddProperty(vault, "Total", MFDatatypeInteger);
            int label = AddProperty(vault, "Label", MFDatatypeText);
            // The parent starts with Total 0, so any later value comes from a recalculation.
            var project = Create(vault, 10, "Project X", (total, MFDatatypeInteger, 0));
            var a = Create(vault, 0, "Invoice A", (parentRef, MFDatatypeLookup, project.ID), (amount, MFDatatypeInteger, 40));
            Create(vault, 0, "Invoice B", (parentRef, MFDatatypeLookup, project.ID), (amount, MFDatatypeInteger, 2));
            // This invoice has no Project reference, so its 1000 must never be counted.
            Create(vault, 0, "Other", (amount, MFDatatypeInteger, 1000));

            // ParentChildren with Sum: the Amount of every type-0 child whose Project refers to
            // the parent is added into the parent's Total.
            var rule = new PropertyCalculationRule
            {
                Name = "Total", Enabled = true, TriggerDropdown = "ObjectChanged", Mode = Mode.ParentChildren, Function = Function.Sum,
                TriggerObjConfig = new TriggerSourceObj { ObjType = Id(10) },
                ChildrenObjects = new Children { ObjType = Id(0), RelationshipMode = RelationshipMode.FromChildrenToParent, RelationshipProperty = Id(parentRef) },
                CalculationProps = new List<MFIdentifier> { Id(amount) }, CalculatedProp = Id(total)
            };
            var config = new Modules.PropertyCalculations.Config.Configuration { Enabled = true, RuleGroups = G<PropertyCalculationRuleGroup, PropertyCalculationRule>(rule) };
            var module = new CalcModule(config, vault);
            Assert.False(module.Enabled);   // licence gate closed
            // This rule's execution mode is Background, unlike the OnSourceObject copy rule above.
            Assert.Equal(ExecutionMode.Background, rule.ExecutionMode);

            // A changed child recalculates its parent.
            a = SetText(vault, a, amount, MFDatatypeInteger, 50);
            // Invoice A's Amount changed from 40 to 50, so it matches as a child. The parent's
            // Total becomes 50 + 2 = 52, and "Other" is left out.
            Assert.Equal(TriggerMatchType.Child, module.Run(rule, a));
            Assert.Equal("52", Text(vault, project, total));

            // The parent itself matches as target and is recalculated from its children.
            var changed = SetText(vault, project, total, MFDatatypeInteger, 1);
            // A hand-written Total of 1 on the parent matches as Target and is replaced by the
            // children's sum, 52.
            Assert.Equal(TriggerMatchType.Target, module.Run(rule, changed));
            Assert.Equal("52", Text(vault, project, total));

            // Run on demand (the ExecuteAndCommit extension method hands the object over as its source).
            var onDemand = SetText(vault, project, total, MFDatatypeInteger, 7);
            // Object type 10 goes first in the version string; the rule is found by its name
            // "Total" in the module's configuration.
            module.CommitRule(vault, $"(10-{onDemand.ID}-{onDemand.Version})", null, "Total", ExecutionContext.External, Event);
            // The 7 written just before is replaced by 52, the same result as the event-driven
            // runs.
            Assert.Equal("52", Text(vault, project, total));

            // Single object mode works on the object alone: Concatenate of two of its own properties.
            var single = new PropertyCalculationRule
            {
                Name = "Label", Enabled = true, TriggerDropdown = "ObjectChanged", Mode = Mode.SingleObject, Function = Function.Concatenate, Separator = " / ",
                TriggerObjConfig = new TriggerSourceObj { ObjType = Id(0) },
                CalculationProps = new List<MFIdentifier> { Id(0), Id(amount) }, CalculatedProp = Id(label)
            };
            // The single-object rule is not in the module's configuration and is run through Run
            // directly; the invoice matches as Target.
            Assert.Equal(TriggerMatchType.Target, module.Run(single, Latest(vault, a)));
            // Name and Amount are joined with the separator in the listed order: "Invoice A" + " /
            // " + "50".
            Assert.Equal("Invoice A / 50", Text(vault, a, label));
        }

        #endregion

        #region Object creator

        [Fact]
        public void ObjectCreatorMakesOneObjectPerIteratorLookupAndWritesTheReferencesBack()
        {
            var vault = new Vault("Object creator vault", "{0F0F0F0F-0000-0000-0000-000000000181}");
            // Reviewers is a multi-select lookup to type 10 and is the list the creator iterates
            // over.
            int reviewers = AddProperty(vault, "Reviewers", MFDatatypeMultiSelectLookup, 10);
            int reviewer = AddProperty(vault, "Reviewer", MFDatatypeLookup, 10);
            int index = AddProperty(vault, "Index", MFDatatypeInteger);
            int tasks = AddProperty(vault, "Tasks", MFDatatypeMultiSelectLookup, 0);
            int origin = AddProperty(vault, "Origin", MFDatatypeLookup, 0);
            var r1 = Create(vault, 10, "Alice");
            var r2 = Create(vault, 10, "Bob");
            // Both reviewers go into one multi-select value, in the order Alice then Bob.
            var lookups = new Lookups();
            lookups.Add(-1, new Lookup { Item = r1.ID, ObjectType = 10 });
            lookups.Add(-1, new Lookup { Item = r2.ID, ObjectType = 10 });
            var doc = Create(vault, 0, "Contract C", (reviewers, MFDatatypeMultiSelectLookup, lookups));

            // One new document per Reviewers item. Each gets the item in Reviewer and its position
            // in Index, and Origin points back to the source. The source's Tasks receives the
            // created objects.
            var newObject = new NewObject
            {
                CreateType = CreateType.Manual, ObjType = Id(0), Class = Id(0),
                Properties = new List<PropertySetterWithValueFrom> { new PropertySetterWithValueFrom { Property = Id(0), Type = PropertySetterValueType.Value,
                    Value = new TypedValueSetter { Mode = TypedValueSettingMode.Dynamic, DynamicValue = "Review of %PROPERTY_0%" } } },
                SourceObjectRefOnNew = new Reference { Property = Id(origin) },
                NewObjectRefOnSource = new Reference { Property = Id(tasks) },
                AdvancedSettings = new AdvancedSettings { IteratorProperty = Id(reviewers), IteratorItemProperty = Id(reviewer), IteratorIndexProperty = Id(index) }
            };
            var rule = new CreateObjectRule { Name = "Reviews", Enabled = true, NewObjects = new List<NewObject> { newObject } };
            var config = new Modules.ObjectCreator.Config.Configuration { Enabled = true, RuleGroups = G<CreateObjectRuleGroup, CreateObjectRule>(rule) };
            var module = new ObjectCreatorModule(null, config, Env, "OrchJobTests", vault, null);
            Assert.False(module.Enabled);   // licence gate closed

            // Runs the rule through CommitRule; the result lists the objects created per
            // modification.
            var result = Commit(module, vault, doc, "Reviews");
            // Collects every created object across all modifications, in the order they are
            // reported.
            var created = result.Modifications.SelectMany(m => m.CreatedObjects).Select(c => new ObjVerEx(vault, c.Type, c.ID)).ToList();
            // Two reviewers give two new objects.
            Assert.Equal(2, created.Count);
            Assert.All(created, c => Assert.Equal("Review of Contract C", Text(vault, c, 0)));
            Assert.All(created, c => Assert.Equal("Contract C", Text(vault, c, origin)));
            // Items are used in the order they appear in the Reviewers lookup.
            Assert.Equal(new[] { "Alice", "Bob" }, created.Select(c => Text(vault, c, reviewer)));
            // The iterator index counts from 1.
            Assert.Equal(new[] { "1", "2" }, created.Select(c => Text(vault, c, index)));
            // Tasks is multi-select, and its display value joins the two identical names with ";
            // ".
            Assert.Equal("Review of Contract C; Review of Contract C", Text(vault, doc, tasks));

            // Duplicate detection on the reviewer: a second run overwrites the two objects instead of creating more.
            newObject.CheckForDuplicates = true;
            // Objects of type 0 with the same Reviewer count as duplicates and are overwritten.
            newObject.DuplicateDetectionRules = new[] { new DuplicateDetectionRule { ObjType = Id(0), DuplicateBehavior = DuplicateObjectBehavior.Overwrite, UniqueProperties = new[] { Id(reviewer) } } };
            doc = SetText(vault, doc, 0, MFDatatypeText, "Contract C2");
            // After the rename, the run reports no created objects.
            Assert.Empty(Commit(module, vault, doc, "Reviews").Modifications.SelectMany(m => m.CreatedObjects));
            // The objects from the first run now carry the new name, so they were updated in
            // place.
            Assert.All(created, c => Assert.Equal("Review of Contract C2", Text(vault, c, 0)));

            // A rule without new objects stops under Stop and does nothing under Continue.
            rule.NewObjects = new List<NewObject>();
            // With no new objects and ErrorHandlingBehaviourConfig left as it is, the commit
            // returns no modification and does not throw.
            Assert.Null(Commit(module, vault, doc, "Reviews").Modifications.FirstOrDefault());
            rule.ErrorHandlingBehaviourConfig = ErrorHandlingBehaviour.Stop;
            // The same empty rule under Stop makes the commit throw.
            Assert.ThrowsAny<Exception>(() => Commit(module, vault, doc, "Reviews"));
        }

        #endregion

        #region Orchestrator

        // The orchestrated module's own OrchestrateRule stops at the closed licence gate; this one goes on below it.
        public class OrchestratedCopy : CopyModule, ITriggerBasedModule
        {
            /// <summary>
            /// Reuses CopyModule's construction; only OrchestrateRule differs.
            /// </summary>
            public OrchestratedCopy(Modules.PropertyOperations.Config.Configuration config, Vault vault) : base(config, vault) { }
            /// <summary>
            /// Because the class lists ITriggerBasedModule again, this new method takes over the
            /// interface's OrchestrateRule, so calls made through the interface land here and not
            /// in the base class.
            /// </summary>
            public new OperationResultObject OrchestrateRule(TriggerBasedRule rule, Vault vault, ObjVerEx triggerObj, ObjVerEx vaultSearchResult, ExecutionContext executionContext)
                => new OperationResultObject(ExecuteAndCommitLogic(triggerObj, vaultSearchResult, (PropertyOperationsRule)rule, TriggerMatchType.Source, executionContext, default(MFEventHandlerType)) is null
                    ? OperationResult.NotRun : OperationResult.Succeeded, null);
        }

        public class OrchModule : VAF.Orchestrator.OrchestratorModule
        {
            /// <summary>
            /// The extra modules handed in at construction, consulted before the base class's own
            /// list.
            /// </summary>
            private readonly ITriggerBasedModule[] modules;
            public OrchModule(Configuration<OrchestratedRule> config, Vault vault, params ITriggerBasedModule[] modules)
                : base(null, config, Env, "OrchJobTests", vault, null) => this.modules = modules;
            /// <summary>
            /// The given modules come first, so a rule reference is resolved against them ahead of
            /// the modules the base class supplies.
            /// </summary>
            protected override IEnumerable<ITriggerBasedModule> GetTriggerBasedOrchestratedModules() => modules.Concat(base.GetTriggerBasedOrchestratedModules());
            /// <summary>
            /// Runs one orchestrator rule on the object with no search result, in the EventHandler
            /// context, and returns the rule's success flag.
            /// </summary>
            public bool Run(OrchestratorRule<OrchestratedRule> rule, ObjVerEx obj) => ExecuteRule(obj, null, rule, ExecutionContext.EventHandler);
        }

        [Fact]
        public void OrchestratorRunsTheTrueOrFalseListOfAnotherModulesRulesByItsConditions()
        {
            var vault = new Vault("Orchestrator vault", "{0F0F0F0F-0000-0000-0000-000000000151}");
            int priority = AddProperty(vault, "Priority", MFDatatypeText);
            int note = AddProperty(vault, "Note", MFDatatypeText);
            var doc = Create(vault, 0, "Contract D", (priority, MFDatatypeText, "high"));

            // Each rule writes its text into Note on the object itself and can only be reached
            // through the orchestrator, by its alias.
            PropertyOperationsRule Orchestrated(string alias, string text) => new PropertyOperationsRule
            {
                Name = alias, Alias = alias, Enabled = true, TriggerDropdown = "Orchestrated", Mode = CopyMode.OnSourceObject,
                Mappings = new List<PropertySetterWithUpdateBehavior> { Copy(note, text) }
            };
            var copyConfig = new Modules.PropertyOperations.Config.Configuration { Enabled = true, RuleGroups = new List<PropertyOperationsRuleGroup>
                { new PropertyOperationsRuleGroup { Name = "G", Rules = new List<PropertyOperationsRule> { Orchestrated("urgent", "urgent: %PROPERTY_0%"), Orchestrated("normal", "normal") } } } };
            var copy = new OrchestratedCopy(copyConfig, vault);

            // A single condition, Priority equal to "high", picks which list of referenced rules
            // runs.
            var rule = new OrchestratorRule<OrchestratedRule>
            {
                Name = "Route", Enabled = true, TriggerDropdown = "ObjectChanged",
                Conditions = new Conditions { Basic = new List<BasicCondition> { new BasicCondition { SearchConditions = new SearchConditionsJA { new SearchConditionJA {
                    Expression = new ExpressionJA { PropertyDef = Id(priority) }, TypedValue = new TypedValueJA { DataType = MFDatatypeText, Value = "high" } } } } } },
                ExecuteWhenConditionsTrue = new List<OrchestratedRule> { new OrchestratedRule { RuleModule = "CopyProperties", CopyPropertiesRuleAlias = "urgent" } },
                ExecuteWhenConditionsFalse = new List<OrchestratedRule> { new OrchestratedRule { RuleModule = "CopyProperties", CopyPropertiesRuleAlias = "normal" } }
            };
            var config = new Configuration<OrchestratedRule> { Enabled = true, RuleGroups = G<OrchestratorRuleGroup<OrchestratedRule>, OrchestratorRule<OrchestratedRule>>(rule) };
            // The copy module is passed in so that "CopyProperties" references are resolved
            // through it.
            var orchestrator = new OrchModule(config, vault, copy);
            Assert.False(orchestrator.Enabled);   // licence gate closed

            // Priority is "high", so the true list runs "urgent", which expands %PROPERTY_0% to
            // the document's name.
            Assert.True(orchestrator.Run(rule, doc));
            Assert.Equal("urgent: Contract D", Text(vault, doc, note));

            var low = SetText(vault, doc, priority, MFDatatypeText, "low");
            // With Priority "low" the condition fails, and the false list's "normal" overwrites
            // Note.
            Assert.True(orchestrator.Run(rule, low));
            Assert.Equal("normal", Text(vault, doc, note));

            // An alias the module does not have makes the orchestration fail (and is listed by Validate).
            rule.ExecuteWhenConditionsFalse = new List<OrchestratedRule> { new OrchestratedRule { RuleModule = "CopyProperties", CopyPropertiesRuleAlias = "missing" } };
            // The false list now names an alias no rule carries; run on the latest version, where
            // Priority is still "low", the orchestration returns false.
            Assert.False(orchestrator.Run(rule, Latest(vault, doc)));
            // Validate reports at least one error-type finding for the unknown alias.
            Assert.NotEmpty(orchestrator.Validate(config).Where(f => f.Type == ValidationFindingType.Error));
        }

        // Below the licence gate too; a refusal comes back as a failed status with the validator's message, as the
        // module's own OrchestrateRule reports it.
        public class OrchestratedValidator : Modules.Validator.ValidatorModule, ITriggerBasedModule
        {
            /// <summary>
            /// Constructed like the other wrappers, with the validator's own configuration type.
            /// </summary>
            public OrchestratedValidator(Modules.Validator.Config.Configuration config, Vault vault) : base(null, config, Env, "OrchJobTests", vault, null) { }
            public new OperationResultObject OrchestrateRule(TriggerBasedRule rule, Vault vault, ObjVerEx triggerObj, ObjVerEx vaultSearchResult, ExecutionContext executionContext)
            {
                // The rule is cast to ObjectValidationRule and run as a Source match with the
                // default event type.
                try { ExecuteAndCommitLogic(triggerObj, vaultSearchResult, (Modules.Validator.Config.ObjectValidationRule)rule, TriggerMatchType.Source, executionContext, default(MFEventHandlerType)); }
                catch (Exception e) { return new OperationResultObject(OperationResult.Failed, e.Message); }
                return new OperationResultObject(OperationResult.Succeeded, null);
            }
        }

        [Fact]
        public void AnOrchestratedValidatorsRefusalReachesTheCallerUnderContinue()
        {
            var vault = new Vault("Orchestrated validator vault", "{0F0F0F0F-0000-0000-0000-000000000152}");
            int approval = AddProperty(vault, "Approval", MFDatatypeText);
            // Approval starts as "draft", so the validator's condition cannot be met.
            var doc = Create(vault, 0, "Contract V", (approval, MFDatatypeText, "draft"));
            // One validation condition: the source's Approval must equal the static text
            // "approved", and All conditions must hold.
            var check = new Modules.Validator.Config.ObjectValidationRule
            {
                Name = "Approved", Alias = "approved", Enabled = true, TriggerDropdown = "Orchestrated",
                MatchType = Modules.Validator.Config.PropertyValidationRulesMatchType.All,
                PropertyValidationRules = new List<Modules.Validator.Config.PropertyValidationRule> { new Modules.Validator.Config.PropertyValidationRule
                {
                    Name = "Approved", Enabled = true, ValueFrom = ValueFromExt.Source,
                    PropertyCondition = new PropertyConditionExt { Property = Id(approval), Value = new TypedValueSetter { Mode = TypedValueSettingMode.StaticValue,
                        TypedValue = new TypedValueJA { DataType = MFDatatypeText, Value = "approved" } } }
                } }
            };
            var validator = new OrchestratedValidator(new Modules.Validator.Config.Configuration { Enabled = true,
                RuleGroups = G<Modules.Validator.Config.ObjectValidationRuleGroup, Modules.Validator.Config.ObjectValidationRule>(check) }, vault);
            // The rule has no Conditions, yet the test expects its true list to run the validator
            // rule "approved", with OnError set to Continue.
            var rule = new OrchestratorRule<OrchestratedRule>
            {
                Name = "Gate", Enabled = true, TriggerDropdown = "ObjectChanged",
                ExecuteWhenConditionsTrue = new List<OrchestratedRule> { new OrchestratedRule { RuleModule = "Validator", ValidatorRuleAlias = "approved", OnError = ErrorHandlingBehaviour.Continue } }
            };
            var orchestrator = new OrchModule(new Configuration<OrchestratedRule> { Enabled = true,
                RuleGroups = G<OrchestratorRuleGroup<OrchestratedRule>, OrchestratorRule<OrchestratedRule>>(rule) }, vault, validator);

            // Despite Continue, the failed validation comes back to the caller as a
            // ValidationException.
            var ex = Assert.Throws<Modules.Orchestrator.ValidationException>(() => orchestrator.Run(rule, doc));
            // The exception message carries the validator's own text naming the failed condition.
            Assert.Contains("Condition 'Approved' is not satisfied.", ex.Message);
        }

        #endregion

        #region Versioning

        [Fact]
        public void VersioningIncrementsATwoPartVersionAndStartsAnEmptySimpleVersionAtItsDefault()
        {
            var vault = new Vault("Versioning vault", "{0F0F0F0F-0000-0000-0000-000000000321}");
            int version = AddProperty(vault, "Version", MFDatatypeText);
            int revision = AddProperty(vault, "Revision", MFDatatypeInteger);
            // Version starts at "1.3"; Revision is left empty.
            var doc = Create(vault, 0, "Spec", (version, MFDatatypeText, "1.3"));

            // Two actions in order: increment the minor part of the two-part Version, then
            // increment the simple Revision, whose default is 5.
            var rule = new VersioningRule
            {
                Name = "Bump", Enabled = true,
                Actions = new List<VersioningActionConfig>
                {
                    new VersioningActionConfig { Type = VersioningActionType.IncrementVersion, IncrementVersionAction = new IncrementVersionActionConfig
                        { VersionType = NumberingType.TwoPart, TwoPartVersionProperty = Id(version), TwoPartVersionPart = TwoPartNumberPart.Minor } },
                    new VersioningActionConfig { Type = VersioningActionType.IncrementVersion, IncrementVersionAction = new IncrementVersionActionConfig
                        { VersionType = NumberingType.Simple, SimpleVersionProperty = Id(revision), DefaultSimpleValue = 5 } }
                }
            };
            var config = new Modules.Versioning.Config.Configuration { Enabled = true, RuleGroups = G<VersioningRuleGroup, VersioningRule>(rule) };
            var module = new VersioningModule(null, config, Env, "OrchJobTests", vault, null);
            Assert.False(module.Enabled);   // licence gate closed

            // First run: minor 3 + 1 gives "1.4", and the empty Revision starts at its default of
            // 5.
            Assert.NotNull(Commit(module, vault, doc, "Bump"));
            Assert.Equal("1.4", Text(vault, doc, version));
            Assert.Equal("5", Text(vault, doc, revision));

            Commit(module, vault, doc, "Bump");
            // Second run: "1.4" becomes "1.5", and 5 becomes 6, since the value is no longer
            // empty.
            Assert.Equal("1.5", Text(vault, doc, version));
            Assert.Equal("6", Text(vault, doc, revision));

            // An action without a type stops the rule before anything is written.
            rule.Actions = new List<VersioningActionConfig> { new VersioningActionConfig() };
            // The run throws.
            Assert.ThrowsAny<Exception>(() => Commit(module, vault, doc, "Bump"));
            // Version keeps the value from the previous run, so nothing from this run was written.
            Assert.Equal("1.5", Text(vault, doc, version));
        }

        [Fact]
        public void VersioningSecondActionOnTheSameVersionTakesTheFirstActionsResult()
        {
            var vault = new Vault("Versioning vault", "{0F0F0F0F-0000-0000-0000-000000000323}");
            int revision = AddProperty(vault, "Revision", MFDatatypeInteger);
            // Revision starts at 1.
            var doc = Create(vault, 0, "Spec", (revision, MFDatatypeInteger, 1));

            // Both actions target the same simple Revision property.
            IncrementVersionActionConfig Increment() => new IncrementVersionActionConfig { VersionType = NumberingType.Simple, SimpleVersionProperty = Id(revision) };
            var rule = new VersioningRule
            {
                Name = "Twice", Enabled = true,
                Actions = new List<VersioningActionConfig>
                {
                    new VersioningActionConfig { Type = VersioningActionType.IncrementVersion, IncrementVersionAction = Increment() },
                    new VersioningActionConfig { Type = VersioningActionType.IncrementVersion, IncrementVersionAction = Increment() }
                }
            };
            var module = new VersioningModule(null, new Modules.Versioning.Config.Configuration { Enabled = true, RuleGroups = G<VersioningRuleGroup, VersioningRule>(rule) }, Env, "OrchJobTests", vault, null);

            // The second increment starts from the first one's 2, not from the stored 1.
            Commit(module, vault, doc, "Twice");
            // Two increments from 1: the first gives 2, and the second gives 3 because it works on
            // that result.
            Assert.Equal("3", Text(vault, doc, revision));
        }

        [Fact]
        public void VersioningSnapshotCopiesTheObjectIntoItsLinkedCollectionAndClearsTheListedProperties()
        {
            var vault = new Vault("Snapshot vault", "{0F0F0F0F-0000-0000-0000-000000000322}");
            // Versions is a lookup to type 9, which is also the type the snapshot collection is
            // created as.
            int versions = AddProperty(vault, "Versions", MFDatatypeLookup, 9);
            int note = AddProperty(vault, "Note", MFDatatypeText);
            var doc = Create(vault, 0, "Spec", (note, MFDatatypeText, "draft notes"));
            // Collection and snapshot names expand %PROPERTY_0% from the source. Note is listed in
            // RemoveFromSource, so it is cleared on the source after the snapshot.
            var snapshot = new ObjectSnapshotActionConfig
            {
                SnapshotsCollection = new SnapshotsCollection { Type = Id(9), Class = Id(0), Name = "Versions of %PROPERTY_0%" },
                SnapshotObject = new SnapshotObject { Type = Id(0), Class = Id(0), Name = "%PROPERTY_0% (snapshot)" },
                SourceObject = new SourceObject { CollectionRef = Id(versions), RemoveFromSource = new List<MFIdentifier> { Id(note) } }
            };
            var rule = new VersioningRule { Name = "Snap", Enabled = true, Actions = new List<VersioningActionConfig> { new VersioningActionConfig { Type = VersioningActionType.ObjectSnapshot, ObjectSnapshotAction = snapshot } } };
            var module = new VersioningModule(null, new Modules.Versioning.Config.Configuration { Enabled = true, RuleGroups = G<VersioningRuleGroup, VersioningRule>(rule) }, Env, "OrchJobTests", vault, null);

            Commit(module, vault, doc, "Snap");
            // The source's Versions reference now shows the new collection, named "Versions of
            // Spec".
            Assert.Equal("Versions of Spec", Text(vault, doc, versions));
            // Note is gone or empty on the source; Text gives null for an absent property.
            Assert.True(string.IsNullOrEmpty(Text(vault, doc, note)));
            // Follows the source's Versions reference to the collection's version.
            var collection = new ObjVerEx(vault, Latest(vault, doc).GetDirectReference(Id(versions)).ObjVer);
            // The collection's built-in member documents property lists the one snapshot, named
            // from the source.
            Assert.Equal("Spec (snapshot)", Text(vault, collection, (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefCollectionMemberDocuments));

            // A second snapshot goes into the same collection.
            Commit(module, vault, doc, "Snap");
            // The second snapshot is added to the same collection, so its members' display value
            // joins two identical names with "; ".
            Assert.Equal("Spec (snapshot); Spec (snapshot)", Text(vault, collection, (int)MFBuiltInPropertyDef.MFBuiltInPropertyDefCollectionMemberDocuments));
        }

        #endregion
    }
}
