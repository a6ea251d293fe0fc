/*
 * Tests for the helper library's typed-value conversion: text and .NET values into TypedValue of a
 * target type, and back. They also cover lookup creation from names and GUIDs, property
 * recalculation, change detection, appending text, concatenation placeholders and the comparison
 * operators from OperatorsFactory. Tests that need vault data build a vault of their own and add
 * value lists, properties and documents with AddProperty and NewDocument. The constructor fixes
 * the culture so number and date parsing does not depend on the machine.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Fenleno.VAF.Helpers;
using Fenleno.VAF.Helpers.Extensions.TypedValue;
using Fenleno.VAF.Helpers.Helpers;
using Fenleno.VAF.Helpers.Operators;
using MFiles.VAF.Common;
using MFilesAPI;
using Xunit;

namespace Fenleno.ExtensionKit.Tests
{
    // Fenleno.VAF.Helpers: typed-value conversion (.NET <-> TypedValue) and the comparison operators.
    public class VafHelpersTests
    {
        /// <summary>
        /// Invariant culture makes "2.5" and "2020-05-01 13:45" parse the same everywhere; under a
        /// culture with a decimal comma the integer and date cases could give other results.
        /// </summary>
        public VafHelpersTests() => Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

        /// <summary>
        /// Sets a TypedValue of the given data type directly, bypassing the conversion under test,
        /// so operator tests compare exactly these values.
        /// </summary>
        private static TypedValue Tv(MFDataType type, object value)
        {
            var tv = new TypedValue();
            tv.SetValue(type, value);
            return tv;
        }

        [Fact]
        public void TextConvertsIntoTypedValuesOfTheTargetType()
        {
            // Text loses trailing blanks; single-line text is also cut at 100 characters.
            Assert.Equal("  abc", "  abc ".ConvertTo(MFDataType.MFDatatypeText, null).Value);
            // A 120-character string is cut to 100 as single-line text but kept whole as
            // multi-line text.
            Assert.Equal(100, ((string)new string('x', 120).ConvertTo(MFDataType.MFDatatypeText, null).Value).Length);
            Assert.Equal(120, ((string)new string('x', 120).ConvertTo(MFDataType.MFDatatypeMultiLineText, null).Value).Length);
            // Text "2.5" becomes the integer 2.
            Assert.Equal(2, "2.5".ConvertTo(MFDataType.MFDatatypeInteger, null).Value);
            Assert.Equal(true, "Yes".ConvertTo(MFDataType.MFDatatypeBoolean, null).Value);
            // A Date value keeps only the day, dropping the 13:45 time.
            Assert.Equal(new DateTime(2020, 5, 1), "2020-05-01 13:45".ConvertTo(MFDataType.MFDatatypeDate, null).Value);
        }

        [Fact]
        public void UnparsableTextGivesAnEmptyValueOfTheTargetType()
        {
            // "abc" cannot be read as an integer; the result keeps the Integer type but holds no
            // value.
            var tv = "abc".ConvertTo(MFDataType.MFDatatypeInteger, null);
            Assert.Equal(MFDataType.MFDatatypeInteger, tv.DataType);
            Assert.True(tv.IsNULL());
        }

        [Fact]
        public void LookupTextIsResolvedInTheVaultByNameOrGuid()
        {
            var vault = new Vault("helpers", Guid.NewGuid().ToString("B"));
            var colors = vault.ValueListOperations.AddValueListAdmin(
                new ObjTypeAdmin { ObjectType = new ObjType { NameSingular = "Color", NamePlural = "Colors" } }).ObjectType.ID;
            var red = vault.ValueListItemOperations.AddValueListItem(colors, new ValueListItem { Name = "Red" });
            vault.ValueListItemOperations.AddValueListItem(colors, new ValueListItem { Name = "Blue" });

            // Text for a lookup is matched against item names in the given value list.
            Assert.Equal(red.ID, "Red".ConvertTo(MFDataType.MFDatatypeLookup, vault, valueListID: colors).GetLookupId());
            Assert.Equal(red.ID, vault.CreateLookupTypedValue(red.ItemGUID, colors).GetLookupId());
            // A semicolon-separated list gives one lookup per item: "Red;Blue" yields two IDs.
            Assert.Equal(2, "Red;Blue".ConvertTo(MFDataType.MFDatatypeMultiSelectLookup, vault, valueListID: colors).GetLookupIds().Count());
        }

        [Fact]
        public void TypedValuesConvertBackToDotNetTypes()
        {
            Assert.Equal("7", Tv(MFDataType.MFDatatypeInteger, 7).ToText());
            // A floating 2.5 reads back as the integer 2.
            Assert.Equal(2, Tv(MFDataType.MFDatatypeFloating, 2.5).ToInt());
            Assert.True(Tv(MFDataType.MFDatatypeText, "TRUE").ToBool());
            // ToBool accepts "TRUE" but gives null for "yes", while ConvertTo above reads "Yes" as
            // true.
            Assert.Null(Tv(MFDataType.MFDatatypeText, "yes").ToBool());
            Assert.Null(Tv(MFDataType.MFDatatypeInteger, null).ToInt());
            var local = new DateTime(2021, 3, 4, 10, 20, 30, DateTimeKind.Local);
            // A local DateTime survives a round trip through a Timestamp value with equal result.
            Assert.Equal(local, local.ConvertTo(MFDataType.MFDatatypeTimestamp).ToDateTime());
        }

        [Fact]
        public void OperatorsCompareByDataType()
        {
            Assert.True(OperatorsFactory.GetOperator(MFConditionType.MFConditionTypeEqual)
                .Compare(Tv(MFDataType.MFDatatypeText, "a"), Tv(MFDataType.MFDatatypeText, "a")));
            // Integers compare as numbers, not as text ("10" < "3" as text).
            Assert.False(OperatorsFactory.GetOperator(MFConditionType.MFConditionTypeLessThan)
                .Compare(Tv(MFDataType.MFDatatypeInteger, 10), Tv(MFDataType.MFDatatypeInteger, 3)));
            // The object overload takes the condition type boxed, which also lets it accept the
            // extended condition enum below.
            Assert.True(OperatorsFactory.GetOperator((object)MFConditionType.MFConditionTypeContains)
                .Compare(Tv(MFDataType.MFDatatypeText, "hello world"), Tv(MFDataType.MFDatatypeText, "lo w")));
            var regex = OperatorsFactory.GetOperator((object)MFConditionTypeExt.MatchesRegex);
            Assert.True(regex.Compare(Tv(MFDataType.MFDatatypeText, "INV-123"), Tv(MFDataType.MFDatatypeText, @"^INV-\d+$")));
            // The trailing "a" breaks the digits-only pattern, so the regex operator returns
            // false.
            Assert.False(regex.Compare(Tv(MFDataType.MFDatatypeText, "INV-12a"), Tv(MFDataType.MFDatatypeText, @"^INV-\d+$")));
        }

        [Fact]
        public void AmountsAroundAMillionThatDifferByOneCentCompareAsDifferent()
        {
            // The two amounts differ by 0.01 near one million, so equality and ordering must not
            // treat them as equal.
            var lower = Tv(MFDataType.MFDatatypeFloating, 1000000.01);
            var higher = Tv(MFDataType.MFDatatypeFloating, 1000000.02);
            Assert.False(OperatorsFactory.GetOperator(MFConditionType.MFConditionTypeEqual).Compare(lower, higher));
            Assert.True(OperatorsFactory.GetOperator(MFConditionType.MFConditionTypeLessThan).Compare(lower, higher));
            Assert.True(OperatorsFactory.GetOperator(MFConditionType.MFConditionTypeGreaterThan).Compare(higher, lower));
        }

        [Fact]
        public void UnsupportedConditionTypesThrow()
        {
            Assert.Throws<Exception>(() => OperatorsFactory.GetOperator(MFConditionType.MFConditionTypeIsNull));
            Assert.Throws<Exception>(() => OperatorsFactory.GetOperator(MFConditionTypeExt.MFConditionTypeIsMissing));
            // A string naming an operator is not accepted; only condition type enum values
            // resolve.
            Assert.Throws<Exception>(() => OperatorsFactory.GetOperator((object)"Equal"));
        }

        [Fact]
        public void CompareHandlesNullsAndMixedTypesBeforeTheOperator()
        {
            var lessThan = OperatorsFactory.GetOperator(MFConditionType.MFConditionTypeLessThan);
            var notEqual = OperatorsFactory.GetOperator(MFConditionType.MFConditionTypeNotEqual);
            // Two nulls count as a match even for less-than.
            Assert.True(lessThan.Compare(null, null));
            Assert.False(notEqual.Compare(Tv(MFDataType.MFDatatypeText, "a"), null));
            // A value of another data type never matches, even with the same display text "1", so
            // not-equal is false as well.
            Assert.False(notEqual.Compare(Tv(MFDataType.MFDatatypeInteger, 1), Tv(MFDataType.MFDatatypeText, "1")));
        }

        /// <summary>
        /// Adds a property definition of the given type, with an optional semantic alias for
        /// lookups by alias, and returns its new ID.
        /// </summary>
        private static int AddProperty(Vault vault, string name, MFDataType type, string alias = null)
        {
            var pd = new PropertyDefAdmin();
            pd.PropertyDef.Name = name;
            pd.PropertyDef.DataType = type;
            if (alias != null)
                pd.SemanticAliases.Value = alias;
            return vault.PropertyDefOperations.AddPropertyDefAdmin(pd).PropertyDef.ID;
        }

        /// <summary>
        /// Creates a checked-in document of class 0 with the given title and extra property values,
        /// without files (the fourth argument false marks it as not single-file).
        /// </summary>
        private static ObjVerEx NewDocument(Vault vault, string title, params PropertyValue[] values)
        {
            var props = new PropertyValues();
            props.Add(-1, new PropertyValue { PropertyDef = 100, TypedValue = Tv(MFDataType.MFDatatypeLookup, 0) });
            props.Add(-1, new PropertyValue { PropertyDef = 0, TypedValue = Tv(MFDataType.MFDatatypeText, title) });
            foreach (var value in values)
                props.Add(-1, value);
            return new ObjVerEx(vault, vault.ObjectOperations.CreateNewObjectEx(0, props, null, false, true));
        }

        [Fact]
        public void LookupsAreCreatedFromAGuid()
        {
            var vault = new Vault("helpers", Guid.NewGuid().ToString("B"));
            var colors = vault.ValueListOperations.AddValueListAdmin(
                new ObjTypeAdmin { ObjectType = new ObjType { NameSingular = "Color", NamePlural = "Colors" } }).ObjectType.ID;
            // Blue is added before Red, so Red's ID is not the first item's; the lookup must be
            // found by GUID, not by position.
            vault.ValueListItemOperations.AddValueListItem(colors, new ValueListItem { Name = "Blue" });
            var red = vault.ValueListItemOperations.AddValueListItem(colors, new ValueListItem { Name = "Red" });
            var offer = NewDocument(vault, "Offer");

            var item = Fenleno.VAF.Helpers.Extensions.LookupExtensions.CreateLookupToValueList(vault, colors, red.ItemGUID);
            Assert.Equal(red.ID, item.Item);
            Assert.Equal("Red", item.DisplayValue);
            // The lookup to the document is built from its object GUID and must resolve to the
            // same ID and show the title.
            var document = Fenleno.VAF.Helpers.Extensions.LookupExtensions.CreateLookupToObject(
                vault, 0, 0, vault.ObjectOperations.GetObjectGUID(offer.ObjID));
            Assert.Equal(offer.ID, document.Item);
            Assert.Equal("Offer", document.DisplayValue);
            // A lookup value made from an item's GUID points at the item's value list.
            Assert.Equal(colors, vault.CreateLookupTypedValue(red.ItemGUID, colors).GetValueAsLookup().ObjectType);
        }

        [Fact]
        public void IntegerTextOutsideTheIntRangeGivesAnEmptyValue()
        {
            // 3000000000 is above the largest int, 2147483647, so both conversions give an empty
            // Integer value.
            var tv = Fenleno.VAF.Helpers.Extensions.NetTypeToTypedValue.ConvertTo("3000000000", MFDataType.MFDatatypeInteger);
            Assert.Equal(MFDataType.MFDatatypeInteger, tv.DataType);
            Assert.True(tv.IsNULL());
            Assert.True("3000000000".ConvertTo(MFDataType.MFDatatypeInteger, null).IsNULL());
        }

        [Fact]
        public void RecalculationSavesTheCalculatedValue()
        {
            var vault = new Vault("helpers", Guid.NewGuid().ToString("B"));
            int amount = AddProperty(vault, "Amount", MFDataType.MFDatatypeInteger);
            var offer = NewDocument(vault, "Offer", new PropertyValue { PropertyDef = amount, TypedValue = Tv(MFDataType.MFDatatypeInteger, 1) });

            // The function returns 5 for every object; the helper writes it as a new version,
            // which is why the latest version is read below.
            Fenleno.VAF.Helpers.Extensions.PropertyDefExtensions.RecalculatePropertyInObjects(
                vault.PropertyDefOperations.GetPropertyDef(amount), o => 5, new[] { offer });

            var latest = vault.ObjectOperations.GetLatestObjVer(offer.ObjID, false, true);
            Assert.Equal(5, vault.ObjectPropertyOperations.GetProperties(latest).SearchForProperty(amount).TypedValue.Value);
        }

        [Fact]
        public void AnAddedPropertyIsReportedAsOneChange()
        {
            var vault = new Vault("helpers", Guid.NewGuid().ToString("B"));
            int amount = AddProperty(vault, "Amount", MFDataType.MFDatatypeInteger);
            var offer = NewDocument(vault, "Offer");
            vault.ObjectPropertyOperations.SetProperty(offer.ObjVer, new PropertyValue { PropertyDef = amount, TypedValue = Tv(MFDataType.MFDatatypeInteger, 7) });
            var latest = new ObjVerEx(vault, vault.ObjectOperations.GetLatestObjVer(offer.ObjID, false, true));

            // Comparing the latest version against the original lists the added Amount property
            // exactly once.
            Assert.Equal(new[] { amount }, latest.GetChangedProperties(offer).Where(p => p == amount).ToArray());
        }

        [Fact]
        public void AppendedTextGoesToTheEndOfAnExistingValue()
        {
            var vault = new Vault("helpers", Guid.NewGuid().ToString("B"));
            var props = new PropertyValues();
            props.Add(-1, new PropertyValue { PropertyDef = 0, TypedValue = Tv(MFDataType.MFDatatypeText, "Offer") });

            // The text is appended to property 0's existing value instead of being added as
            // another property value, so the collection still holds one entry.
            Fenleno.VAF.Helpers.Extensions.PropertyValue.PropertyValueExtensions.AppendTextValue(props, 0, new[] { " 2" }, vault);

            Assert.Equal(1, props.Count);
            Assert.Equal("Offer 2", props.SearchForProperty(0).TypedValue.DisplayValue);
        }

        [Fact]
        public void ConcatenationReadsAPropertyNamedByItsAlias()
        {
            var vault = new Vault("helpers", Guid.NewGuid().ToString("B"));
            int amount = AddProperty(vault, "Amount", MFDataType.MFDatatypeInteger, "PD.Amount");
            var offer = NewDocument(vault, "Offer", new PropertyValue { PropertyDef = amount, TypedValue = Tv(MFDataType.MFDatatypeInteger, 7) });

            // %PROPERTY_0% is filled by property ID and %PROPERTY_{PD.Amount}% by the alias set in
            // AddProperty, giving "Offer: 7".
            Assert.Equal("Offer: 7", Fenleno.VAF.Helpers.Extensions.PropertyConcatenation.ExpandPropertyConcatenation(offer, "%PROPERTY_0%: %PROPERTY_{PD.Amount}%"));
        }
    }
}
