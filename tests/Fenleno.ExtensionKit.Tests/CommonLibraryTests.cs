/*
 * Exercises the extension kit's common library against vaults built in the test. It covers which
 * rules a created trigger fires for, numeric functions and comparison operators over TypedValues,
 * and custom numbering that steps a regex-matched part. It also covers schedule arithmetic, yearly
 * dates, HTTP result filters and body parameters, a property setter's Remove mode and placeholder
 * expansion. Tv and NewDocument build the typed values and new objects each test starts from.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Calendar;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Config.Common.ScheduledTrigger;
using Fenleno.ExtensionKit.Common.Config.Http;
using Fenleno.ExtensionKit.Common.Config.Http.Parameters;
using Fenleno.ExtensionKit.Common.Config.Http.Parameters.Simple;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using Fenleno.ExtensionKit.Common.Exceptions;
using Fenleno.ExtensionKit.Common.Functions.Numeric;
using Fenleno.ExtensionKit.Common.Numbering;
using Fenleno.ExtensionKit.Common.Operators;
using Fenleno.ExtensionKit.Common.Placeholders;
using Fenleno.ExtensionKit.Common.Triggers;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Xunit;

namespace Fenleno.ExtensionKit.Tests
{
    // Fenleno.ExtensionKit.Common (common library): trigger matching, a numeric function, an operator, custom numbering, schedules, an HTTP body parameter, placeholders.
    public class CommonLibraryTests
    {
        /// <summary>
        /// xUnit makes a new instance per test, so this runs before every test; the number and date
        /// text the assertions compare, such as 3.5 or 2.46, then does not follow the machine's
        /// culture.
        /// </summary>
        public CommonLibraryTests() => Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

        /// <summary>
        /// Concrete TriggerBasedRule for the trigger tests, with ExecutionMode left at its default
        /// value.
        /// </summary>
        private class TestRule : TriggerBasedRule
        {
            public override ExecutionMode ExecutionMode => default;
        }

        /// <summary>
        /// Builds a TypedValue of the given data type; the Divide test also passes null through it
        /// for an entry it expects to be skipped.
        /// </summary>
        private static TypedValue Tv(MFDataType type, object value)
        {
            var tv = new TypedValue();
            tv.SetValue(type, value);
            return tv;
        }

        /// <summary>
        /// Each call makes a vault named by a new GUID, so no two tests see each other's objects.
        /// It then creates an object of type 0 with property 100, the class, set to 0, and property
        /// 0, the title, set to the given text.
        /// </summary>
        private static ObjVerEx NewDocument(string title)
        {
            var vault = new Vault("common", Guid.NewGuid().ToString("B"));
            var props = new PropertyValues();
            var cls = new PropertyValue { PropertyDef = 100 };
            cls.TypedValue.SetValue(MFDataType.MFDatatypeLookup, 0);
            props.Add(-1, cls);
            var name = new PropertyValue { PropertyDef = 0 };
            name.TypedValue.SetValue(MFDataType.MFDatatypeText, title);
            props.Add(-1, name);
            return new ObjVerEx(vault, vault.ObjectOperations.CreateNewObjectEx(0, props));
        }

        [Fact]
        public void CreatedTriggerMatchesAFirstVersionOfTheConfiguredType()
        {
            var doc = NewDocument("Offer");
            var rule = new TestRule { Enabled = true, Trigger = Trigger.ObjectCreated };
            var trigger = TriggersFactory.CreateTrigger(rule);

            // The factory picks the trigger class from rule.Trigger.
            Assert.IsType<ObjCreatedTrigger>(trigger);
            Assert.True(trigger.MatchesSource(rule, doc));
            // Limiting TriggerObj to object type 9 excludes this type 0 document; clearing it
            // again and then disabling the rule shows Enabled is checked on its own.
            rule.TriggerObj = new TriggerSourceObj { ObjType = new MFIdentifier(9) };
            Assert.False(trigger.MatchesSource(rule, doc));
            rule.TriggerObj = null;
            rule.Enabled = false;
            Assert.False(trigger.MatchesSource(rule, doc));
        }

        [Fact]
        public void CreatedTriggerRejectsLaterVersions()
        {
            var doc = NewDocument("Offer");
            // After the title change the test reads the latest ObjVer, a version past the first,
            // which the created trigger must reject.
            doc.Vault.ObjectPropertyOperations.SetProperty(doc.ObjVer, new PropertyValue { PropertyDef = 0, TypedValue = Tv(MFDataType.MFDatatypeText, "Offer 2") });
            var latest = new ObjVerEx(doc.Vault, doc.Vault.ObjectOperations.GetLatestObjVer(doc.ObjID, false, false));
            var rule = new TestRule { Enabled = true, Trigger = Trigger.ObjectCreated };

            Assert.False(TriggersFactory.CreateTrigger(rule).MatchesSource(rule, latest));
        }

        [Fact]
        public void FactoryRejectsANullRule()
        {
            // Assert.Throws demands exactly Exception, so the factory throws that base type for a
            // null rule, not a subclass.
            Assert.Throws<Exception>(() => TriggersFactory.CreateTrigger(null));
        }

        [Fact]
        public void DivideSkipsNullsAndGivesNullOnAZeroDivisor()
        {
            var divide = new Divide();
            var values = new[] { Tv(MFDataType.MFDatatypeFloating, 7.0), Tv(MFDataType.MFDatatypeFloating, null), Tv(MFDataType.MFDatatypeFloating, 2.0) };
            // The null middle value is skipped, leaving 7.0 / 2.0 = 3.5.
            Assert.Equal(3.5, divide.Calculate(values, MFDataType.MFDatatypeFloating, MFDataType.MFDatatypeFloating, -1, null).Value);
            // A zero divisor gives null instead of throwing.
            Assert.Null(divide.Calculate(new decimal?[] { 7, 0 }));
            // The shared rounding to two decimals.
            Assert.Equal(2.46m, divide.Calculate(new decimal?[] { 4.912m, 2 }));
        }

        [Fact]
        public void NumericFunctionsRejectTextValues()
        {
            // Even number-like text fails: a Text input throws a plain Exception although the
            // result type asked for is Integer.
            Assert.Throws<Exception>(() => new Sum().Calculate(new[] { Tv(MFDataType.MFDatatypeText, "1") },
                MFDataType.MFDatatypeText, MFDataType.MFDatatypeInteger, -1, null));
        }

        [Fact]
        public void GreaterThanComparesMultiSelectLookupsByCount()
        {
            var greater = OperatorsFactory.GetOperator(MFConditionTypeExt.MFConditionTypeGreaterThan);
            // Three selected items beat two because the counts are compared; the IDs, 9 and 10
            // being larger than 1 to 3, play no part.
            Assert.True(greater.Compare(Tv(MFDataType.MFDatatypeMultiSelectLookup, new[] { 1, 2, 3 }), Tv(MFDataType.MFDatatypeMultiSelectLookup, new[] { 9, 10 })));
            // A lookup and a multi-select lookup widen to multi-select.
            Assert.False(greater.Compare(Tv(MFDataType.MFDatatypeLookup, 12), Tv(MFDataType.MFDatatypeMultiSelectLookup, new[] { 1, 2 })));
            // The factory throws OperatorException for IsNull rather than returning an operator.
            Assert.Throws<OperatorException>(() => OperatorsFactory.GetOperator(MFConditionType.MFConditionTypeIsNull));
        }

        [Fact]
        public void CustomNumberingStepsTheMatchedPart()
        {
            // In these tests the second to fourth arguments act as a pad format, a minimum and a
            // maximum for the digits. The pattern selects AB99, and 99 + 1 passes the maximum 99.
            // The digits therefore wrap to 00 and the carry moves the letters from AB to AC.
            var number = new CustomNumbering("INV-AB99", "00", 0, 99);
            number.Increment("1", "[A-Z]+\\d+$");
            Assert.Equal("INV-AC00", number.Value);

            // With minimum 1, stepping past 99 wraps to 1, padded to 01 by the format 00; there
            // are no letters to carry into. Decrement from 01 falls below the minimum and wraps
            // back to 99.
            var plain = new CustomNumbering("R-99", "00", 1, 99);
            plain.Increment("1", "\\d+");
            Assert.Equal("R-01", plain.Value);
            plain.Decrement("1", "\\d+");
            Assert.Equal("R-99", plain.Value);
        }

        [Fact]
        public void CustomNumberingFailsAtTheEndOfItsLetters()
        {
            // ZZ has no next letter pair to carry into, and ABC has no digits for \d+ to match;
            // both throw a plain Exception.
            Assert.Throws<Exception>(() => new CustomNumbering("ZZ", "", 0, 9).Increment("1", "[A-Z]+"));
            Assert.Throws<Exception>(() => new CustomNumbering("ABC", "", 0, 9).Increment("1", "\\d+"));
        }

        [Fact]
        public void CustomNumberingBorrowsFromTheLettersBelowTheMinimum()
        {
            // The reverse of the carry: 00 minus 1 drops below the minimum 0. The digits wrap to
            // the maximum 99 and B borrows down to A.
            var number = new CustomNumbering("INV-B00", "00", 0, 99);
            number.Decrement("1", "[A-Z]+\\d+$");
            Assert.Equal("INV-A99", number.Value);
        }

        [Fact]
        public void SchedulesGiveTheLatestPastRunAndTheSoonestNextRun()
        {
            // The list is not in time order, so both answers come from comparing every entry. At
            // 07:00 the 06:00 run is the latest past one and the 08:00 run the soonest next one.
            var schedules = new List<Schedule>
            {
                new Schedule { Frequency = TimeInterval.Daily, TimeOfDay = TimeSpan.FromHours(8) },
                new Schedule { Frequency = TimeInterval.Daily, TimeOfDay = TimeSpan.FromHours(6) },
            };
            var now = new DateTime(2024, 5, 2, 7, 0, 0);

            Assert.Equal(new DateTime(2024, 5, 2, 6, 0, 0), schedules.LastExecution(now));
            Assert.Equal(new DateTime(2024, 5, 2, 8, 0, 0), schedules.NextExecution(now));
        }

        [Fact]
        public void AYearlyDateOnTheTwentyNinthOfFebruaryMatchesThatDay()
        {
            // A static 29 February matches that day of a leap year and not the day after; the null
            // first argument shows a static date needs no object.
            var leapDay = new YearlyDate { DateType = DateType.Static, Month = Fenleno.ExtensionKit.Common.Config.Common.Calendar.Month.February, Day = 29 };

            Assert.True(leapDay.DateMatches(null, new DateTime(2024, 2, 29)));
            Assert.False(leapDay.DateMatches(null, new DateTime(2024, 3, 1)));
        }

        [Fact]
        public void AnHttpResultMatchesOnlyTargetsThatHaveTheProperty()
        {
            var doc = NewDocument("Offer");
            var pd = new PropertyDefAdmin();
            pd.PropertyDef.Name = "Code";
            pd.PropertyDef.DataType = MFDataType.MFDatatypeText;
            // Adds a text property named Code to the vault; the document never gets a value for
            // it.
            int code = doc.Vault.PropertyDefOperations.AddPropertyDefAdmin(pd).PropertyDef.ID;
            var response = new List<PropertyValue>
            {
                new PropertyValue { PropertyDef = 0, TypedValue = Tv(MFDataType.MFDatatypeText, "Offer") },
                new PropertyValue { PropertyDef = code, TypedValue = Tv(MFDataType.MFDatatypeText, "A1") }
            };
            // A rule whose only filter condition names one property.
            HttpNewObjectRule Rule(int property) => new HttpNewObjectRule
            {
                FilterConditions = new[] { new StatusFieldProperty { Field = StatusFieldTypeExt.Property, Property = new MFIdentifier(property) } }
            };

            // Property 0 is on the document and in the response, so the rule matches. Code is in
            // the response but not on the document, so it fails. With only the first response
            // entry, Code is missing from both.
            Assert.True(Rule(0).Matches(doc, response));
            Assert.False(Rule(code).Matches(doc, response));
            Assert.False(Rule(code).Matches(doc, response.Take(1).ToList()));
        }

        [Fact]
        public void DynamicDateTextParameterWithoutAFormatGivesTheDate()
        {
            var doc = NewDocument("Offer");
            var pd = new PropertyDefAdmin();
            pd.PropertyDef.Name = "Due";
            pd.PropertyDef.DataType = MFDataType.MFDatatypeDate;
            int due = doc.Vault.PropertyDefOperations.AddPropertyDefAdmin(pd).PropertyDef.ID;
            // The date is stored first, and then the latest ObjVer is read so the parameter sees
            // the new value.
            doc.Vault.ObjectPropertyOperations.SetProperty(doc.ObjVer, new PropertyValue { PropertyDef = due, TypedValue = Tv(MFDataType.MFDatatypeDate, new DateTime(2024, 5, 2)) });
            var latest = new ObjVerEx(doc.Vault, doc.Vault.ObjectOperations.GetLatestObjVer(doc.ObjID, false, false));
            // A Text parameter whose Date value comes from the Due property with no format set;
            // the test only requires the stored year to appear in the output.
            var parameter = new HttpBodySimpleParameter
            {
                Name = "due", ParameterType = HttpParameterType.Text, Mode = ParameterMode.Dynamic, ValueType = Fenleno.ExtensionKit.Common.Config.Common.ValueType.Date,
                DynamicType = DynamicParameterType.Property, DynamicPropertyValue = new DynamicProperty { Property = new MFIdentifier(due) }
            };

            Assert.Contains("2024", parameter.ToString(latest));
        }

        [Fact]
        public void RemoveTakesTheLineOfEverySourceOutOfTheTargetText()
        {
            var target = NewDocument("Offer");
            var pd = new PropertyDefAdmin();
            pd.PropertyDef.Name = "Notes";
            pd.PropertyDef.DataType = MFDataType.MFDatatypeMultiLineText;
            int notes = target.Vault.PropertyDefOperations.AddPropertyDefAdmin(pd).PropertyDef.ID;
            // Notes starts with three lines, A, B and C, joined by Environment.NewLine.
            target.Vault.ObjectPropertyOperations.SetProperty(target.ObjVer, new PropertyValue { PropertyDef = notes, TypedValue = Tv(MFDataType.MFDatatypeMultiLineText, string.Join(Environment.NewLine, "A", "B", "C")) });
            var latest = new ObjVerEx(target.Vault, target.Vault.ObjectOperations.GetLatestObjVer(target.ObjID, false, false));
            // Each source object has only a title, which %PROPERTY_0% expands to.
            ObjVerEx Source(string title)
            {
                var props = new PropertyValues();
                props.Add(-1, new PropertyValue { PropertyDef = 0, TypedValue = Tv(MFDataType.MFDatatypeText, title) });
                return new ObjVerEx(target.Vault, target.Vault.ObjectOperations.CreateNewObjectEx(0, props));
            }
            // In Remove mode the placeholder is expanded against each source, giving A and B. Each
            // result is taken out of the target's current Notes text as a line, so only C is left.
            var setter = new Fenleno.ExtensionKit.Common.Config.Common.PropertySetters.PropertySetter
            {
                Property = new MFIdentifier(notes),
                Value = new TypedValueSetter { Mode = TypedValueSettingMode.Dynamic, DynamicValue = "%PROPERTY_0%" },
                MultiSelectLookupBehaviour = MultiSelectLookupAndTextBehaviour.Remove
            };

            // Sources come first and the target object second.
            var value = setter.CreatePropertyValue(new[] { Source("A"), Source("B") }, latest);

            Assert.Equal("C", value.TypedValue.DisplayValue);
        }

        [Fact]
        public void PlaceholdersExpandAgainstTheObject()
        {
            var doc = NewDocument("Offer");
            // The three placeholders give the object's title, the current year, and the date one
            // month back as yyyy-MM-dd. The expected text builds both dates from DateTime.Today.
            EkPlaceholderText text = "%PROPERTY_0% %YEAR% %LASTMONTH%";
            Assert.Equal($"Offer {DateTime.Today.Year} {DateTime.Today.AddMonths(-1):yyyy-MM-dd}", text.ExpandTextSafe(doc));
            // Without an object the raw template comes back.
            Assert.Equal("%YEAR%", ((EkPlaceholderText)"%YEAR%").ExpandTextSafe(null));
        }
    }
}
