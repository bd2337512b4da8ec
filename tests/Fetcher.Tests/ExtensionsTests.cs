/*
 * Checks that AsInt, AsString and AsBool return their value when it converts and the given default
 * for null, DBNull or text that does not parse. It also checks that ToNullableDateTime writes a
 * quoted, culture-independent timestamp, or NULL for DateTime.MinValue.
 */
using System;
using System.Globalization;
using Xunit;

namespace SelvoTec.Tests
{
    /// <summary>
    /// The conversions that Report uses for every cell and for its totals.
    /// </summary>
    public class ExtensionsTests
    {
        [Fact]
        public void AsIntReadsNumbersAndFallsBackToTheDefault()
        {
            Assert.Equal(12, ((object)12).AsInt(0));
            Assert.Equal(12, "12".AsInt(0));
            // DBNull and null both count as missing and give the default.
            Assert.Equal(0, DBNull.Value.AsInt(0));
            Assert.Equal(0, ((object)null).AsInt(0));
            // Text that does not parse gives the default instead of throwing.
            Assert.Equal(0, "twelve".AsInt(0));
        }

        [Fact]
        public void AsStringGivesTextAndTheDefaultForMissingValues()
        {
            Assert.Equal("12", ((object)12).AsString());
            // With no default argument, AsString gives an empty string for DBNull.
            Assert.Equal(string.Empty, DBNull.Value.AsString());
            Assert.Equal("none", ((object)null).AsString("none"));
        }

        [Fact]
        public void AsBoolParsesTextAndFallsBackToTheDefault()
        {
            Assert.True("True".AsBool(false));
            Assert.True(((object)true).AsBool(false));
            // "yes" does not parse as a bool, so the default false comes back.
            Assert.False("yes".AsBool(false));
            Assert.True(DBNull.Value.AsBool(true));
        }

        [Fact]
        public void SqlDateTextIsTheSameInEveryCulture()
        {
            // The culture is saved and restored in finally, so later tests on this thread do not
            // run under de-DE even when an assertion fails.
            var culture = CultureInfo.CurrentCulture;
            try
            {
                // Day-first, with dots: the server would misread or reject this culture's text.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                var date = new DateTime(2026, 3, 4, 8, 5, 0, DateTimeKind.Utc);
                // The text is quoted for use in SQL, year-first with a T separator and three-digit
                // milliseconds, and the DateTime and DateTime? overloads agree.
                Assert.Equal("'2026-03-04T08:05:00.000'", date.ToNullableDateTime());
                Assert.Equal("'2026-03-04T08:05:00.000'", ((DateTime?)date).ToNullableDateTime());
                // DateTime.MinValue gives unquoted NULL.
                Assert.Equal("NULL", DateTime.MinValue.ToNullableDateTime());
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
