using System.Data;
using SelvoTec.Helpers;
using Xunit;

namespace SelvoTec.Tests
{
    /// <summary>
    /// The AutoPost job as far as it runs without WPF: the switches it reads and the address it
    /// posts yesterday's daily report to.
    /// </summary>
    public class AutoPostTests
    {
        [Fact]
        public void CommandLineAndDailyReportGiveThePostAddress()
        {
            var arguments = ArgsUtils.GetArguments("/AutoPost", "/client", "Acme", "/ConnectionString", "\"Data Source=localhost\"", "/UseImpersonate");
            Assert.True(arguments.HasArgument("AutoPost"));
            Assert.True(arguments.HasArgument("UseImpersonate"));
            Assert.Equal("Data Source=localhost", arguments.GetArgument("ConnectionString"));
            var clientName = arguments.GetArgument("client");

            // The daily report's table holds every cell as a string, as Report fills it.
            var results = new DataTable();
            foreach (var column in new[] { "Workflow", "Processed", "Skipped" })
                results.Columns.Add(column, typeof(string));
            results.Rows.Add("Invoices", "12", "3");
            results.Rows.Add("Claims & Co", "4", "0");

            Assert.Equal("http://localhost:8080/volumes?client=Acme&Workflow=Invoices&Processed=12&Skipped=3&Workflow=Claims%20%26%20Co&Processed=4&Skipped=0", UrlBuilder.GetURL(clientName, results));
        }
    }
}
