/*
 * Builds a small in-memory vault for each test, adds a property definition and documents through
 * the helpers, then drives the validator and auto-numbering modules directly on those objects. No
 * state is shared between tests, but within a test the order of calls matters because one rule
 * object and one stored counter are reused across calls. The validator tests either hook the
 * vault's before-check-in event, so a failed rule aborts CheckIn, or call CommitRule directly with
 * an object version string. The auto-numbering tests call CalculateAndSaveProperties and read the
 * results back with Text and from named value storage.
 */
using System;
using System.Collections.Generic;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.JsonAdaptor;
using MFilesAPI;
using Xunit;
using Fenleno.ExtensionKit.Common.Config.AutoNumbering.NumberingTypes;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Conditions;
using Fenleno.ExtensionKit.Common.Config.Common.Numbering;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.NamedValueStorage;
using Fenleno.ExtensionKit.Common.Numbering;
using Fenleno.ExtensionKit.Modules.AutoNumberingProperties;
using Fenleno.ExtensionKit.Modules.AutoNumberingProperties.Config;
using Fenleno.ExtensionKit.Modules.Validator;
using Fenleno.ExtensionKit.Modules.Validator.Config;
using Fenleno.ExtensionKit.Modules.Validator.Exceptions;
using ExecutionContext = Fenleno.ExtensionKit.Common.ExecutionContext;
using ValidatorConfiguration = Fenleno.ExtensionKit.Modules.Validator.Config.Configuration;
using AutoNumberingConfiguration = Fenleno.ExtensionKit.Modules.AutoNumberingProperties.Config.Configuration;

namespace Fenleno.ExtensionKit.Tests
{
    // Fenleno.ExtensionKit.Modules.Validator and Fenleno.ExtensionKit.Modules.AutoNumberingProperties: module jobs run on in-memory vault objects. The licence stand-in refuses, so the modules
    // stay Unavailable; the tests go in at the module's own step right after its Enabled check (RuleStep:
    // ExecuteAndCommitLogic for the validator, CalculateAndSaveProperties for auto numbering).
    public class ModuleJobTests
    {
        /// <summary>
        /// Registers a new property definition and returns the ID the vault assigned to it; the
        /// tests pass this ID to rules and to CreateDocument, so no property number is hard-coded.
        /// </summary>
        private static int AddProperty(Vault vault, string name, MFDataType type)
        {
            var pd = new PropertyDefAdmin();
            pd.PropertyDef.Name = name;
            pd.PropertyDef.DataType = type;
            return vault.PropertyDefOperations.AddPropertyDefAdmin(pd).PropertyDef.ID;
        }

        /// <summary>
        /// Creates a document of object type 0 with three properties: class (property 100) set to
        /// class 0, property 0 set to title, and the extra property set to value. When value is
        /// null, the extra property gets an empty value of the given type instead, which is how the
        /// auto-numbering tests get unnumbered properties.
        /// </summary>
        private static ObjVerEx CreateDocument(Vault vault, string title, int property, MFDataType type, object value)
        {
            var props = new PropertyValues();
            var cls = new PropertyValue { PropertyDef = 100 };
            cls.TypedValue.SetValue(MFDataType.MFDatatypeLookup, 0);
            var name = new PropertyValue { PropertyDef = 0 };
            name.TypedValue.SetValue(MFDataType.MFDatatypeText, title);
            var extra = new PropertyValue { PropertyDef = property };
            // A null value is stored as an empty value of the given type rather than left out, so
            // the property still exists on the object.
            if (value == null) extra.TypedValue.SetValueToNULL(type);
            else extra.TypedValue.SetValue(type, value);
            props.Add(-1, cls);
            props.Add(-1, name);
            props.Add(-1, extra);
            // The last argument checks the object in at creation, so it starts at version 1, which
            // the check-in test relies on.
            return new ObjVerEx(vault, vault.ObjectOperations.CreateNewObjectEx(0, props, null, true, true));
        }

        /// <summary>
        /// Reads the latest version's properties and returns the display text of the given
        /// property, or null when IndexOf gives no position above 0.
        /// </summary>
        private static string Text(Vault vault, ObjID id, int property)
        {
            var props = vault.ObjectPropertyOperations.GetProperties(vault.ObjectOperations.GetLatestObjVer(id, false, true));
            return props.IndexOf(property) > 0 ? props.SearchForProperty(property).TypedValue.DisplayValue : null;
        }

        /// <summary>
        /// Formats an object version as (type-id-version), the form CommitRule takes as its object
        /// argument; type 0, ID 1, version 1 gives (0-1-1).
        /// </summary>
        private static string ObjVerString(ObjVerEx obj) => $"({obj.ObjVer.Type}-{obj.ObjVer.ID}-{obj.ObjVer.Version})";

        #region Validator

        /// <summary>
        /// Builds an enabled property rule whose condition holds when the given property equals
        /// expected as text; a failure message quotes its name, as in "Condition 'Approved' is not
        /// satisfied."
        /// </summary>
        private static PropertyValidationRule TextEquals(string name, int property, string expected) => new PropertyValidationRule
        {
            Name = name,
            Enabled = true,
            ValueFrom = ValueFromExt.Source,
            PropertyCondition = new PropertyConditionExt
            {
                Property = new MFIdentifier(property),
                Value = new TypedValueSetter
                {
                    Mode = TypedValueSettingMode.StaticValue,
                    TypedValue = new TypedValueJA { DataType = MFDataType.MFDatatypeText, Value = expected }
                }
            }
        };

        /// <summary>
        /// Wraps the single object rule in one group named G and builds the module around it with
        /// null first and last constructor arguments and an empty environments configuration; the
        /// tests then call CommitRule with that rule's name.
        /// </summary>
        private static ValidatorModule Validator(Vault vault, ObjectValidationRule rule)
        {
            var config = new ValidatorConfiguration
            {
                Enabled = true,
                RuleGroups = new List<ObjectValidationRuleGroup> { new ObjectValidationRuleGroup { Name = "G", Rules = new List<ObjectValidationRule> { rule } } }
            };
            return new ValidatorModule(null, config, new EnvironmentsConfiguration(), "ModuleJobTests", vault, null);
        }

        /// <summary>
        /// While Approval holds "draft" the rule fails, so CheckIn throws and the vault keeps
        /// version 1; after Approval is set to "approved" on the same checked-out version, CheckIn
        /// succeeds and the new title is stored.
        /// </summary>
        [Fact]
        public void FailedPropertyConditionBlocksTheCheckInWithTheCollectedErrors()
        {
            var vault = new Vault("Validator test vault", "{0F0F0F0F-0000-0000-0000-000000000091}");
            int approval = AddProperty(vault, "Approval", MFDataType.MFDatatypeText);
            var doc = CreateDocument(vault, "Contract", approval, MFDataType.MFDatatypeText, "draft");

            var rule = new ObjectValidationRule
            {
                Name = "MustBeApproved", Enabled = true, MatchType = PropertyValidationRulesMatchType.All,
                PropertyValidationRules = new List<PropertyValidationRule> { TextEquals("Approved", approval, "approved") }
            };
            var module = Validator(vault, rule);
            Assert.False(module.Enabled);   // licence gate closed

            // The validator runs inside the check-in, as VaultApplication's before-check-in dispatch does.
            vault.VaultEvent += (s, e) =>
            {
                // Only the before-check-in-finalize event runs the rule, and the object string is
                // built from the event's own ObjVer, the version being checked in; an exception
                // thrown here propagates out of CheckIn.
                if (e.EventType == MFEventHandlerType.MFEventHandlerBeforeCheckInChangesFinalize)
                    module.CommitRule(e.Vault, $"({e.ObjVer.Type}-{e.ObjVer.ID}-{e.ObjVer.Version})", null, "MustBeApproved",
                        ExecutionContext.EventHandler, e.EventType, e.CurrentUserID);
            };

            // The object has to be checked out so a property can change and CheckIn raises the
            // event; only the title changes here, so Approval is still "draft".
            var checkedOut = vault.ObjectOperations.CheckOut(doc.ObjID);
            var title = new PropertyValue { PropertyDef = 0 };
            title.TypedValue.SetValue(MFDataType.MFDatatypeText, "Contract (rev 2)");
            vault.ObjectPropertyOperations.SetProperty(checkedOut.ObjVer, title);

            var ex = Assert.Throws<ValidationRuleException>(() => vault.ObjectOperations.CheckIn(checkedOut.ObjVer));
            Assert.Contains("Condition 'Approved' is not satisfied.", ex.Message);
            Assert.Equal(1, vault.ObjectOperations.GetLatestObjVer(doc.ObjID, false, true).Version);   // not saved

            // Once the condition holds, the same check-in goes through.
            var approved = new PropertyValue { PropertyDef = approval };
            approved.TypedValue.SetValue(MFDataType.MFDatatypeText, "approved");
            // Set on the same checked-out version whose check-in just failed, which shows that the
            // failed check-in left it checked out and editable.
            vault.ObjectPropertyOperations.SetProperty(checkedOut.ObjVer, approved);
            vault.ObjectOperations.CheckIn(checkedOut.ObjVer);
            // Property 0 holds the title set before the first failed attempt, so that earlier
            // change survived and was saved by the second check-in.
            Assert.Equal("Contract (rev 2)", Text(vault, doc.ObjID, 0));
        }

        /// <summary>
        /// Under All, every condition must hold: the failing Approval check produces the error, and
        /// the passing title check adds nothing to the message. Switching the same rule to Any lets
        /// the object through because one condition holds.
        /// </summary>
        [Fact]
        public void UnderAllAPassingConditionDoesNotWipeAnEarlierFailure()
        {
            var vault = new Vault("Validator test vault 2", "{0F0F0F0F-0000-0000-0000-000000000092}");
            int approval = AddProperty(vault, "Approval", MFDataType.MFDatatypeText);
            var doc = CreateDocument(vault, "Contract", approval, MFDataType.MFDatatypeText, "draft");

            var rule = new ObjectValidationRule
            {
                Name = "TwoChecks", Enabled = true, MatchType = PropertyValidationRulesMatchType.All,
                PropertyValidationRules = new List<PropertyValidationRule>
                {
                    TextEquals("Approved", approval, "approved"),   // fails
                    TextEquals("Titled", 0, "Contract")             // passes
                }
            };
            var module = Validator(vault, rule);

            // Called directly with External context and no vault event, so the exception comes
            // straight from CommitRule; doc is still at version 1.
            var ex = Assert.Throws<ValidationRuleException>(() => module.CommitRule(vault, ObjVerString(doc), null, "TwoChecks",
                ExecutionContext.External, MFEventHandlerType.MFEventHandlerBeforeCheckInChangesFinalize));
            Assert.Contains("Condition 'Approved' is not satisfied.", ex.Message);
            // The passing condition is not named in the message, so only failures are collected.
            Assert.DoesNotContain("'Titled'", ex.Message);

            // Under "Any" the passing condition lets the same object through.
            rule.MatchType = PropertyValidationRulesMatchType.Any;
            // No exception is expected, because with Any the passing title condition is enough.
            module.CommitRule(vault, ObjVerString(doc), null, "TwoChecks",
                ExecutionContext.External, MFEventHandlerType.MFEventHandlerBeforeCheckInChangesFinalize);
        }

        #endregion

        #region Auto numbering

        /// <summary>
        /// Two documents with an empty Number get 100 and then 101, the default and then one
        /// increment, and the last number used is kept in named value storage under a key built
        /// from the property ID. The document that already holds 7, and the first document read
        /// again after numbering, both return false and keep their values, and the stored counter
        /// stays at 101.
        /// </summary>
        [Fact]
        public void NextNumberGoesIntoTheEmptyPropertyAndTheCounterIsKeptInNamedValueStorage()
        {
            var vault = new Vault("Auto numbering test vault", "{0F0F0F0F-0000-0000-0000-000000000041}");
            int number = AddProperty(vault, "Number", MFDataType.MFDatatypeInteger);
            var first = CreateDocument(vault, "First", number, MFDataType.MFDatatypeInteger, null);
            var second = CreateDocument(vault, "Second", number, MFDataType.MFDatatypeInteger, null);
            // Already numbered with 7, so the rule must leave it alone.
            var numbered = CreateDocument(vault, "Numbered", number, MFDataType.MFDatatypeInteger, 7);

            // Simple numbering starts at DefaultValue 100 and adds ValueIncrement 1 per object:
            // the first document gets 100 and the second 101.
            var rule = new AutoNumberingPropertyRule
            {
                Name = "Numbers", Enabled = true,
                Value = new AutoNumberingConfig
                {
                    NumberingType = NumberingType.Simple,
                    SimpleNumberingProperty = new MFIdentifier(number),
                    SimpleConfig = new SimpleNumberingConfig { DefaultValue = 100, ValueIncrement = 1 }
                }
            };
            var config = new AutoNumberingConfiguration { Enabled = true };
            // Only Enabled is set on the configuration; the rules are passed straight to
            // CalculateAndSaveProperties rather than through the configuration.
            var module = new AutoNumberingPropertiesModule(null, config, new EnvironmentsConfiguration(), "ModuleJobTests", vault, null);
            Assert.False(module.Enabled);   // licence gate closed
            var rules = new[] { rule };

            // Returns true because the empty property received a number that was saved, which Text
            // then reads back from the latest version.
            Assert.True(module.CalculateAndSaveProperties(first, -1, rules));
            Assert.Equal("100", Text(vault, first.ObjID, number));
            // The counter key is "Property" followed by the property ID, in the
            // AutoNumber.NvsNamespace namespace; Contains is used because the stored string holds
            // the number among other text.
            var stored = NamedValueStorageOperations.GetValueFromNVS(vault, $"Property{number}", AutoNumber.NvsNamespace, MFNamedValueType.MFSystemIndependentData);
            Assert.Contains("100", stored);

            // The second call continues from the stored 100, adds the increment 1, and stores 101.
            Assert.True(module.CalculateAndSaveProperties(second, -1, rules));
            Assert.Equal("101", Text(vault, second.ObjID, number));
            Assert.Contains("101", NamedValueStorageOperations.GetValueFromNVS(vault, $"Property{number}", AutoNumber.NvsNamespace, MFNamedValueType.MFSystemIndependentData));

            // A property that already has a number keeps it and uses up no number.
            Assert.False(module.CalculateAndSaveProperties(numbered, -1, rules));
            Assert.Equal("7", Text(vault, numbered.ObjID, number));
            // Re-reads first at its latest version, which now holds 100, so no new number is
            // assigned.
            var again = new ObjVerEx(vault, vault.ObjectOperations.GetLatestObjVer(first.ObjID, false, true));
            Assert.False(module.CalculateAndSaveProperties(again, -1, rules));
            Assert.Equal("100", Text(vault, first.ObjID, number));
            // The counter is still 101, so neither call that returned false used up a number.
            Assert.Contains("101", NamedValueStorageOperations.GetValueFromNVS(vault, $"Property{number}", AutoNumber.NvsNamespace, MFNamedValueType.MFSystemIndependentData));
        }

        /// <summary>
        /// With no counter stored, StartNumberingFrom Vault takes the highest existing code,
        /// INV-0012 (above INV-0007). It steps the part matched by \d+, "0012", to 13 and formats
        /// it with "0000", giving INV-0013.
        /// </summary>
        [Fact]
        public void CustomNumberingFromTheVaultStepsTheMatchedPartOfTheHighestValue()
        {
            var vault = new Vault("Custom numbering test vault", "{0F0F0F0F-0000-0000-0000-000000000042}");
            int code = AddProperty(vault, "Code", MFDataType.MFDatatypeText);
            CreateDocument(vault, "Older", code, MFDataType.MFDatatypeText, "INV-0007");
            CreateDocument(vault, "Latest", code, MFDataType.MFDatatypeText, "INV-0012");
            // Fresh has an empty Code and is the only document to be numbered; the other two only
            // put existing codes in the vault.
            var fresh = CreateDocument(vault, "Fresh", code, MFDataType.MFDatatypeText, null);

            var rule = new AutoNumberingPropertyRule
            {
                Name = "Codes", Enabled = true,
                Value = new AutoNumberingConfig
                {
                    NumberingType = NumberingType.Custom,
                    CustomNumberingProperty = new MFIdentifier(code),
                    CustomConfig = new CustomNumberingConfig
                    {
                        StartNumberingFrom = StartNumberingFrom.Vault,
                        IncrementPartRegex = @"\d+", NumberFormat = "0000", DefaultCustomValue = "INV-0001"
                    }
                }
            };
            var module = new AutoNumberingPropertiesModule(null, new AutoNumberingConfiguration { Enabled = true }, new EnvironmentsConfiguration(), "ModuleJobTests", vault, null);

            // No number stored yet: the highest code in the vault is stepped in its digit part.
            Assert.True(module.CalculateAndSaveProperties(fresh, -1, new[] { rule }));
            Assert.Equal("INV-0013", Text(vault, fresh.ObjID, code));
        }

        /// <summary>
        /// Plain string order would rank "Y" above "BA" and give "Z"; the expected "BB" shows that
        /// the longer code is treated as higher and that its last letter is stepped from A to B.
        /// </summary>
        [Fact]
        public void CustomLetterNumberingFromTheVaultStepsTheLongerHigherCode()
        {
            var vault = new Vault("Custom letter numbering test vault", "{0F0F0F0F-0000-0000-0000-000000000043}");
            int code = AddProperty(vault, "Code", MFDataType.MFDatatypeText);
            CreateDocument(vault, "Older", code, MFDataType.MFDatatypeText, "Y");
            CreateDocument(vault, "Latest", code, MFDataType.MFDatatypeText, "BA");
            var fresh = CreateDocument(vault, "Fresh", code, MFDataType.MFDatatypeText, null);

            var rule = new AutoNumberingPropertyRule
            {
                Name = "Letter codes", Enabled = true,
                Value = new AutoNumberingConfig
                {
                    NumberingType = NumberingType.Custom,
                    CustomNumberingProperty = new MFIdentifier(code),
                    CustomConfig = new CustomNumberingConfig
                    {
                        StartNumberingFrom = StartNumberingFrom.Vault,
                        IncrementPartRegex = "[A-Z]+", DefaultCustomValue = "A"
                    }
                }
            };
            var module = new AutoNumberingPropertiesModule(null, new AutoNumberingConfiguration { Enabled = true }, new EnvironmentsConfiguration(), "ModuleJobTests", vault, null);

            // In the letter numbering "BA" follows "Z", so it is higher than "Y" and is the code stepped.
            Assert.True(module.CalculateAndSaveProperties(fresh, -1, new[] { rule }));
            Assert.Equal("BB", Text(vault, fresh.ObjID, code));
        }

        #endregion
    }
}
