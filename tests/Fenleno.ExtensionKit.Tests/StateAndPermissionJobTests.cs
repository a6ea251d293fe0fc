/*
 * Runs the auto-state-transition and extended-permissions module jobs against in-memory vaults,
 * calling ExecuteRules and CommitRule directly. StateVault builds a vault with two users and a
 * three-state workflow in which only Review has an assignee (alice) and the only transition goes
 * from Review to Approved. CreateInReview adds a document in a chosen state as a chosen user, and
 * StateModule wraps a single rule for that transition in a module. The permission tests reuse the
 * same vault builder and apply rules built by Grant. They then read back each user's read
 * permission on the latest version through ReadOf.
 */
using System.Collections.Generic;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Xunit;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Modules.AutoStateTransition;
using Fenleno.ExtensionKit.Modules.AutoStateTransition.AutoStateTransitionConditions;
using Fenleno.ExtensionKit.Modules.AutoStateTransition.Rules;
using Fenleno.ExtensionKit.Modules.ExtendedPermissions;
using Fenleno.ExtensionKit.Modules.ExtendedPermissions.Config;
using Fenleno.ExtensionKit.Modules.ExtendedPermissions.Config.Permissions;
using ExecutionContext = Fenleno.ExtensionKit.Common.ExecutionContext;
using PermissionsConfiguration = Fenleno.ExtensionKit.Modules.ExtendedPermissions.Config.Configuration;
using AutoStateConfiguration = Fenleno.ExtensionKit.Modules.AutoStateTransition.Config.Configuration;

namespace Fenleno.ExtensionKit.Tests
{
    // Fenleno.ExtensionKit.Modules.AutoStateTransition (and Fenleno.ExtensionKit.Modules.ExtendedPermissions): module jobs run on in-memory vault objects behind the closed licence gate, entered where the
    // module's own execution path starts (ExecuteRules), which does not look at the module status.
    public class StateAndPermissionJobTests
    {
        #region Auto state transition

        /// <summary>
        /// State and transition IDs given to the workflow admin objects. The assertions compare
        /// object states against these same values.
        /// </summary>
        private const int Draft = 501, Review = 502, Approved = 503, ToApproved = 601;

        /// <summary>
        /// Every test passes its own vault name and GUID, so each test works on a new vault with
        /// new users and a new workflow.
        /// </summary>
        private static (Vault vault, int workflow, int alice, int bob) StateVault(string name, string guid)
        {
            var vault = new Vault(name, guid);
            // These returned account IDs are what the Review assignment and the login switches in
            // CreateInReview refer to.
            int alice = vault.UserOperations.AddUserAccount(new UserAccount { LoginName = "alice" }).ID;
            int bob = vault.UserOperations.AddUserAccount(new UserAccount { LoginName = "bob" }).ID;
            var wf = new WorkflowAdmin();
            wf.Workflow.Name = "Approval";
            // Index -1 appends the state to the collection.
            wf.States.Add(-1, new StateAdmin { ID = Draft, Name = "Draft" });
            // Review is the only state with an assignment, and alice is its only assignee. The
            // tests therefore expect a move when alice created the object or set its state, and
            // none for bob.
            var review = new StateAdmin { ID = Review, Name = "Review", ActionAssignToUser = true };
            review.ActionAssignToUserDefinition.AssignedTo.Add(-1, new UserOrUserGroupIDEx { UserOrGroupID = alice });
            wf.States.Add(-1, review);
            wf.States.Add(-1, new StateAdmin { ID = Approved, Name = "Approved" });
            // This is the only transition, and it leaves Review, so Draft and Approved have no
            // outgoing transition.
            wf.StateTransitions.Add(-1, new StateTransition { ID = ToApproved, Name = "Approve", FromState = Review, ToState = Approved });
            // The vault assigns the workflow ID, which is read back from the returned admin
            // object.
            int workflow = vault.WorkflowOperations.AddWorkflowAdmin(wf).Workflow.ID;
            return (vault, workflow, alice, bob);
        }

        /// <summary>
        /// Defaults to Review. The creator is made the logged-in user, so the same user both
        /// creates the object and sets its first state.
        /// </summary>
        private static ObjVerEx CreateInReview(Vault vault, int workflow, int creator, int inState = Review)
        {
            // Set before creating so that the vault records this user as the creator.
            vault.CurrentLoggedInUserID = creator;
            var props = new PropertyValues();
            var cls = new PropertyValue { PropertyDef = 100 };
            cls.TypedValue.SetValue(MFDataType.MFDatatypeLookup, 0);
            var name = new PropertyValue { PropertyDef = 0 };
            name.TypedValue.SetValue(MFDataType.MFDatatypeText, "Spec");
            var wf = new PropertyValue { PropertyDef = 38 };
            wf.TypedValue.SetValue(MFDataType.MFDatatypeLookup, workflow);
            // Property 39 receives inState, and this is what the object later reports as its
            // State, as the Review and Draft assertions rely on.
            var state = new PropertyValue { PropertyDef = 39 };
            state.TypedValue.SetValue(MFDataType.MFDatatypeLookup, inState);
            props.Add(-1, cls);
            props.Add(-1, name);
            props.Add(-1, wf);
            props.Add(-1, state);
            // The object is created checked in, so the returned version is 1, which the
            // unassigned-user test checks stays unchanged.
            return new ObjVerEx(vault, vault.ObjectOperations.CreateNewObjectEx(0, props, null, true, true));
        }

        /// <summary>
        /// Builds one enabled rule, limited to the given workflow, that may take ToApproved when
        /// the condition holds, plus a module whose configuration holds only that rule. The rule
        /// array is returned as well because ExecuteRules is given the rules to run.
        /// </summary>
        private static (AutoStateTransitionModule module, AutoStateTransitionRule[] rules) StateModule(Vault vault, int workflow, AutoStateTransitionConditions condition)
        {
            var rule = new AutoStateTransitionRule
            {
                Name = "MoveOn", Enabled = true, WorkflowFilter = WorkflowFilter.SelectedWorkflows, AutoStateTransitionCondition = condition,
                WorkflowAutoStateTransitions = new List<WfAutoStateTransitions>
                {
                    new WfAutoStateTransitions { Workflow = new MFIdentifier(workflow), AutomaticStateTransitions = new List<MFIdentifier> { new MFIdentifier(ToApproved) } }
                }
            };
            var config = new AutoStateConfiguration
            {
                Enabled = true,
                RuleGroups = new List<AutoStateRuleGroup<AutoStateTransitionRule>> { new AutoStateRuleGroup<AutoStateTransitionRule> { Name = "G", Rules = new List<AutoStateTransitionRule> { rule } } }
            };
            // The module is bound to the same vault the job later runs on.
            var module = new AutoStateTransitionModule(null, config, new EnvironmentsConfiguration(), "StateAndPermissionJobTests", vault, null);
            return (module, new[] { rule });
        }


        [Theory]
        [InlineData(AutoStateTransitionConditions.CreatedByAssignedUser)]
        [InlineData(AutoStateTransitionConditions.LastStateChangedByAssignedUser)]
        public void AssignedCreatorOrStateChangerMovesTheObjectOn(AutoStateTransitionConditions condition)
        {
            var (vault, workflow, alice, _) = StateVault("Auto state vault", "{0F0F0F0F-0000-0000-0000-000000000121}");
            // alice creates the document directly in Review, so she is both its creator and the
            // user who last set its state, and either condition holds.
            var doc = CreateInReview(vault, workflow, alice);
            var (module, rules) = StateModule(vault, workflow, condition);
            Assert.False(module.Enabled);   // licence gate closed

            // A true result reports that a transition was taken.
            Assert.True(module.ExecuteRules(rules, doc, vault));
            var moved = new ObjVerEx(vault, vault.ObjectOperations.GetLatestObjVer(doc.ObjID, false, true));
            Assert.Equal(Approved, moved.State);
            // The transition wrote a new version on top of version 1 from creation.
            Assert.True(moved.ObjVer.Version > 1);

            // In the new state no transition leaves, so the job stops there.
            Assert.False(module.ExecuteRules(rules, moved, vault));
            // The latest version is still in Approved, so the refused second run changed nothing.
            Assert.Equal(Approved, new ObjVerEx(vault, vault.ObjectOperations.GetLatestObjVer(doc.ObjID, false, true)).State);
        }

        [Theory]
        [InlineData(AutoStateTransitionConditions.CreatedByAssignedUser)]
        [InlineData(AutoStateTransitionConditions.LastStateChangedByAssignedUser)]
        public void UnassignedCreatorOrStateChangerLeavesTheObjectInItsState(AutoStateTransitionConditions condition)
        {
            var (vault, workflow, _, bob) = StateVault("Auto state vault 2", "{0F0F0F0F-0000-0000-0000-000000000122}");
            // bob both created the document and set its Review state, and bob is not assigned to
            // Review, so neither condition holds.
            var doc = CreateInReview(vault, workflow, bob);
            var (module, rules) = StateModule(vault, workflow, condition);

            Assert.False(module.ExecuteRules(rules, doc, vault));
            var same = new ObjVerEx(vault, vault.ObjectOperations.GetLatestObjVer(doc.ObjID, false, true));
            Assert.Equal(Review, same.State);
            // Version 1 shows that the refused job wrote no version at all.
            Assert.Equal(1, same.ObjVer.Version);
        }

        [Fact]
        public void StateChangedByAssignedUserAfterUnassignedCreatorMovesTheObjectOn()
        {
            var (vault, workflow, alice, bob) = StateVault("Auto state vault 3", "{0F0F0F0F-0000-0000-0000-000000000123}");
            // bob creates the document in Draft and alice then moves it to Review, so the creator
            // and the last state changer are different users.
            var doc = CreateInReview(vault, workflow, bob, Draft);
            vault.CurrentLoggedInUserID = alice;
            var state = new PropertyValue { PropertyDef = 39 };
            state.TypedValue.SetValue(MFDataType.MFDatatypeLookup, Review);
            // SetProperty, running as alice, writes a new version whose state change is attributed
            // to alice, and VersionData is that version.
            var reviewed = new ObjVerEx(vault, vault.ObjectPropertyOperations.SetProperty(doc.ObjVer, state).VersionData);

            var (byCreator, creatorRules) = StateModule(vault, workflow, AutoStateTransitionConditions.CreatedByAssignedUser);
            // The creator condition looks at bob and refuses the transition.
            Assert.False(byCreator.ExecuteRules(creatorRules, reviewed, vault));
            // A second module with the other condition runs against the same reviewed version.
            var (module, rules) = StateModule(vault, workflow, AutoStateTransitionConditions.LastStateChangedByAssignedUser);
            Assert.True(module.ExecuteRules(rules, reviewed, vault));
            Assert.Equal(Approved, new ObjVerEx(vault, vault.ObjectOperations.GetLatestObjVer(doc.ObjID, false, true)).State);
        }

        #endregion
    
        #region Extended permissions

        /// <summary>
        /// Returns the user's read permission from the custom ACL component of the latest version.
        /// It returns NotSet when that component has no entry for the ID as a user, as opposed to a
        /// group.
        /// </summary>
        private static MFPermission ReadOf(Vault vault, ObjVerEx obj, int user)
        {
            // Always reads the latest version, because each committed rule may have written a new
            // one.
            var latest = vault.ObjectOperations.GetLatestObjVer(obj.ObjID, false, true);
            var entries = vault.ObjectOperations.GetObjectPermissions(latest).AccessControlList.CustomComponent.AccessControlEntries;
            var key = new AccessControlEntryKey();
            // Passing false marks the key as a user rather than a group, matching the check in
            // HasKey.
            key.SetUserOrGroupID(user, false);
            // HasKey is checked before At, so At is only reached for a user entry that exists.
            return entries.GetKeys().Count == 0 || !HasKey(entries, user) ? MFPermission.MFPermissionNotSet : entries.At(key).ReadPermission;
        }

        private static bool HasKey(AccessControlEntryContainer entries, int user)
        {
            // Group entries that happen to carry the same ID are ignored.
            foreach (AccessControlEntryKey k in entries.GetKeys()) if (k.UserOrGroupID == user && !k.IsGroup) return true;
            return false;
        }

        /// <summary>
        /// Builds an enabled rule with one permission set. That set allows read and denies edit for
        /// a single user on the source object's latest version, and it merges with existing entries
        /// according to the given mode.
        /// </summary>
        private static ExtendedPermissionsRule Grant(string name, PermissionSetMode mode, int user) => new ExtendedPermissionsRule
        {
            Name = name, Enabled = true,
            PermissionsSet = new List<PermissionSet>
            {
                new PermissionSet
                {
                    SetPermissionsOn = ValueFromExt.Source, SetPermissionMode = mode, SetPermissionVersion = PermissionSetVersion.LatestObjVersion,
                    UserSource = Fenleno.ExtensionKit.Common.Config.UserSource.User, User = new MFIdentifier(user),
                    ReadPermission = MFPermission.MFPermissionAllow, EditPermission = MFPermission.MFPermissionDeny
                }
            }
        };

        [Theory]
        [InlineData(PermissionSetMode.Append)]
        [InlineData(PermissionSetMode.Overwrite)]
        public void AclChangeOnTheSourceShowsOnItsPermissions(PermissionSetMode mode)
        {
            var (vault, workflow, alice, bob) = StateVault("Permissions vault", "{0F0F0F0F-0000-0000-0000-000000000241}");
            // The document is created by user 1, not by alice or bob, so neither of them has an
            // entry yet, as the next line confirms for alice.
            var doc = CreateInReview(vault, workflow, 1);
            Assert.Equal(MFPermission.MFPermissionNotSet, ReadOf(vault, doc, alice));

            // GrantBob always appends, and only GrantAlice uses the mode under test.
            var grantBob = Grant("GrantBob", PermissionSetMode.Append, bob);
            var grantAlice = Grant("GrantAlice", mode, alice);
            var config = new PermissionsConfiguration
            {
                Enabled = true,
                RuleGroups = new List<ExtendedPermissionsRuleGroup> { new ExtendedPermissionsRuleGroup { Name = "G", Rules = new List<ExtendedPermissionsRule> { grantBob, grantAlice } } }
            };
            var module = new ExtendedPermissionsModule(null, config, new EnvironmentsConfiguration(), "StateAndPermissionJobTests", vault, null);
            Assert.False(module.Enabled);   // licence gate closed

            // The object is named by a "(type-id-version)" string built from its version, and the
            // rule is passed by its configured name.
            module.CommitRule(vault, $"({doc.ObjVer.Type}-{doc.ObjVer.ID}-{doc.ObjVer.Version})", null, "GrantBob",
                ExecutionContext.External, MFEventHandlerType.MFEventHandlerAfterCheckInChangesFinalize);
            Assert.Equal(MFPermission.MFPermissionAllow, ReadOf(vault, doc, bob));
            // GrantBob may have written a new version, so the second commit names the latest
            // version instead of doc.ObjVer.
            var latest = vault.ObjectOperations.GetLatestObjVer(doc.ObjID, false, true);
            module.CommitRule(vault, $"({latest.Type}-{latest.ID}-{latest.Version})", null, "GrantAlice",
                ExecutionContext.External, MFEventHandlerType.MFEventHandlerAfterCheckInChangesFinalize);

            // Append keeps the entries already there; Overwrite starts from a fresh list.
            Assert.Equal(mode == PermissionSetMode.Append ? MFPermission.MFPermissionAllow : MFPermission.MFPermissionNotSet, ReadOf(vault, doc, bob));
            // alice ends up allowed in both modes.
            Assert.Equal(MFPermission.MFPermissionAllow, ReadOf(vault, doc, alice));
        }

        [Fact]
        public void RemovalFromPreviousVersionsKeepsAnEarlierSetsGrantOnTheLatestVersion()
        {
            var (vault, workflow, alice, bob) = StateVault("Permissions vault 2", "{0F0F0F0F-0000-0000-0000-000000000242}");
            // CreateInReview is used here only to obtain a document, and its workflow plays no
            // part in these assertions.
            var doc = CreateInReview(vault, workflow, 1);

            // One rule: grant alice on the latest version, then take bob off the previous versions.
            var rule = Grant("GrantAliceRemoveBob", PermissionSetMode.Append, alice);
            var removeBob = new PermissionSet
            {
                SetPermissionsOn = ValueFromExt.Source, SetPermissionMode = PermissionSetMode.Delete, SetPermissionVersion = PermissionSetVersion.AllPreviousObjVersion,
                UserSource = Fenleno.ExtensionKit.Common.Config.UserSource.User, User = new MFIdentifier(bob)
            };
            // Copies the single set that Grant made and adds removeBob after it, so both sets run
            // in that order within one rule.
            rule.PermissionsSet = new List<PermissionSet>(rule.PermissionsSet) { removeBob };
            var config = new PermissionsConfiguration
            {
                Enabled = true,
                RuleGroups = new List<ExtendedPermissionsRuleGroup> { new ExtendedPermissionsRuleGroup { Name = "G", Rules = new List<ExtendedPermissionsRule> { rule } } }
            };
            var module = new ExtendedPermissionsModule(null, config, new EnvironmentsConfiguration(), "StateAndPermissionJobTests", vault, null);

            module.CommitRule(vault, $"({doc.ObjVer.Type}-{doc.ObjVer.ID}-{doc.ObjVer.Version})", null, "GrantAliceRemoveBob",
                ExecutionContext.External, MFEventHandlerType.MFEventHandlerAfterCheckInChangesFinalize);
            // The Delete set works on previous versions only, so alice's grant on the latest
            // version survives it.
            Assert.Equal(MFPermission.MFPermissionAllow, ReadOf(vault, doc, alice));
        }

        [Theory]
        [InlineData(PermissionSetMode.Append)]
        [InlineData(PermissionSetMode.Overwrite)]
        public void GrantOnPreviousVersionsKeepsAnEarlierSetsGrantOnTheLatestVersion(PermissionSetMode mode)
        {
            var (vault, workflow, alice, bob) = StateVault("Permissions vault 3", "{0F0F0F0F-0000-0000-0000-000000000243}");
            var doc = CreateInReview(vault, workflow, 1);

            // One rule: grant alice on the latest version, then grant bob on the previous versions.
            var rule = Grant("GrantAliceThenBob", PermissionSetMode.Append, alice);
            // Grants bob the same read/edit pair as alice's set, but on all previous versions and
            // with the mode under test.
            var grantBob = new PermissionSet
            {
                SetPermissionsOn = ValueFromExt.Source, SetPermissionMode = mode, SetPermissionVersion = PermissionSetVersion.AllPreviousObjVersion,
                UserSource = Fenleno.ExtensionKit.Common.Config.UserSource.User, User = new MFIdentifier(bob),
                ReadPermission = MFPermission.MFPermissionAllow, EditPermission = MFPermission.MFPermissionDeny
            };
            rule.PermissionsSet = new List<PermissionSet>(rule.PermissionsSet) { grantBob };
            var config = new PermissionsConfiguration
            {
                Enabled = true,
                RuleGroups = new List<ExtendedPermissionsRuleGroup> { new ExtendedPermissionsRuleGroup { Name = "G", Rules = new List<ExtendedPermissionsRule> { rule } } }
            };
            var module = new ExtendedPermissionsModule(null, config, new EnvironmentsConfiguration(), "StateAndPermissionJobTests", vault, null);

            module.CommitRule(vault, $"({doc.ObjVer.Type}-{doc.ObjVer.ID}-{doc.ObjVer.Version})", null, "GrantAliceThenBob",
                ExecutionContext.External, MFEventHandlerType.MFEventHandlerAfterCheckInChangesFinalize);
            Assert.Equal(MFPermission.MFPermissionAllow, ReadOf(vault, doc, alice));
            // bob's grant on previous versions does not reach the latest version, so he stays
            // NotSet there whether the set appends or overwrites.
            Assert.Equal(MFPermission.MFPermissionNotSet, ReadOf(vault, doc, bob));
        }

        #endregion
}
}
