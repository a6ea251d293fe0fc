/*
 * Pins the conversion helpers from Fenleno.Common. Text and numbers become int or long by way of a
 * double, and bool accepts words only. Null and database null give null. Bad input throws
 * ConversionException, and the Try variants give null instead.
 */
using System;
using Fenleno.Common;
using Xunit;

namespace Fenleno.ExtensionKit.Tests
{
    // Fenleno.Common: conversions and number checks.
    public class CommonConvertTests
    {
        [Fact]
        public void ConvertsTextAndNumbersThroughDoubleWithBankersRounding()
        {
            // 12.7 rounds up to 13, while 2.5 gives 2 and 5.5 gives 6: halves go to the even
            // neighbour, not always up.
            Assert.Equal(13, "12.7".ConvertToInt());
            Assert.Equal(2, 2.5.ConvertToInt());
            Assert.Equal(6L, "5.5".ConvertToLong());
            Assert.Null(((object)null).ConvertToInt());
        }

        [Fact]
        public void DatabaseNullConvertsToNullLikeTheOtherNumbers()
        {
            Assert.Null(DBNull.Value.ConvertToInt());
            Assert.Null(DBNull.Value.ConvertToLong());
        }

        [Fact]
        public void TryConvertTurnsFailuresIntoNull()
        {
            Assert.Throws<ConversionException>(() => "abc".ConvertToInt());
            Assert.Null("abc".TryConvertToInt());
            // int.MaxValue plus 10 overflows an int, so overflow also gives null.
            Assert.Null(((double)int.MaxValue + 10).TryConvertToInt());
        }

        [Fact]
        public void BoolAcceptsYesNoButNotNumbers()
        {
            Assert.True("YES".ConvertToBool());
            Assert.False(" false ".ConvertToBool());
            // YES is read regardless of case and the padded false is trimmed, but the number 1
            // throws instead of meaning true.
            Assert.Throws<ConversionException>(() => 1.ConvertToBool());
        }

        [Fact]
        public void DateDropsTheTime()
        {
            Assert.Equal(new DateTime(2020, 5, 1), new DateTime(2020, 5, 1, 13, 45, 0).ConvertToDate());
        }

        [Fact]
        public void NumberChecksCountOnlyBuiltInNumericTypes()
        {
            Assert.True(((object)3u).IsWholeNumber());
            Assert.True(1.5m.IsFloatingPointNumber());
            Assert.False("12".IsNumeric());
            Assert.False('a'.IsNumeric());
        }
    }
}
