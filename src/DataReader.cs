/*
 * Wraps a SqlDataReader together with the SQL text that produced it, so that failures while
 * checking for rows, reading or fetching a column are rethrown with that text, or the column name,
 * in the message and the provider error kept as the inner exception. An empty instance from
 * CreateEmpty reports no rows, and its Read returns false at once. Callers loop on Read, pull
 * values through the string indexer, and dispose the wrapper to close the underlying reader.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace SelvoTec
{
    /// <summary>
    /// Throws an exception that has information about the query that was being executed.
    /// </summary>
    public class DataReader : IDisposable
    {
        SqlDataReader _SqlDataReader;
        string _SQLStatement;
        /// <summary>
        /// Set only through CreateEmpty, which also leaves the wrapped reader null.
        /// </summary>
        bool _IsEmpty = false;

        public DataReader(SqlDataReader sqlDataReader, string SQLStatement)
        {
            _SqlDataReader = sqlDataReader;
            _SQLStatement = SQLStatement;
        }

        public static DataReader CreateEmpty()
        {
            return new DataReader(null, string.Empty) { _IsEmpty = true };
        }

        public bool HasRows
        {
            get
            {
                try
                {
                    if (_IsEmpty)
                        return false;

                    else
                        return _SqlDataReader.HasRows;
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("Error trying to execute statement '{0}'", _SQLStatement), ex);
                }
                
            }
        }

        public bool Read()
        {
            try
            {
                // The null check also makes a wrapper built through the public constructor with a
                // null SqlDataReader behave as empty.
                if (_IsEmpty || _SqlDataReader == null)
                    return false;
                else
                    return _SqlDataReader.Read();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error trying to execute statement '{0}'", _SQLStatement), ex);
            }
            
        }

        public object this[string Column]
        {
            get
            {
                try
                {
                    return _SqlDataReader[Column];
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("Error trying to get column '{0}' from statement '{1}'", Column, _SQLStatement), ex);
                }
            }
        }

        public List<string> Columns
        {
            get
            {
                try
                {
                    // Names come back in ordinal order, e.g. a FieldCount of 3 gives the names of
                    // ordinals 0, 1 and 2.
                    return Enumerable.Range(0, _SqlDataReader.FieldCount).Select(_SqlDataReader.GetName).ToList();
                }
                catch (Exception ex)
                {
                    throw new Exception("Could not get columns", ex);
                }
            }
        }

        public bool IsClosed
        {
            get
            {
                return _SqlDataReader.IsClosed;
            }
        }

        public void Dispose()
        {
            // Does nothing when no reader is wrapped, as with CreateEmpty, or when the reader is
            // already closed.
            if (_SqlDataReader != null && !_SqlDataReader.IsClosed)
            {
                _SqlDataReader.Close();
                _SqlDataReader.Dispose();
            }
        }
    }
}
