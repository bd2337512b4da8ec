using System;
using System.Configuration;
using System.Data;
using System.Text;

namespace SelvoTec.Helpers
{
    /// <summary>
    /// Builds the address that AutoPost sends a report to: the PostURL setting with the client
    /// and every cell of the report as query parameters.
    /// </summary>
    public static class UrlBuilder
    {
        public static string GetURL(string ClientName, DataTable Results)
        {
            var url = new StringBuilder(ConfigurationManager.AppSettings["PostURL"]);
            url.Append("?client=").Append(Uri.EscapeDataString(ClientName.AsString()));
            // Rows and columns keep the report's order, so the service can pair each workflow
            // with the figures that follow it.
            foreach (DataRow row in Results.Rows)
            {
                foreach (DataColumn column in Results.Columns)
                {
                    url.Append('&').Append(Uri.EscapeDataString(column.ColumnName)).Append('=').Append(Uri.EscapeDataString(row[column].AsString()));
                }
            }
            return url.ToString();
        }
    }
}
