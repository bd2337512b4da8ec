using Xunit;

namespace SelvoTec.Tests
{
    /// <summary>
    /// The empty reader that stands in for a query that returned nothing.
    /// </summary>
    public class DataReaderTests
    {
        [Fact]
        public void EmptyReaderHasNoRowsAndDisposesQuietly()
        {
            var reader = DataReader.CreateEmpty();
            Assert.False(reader.HasRows);
            Assert.False(reader.Read());
            reader.Dispose();
        }
    }
}
