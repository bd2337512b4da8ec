/*
 * Opens a SQL Server connection for each instance and runs text queries on it, returning a
 * DataReader over the rows. Create opens the connection at once. Select turns quoted date
 * placeholders into typed parameters, formats any other arguments into the text and keeps the
 * reader it made, refusing a new query while that reader is still open. Dispose releases the
 * reader and then the connection. Errors from opening or querying appear in a message box instead
 * of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Windows;

namespace SelvoTec
{
    public class DataStore : IDisposable
    {
        private static bool _Reachable = true;
        private SqlConnection _SqlConnection;
        /// <summary>
        /// The reader from the latest successful Select; Dispose disposes it along with the
        /// connection.
        /// </summary>
        private DataReader _DataReader;

        private DataStore()
        {
            var connectionString = string.Empty;

            // A non-empty App.ConnectionString takes priority over the Database application
            // setting.
            if (!string.IsNullOrEmpty(App.ConnectionString))
                connectionString = App.ConnectionString;
            else
                connectionString = ConfigurationManager.AppSettings["Database"];

            try
            {
                _SqlConnection = new SqlConnection(_Reachable ? connectionString : string.Empty);
                _SqlConnection.Open();
            }
            catch (Exception ex)
            {
                // When opening fails the store is still returned, so a later Select fails in turn
                // and returns null.
                MessageBox.Show(string.Format("Could not reach database.\r\n\r\n{0}", ex.Message), "TALTETRA Volumes Fetcher", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public static DataStore Create()
        {
            return new DataStore();
        }

        public DataReader Select(string sql, params object[] arguments)
        {
            // Date values are passed as parameters instead of being pasted into the statement
            var parameters = new List<SqlParameter>();
            // Only a DateTime argument whose quoted placeholder appears in the text is moved into
            // a parameter. For example, '{0}' holding a date becomes @p0 of type DateTime2, with
            // the quotes removed as well, and every other argument is left for string.Format.
            for (var index = 0; index < arguments.Length; index++)
            {
                var placeholder = "'{" + index + "}'";
                if (arguments[index] is DateTime && sql.Contains(placeholder))
                {
                    var name = "@p" + index;
                    sql = sql.Replace(placeholder, name);
                    parameters.Add(new SqlParameter(name, SqlDbType.DateTime2) { Value = arguments[index] });
                }
            }

            // With no arguments the text skips string.Format, so braces in it stay literal. In
            // both cases doubled semicolons collapse to one and a quoted 'NULL' becomes the bare
            // keyword.
            var statement = arguments.Length == 0 ? sql.Replace(";;", ";").Replace("'NULL'", "NULL") : string.Format(sql, arguments).Replace(";;", ";").Replace("'NULL'", "NULL");
            try
            {
                using (var sqlCommand = new SqlCommand(statement, _SqlConnection))
                {
                    // The timeout is in seconds, so a query may run for three minutes before it
                    // fails.
                    sqlCommand.CommandTimeout = 180;
                    sqlCommand.Parameters.AddRange(parameters.ToArray());
                    // The check sits inside the try, so a second query while the earlier reader is
                    // open shows the message and returns null.
                    if (_DataReader != null && !_DataReader.IsClosed)
                        throw new Exception("Data reader is currently open - must close before executing command.");
                    _DataReader = new DataReader(sqlCommand.ExecuteReader(), statement);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Could not reach database.\r\n\r\n{0}", ex.Message), "TALTETRA Volumes Fetcher", MessageBoxButton.OK, MessageBoxImage.Hand);
                // On failure the caller gets null, never a reader left from an earlier query.
                return null;
            }

            return _DataReader;
        }

        public void Dispose()
        {
            if (_DataReader != null)
            {
                _DataReader.Dispose();
                _DataReader = null;
            }

            if (_SqlConnection != null)
            {
                _SqlConnection.Close();
                _SqlConnection.Dispose();
                _SqlConnection = null;
            }
        }
    }
}
