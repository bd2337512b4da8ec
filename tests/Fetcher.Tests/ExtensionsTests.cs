using System;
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
            Assert.Equal(0, DBNull.Value.AsInt(0));
            Assert.Equal(0, ((object)null).AsInt(0));
            Assert.Equal(0, "twelve".AsInt(0));
        }

        [Fact]
        public void AsStringGivesTextAndTheDefaultForMissingValues()
        {
            Assert.Equal("12", ((object)12).AsString());
            Assert.Equal(string.Empty, DBNull.Value.AsString());
            Assert.Equal("none", ((object)null).AsString("none"));
        }

        [Fact]
        public void AsBoolParsesTextAndFallsBackToTheDefault()
        {
            Assert.True("True".AsBool(false));
            Assert.True(((object)true).AsBool(false));
            Assert.False("yes".AsBool(false));
            Assert.True(DBNull.Value.AsBool(true));
        }
    }
}
