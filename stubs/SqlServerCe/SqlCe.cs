// Stand-in for System.Data.SqlServerCe (SQL Server Compact 4, Windows-native, not served by a package registry):
// the ADO.NET members that IxleDex.Model.Database calls, named as SQL CE names them, handing on to SQLite
// through Microsoft.Data.Sqlite (the system libsqlite3). Errors of the store come out as SqlCeException.
using System;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeException : DbException
    {
        internal SqlCeException(SqliteException inner) : base(inner.Message, inner) { }
    }

    public class SqlCeEngine
    {
        private readonly string connectionString;

        public SqlCeEngine(string connectionString)
        {
            this.connectionString = connectionString;
        }

        // Creates the (empty) database file
        public void CreateDatabase()
        {
            // Opening the connection creates the file only when it is missing and leaves an
            // existing file as it is. SQL Server Compact's CreateDatabase throws when the database
            // file already exists.
            using (var connection = new SqlCeConnection(connectionString))
            {
                connection.Open();
            }
        }
    }

    public class SqlCeConnection : IDisposable
    {
        internal readonly SqliteConnection Connection;

        static SqlCeConnection()
        {
            SQLitePCL.Batteries_V2.Init();
        }

        public SqlCeConnection(string connectionString)
        {
            // SQL CE keeps no pool: the file is closed with the connection
            Connection = new SqliteConnection(new SqliteConnectionStringBuilder(connectionString) { Pooling = false }.ToString());
        }

        public void Open()
        {
            try
            {
                Connection.Open();
            }
            catch (SqliteException e)
            {
                throw new SqlCeException(e);
            }
        }

        public SqlCeTransaction BeginTransaction()
        {
            try
            {
                return new SqlCeTransaction(Connection.BeginTransaction());
            }
            catch (SqliteException e)
            {
                throw new SqlCeException(e);
            }
        }

        public void Dispose()
        {
            Connection.Dispose();
        }
    }

    public class SqlCeTransaction : IDisposable
    {
        internal readonly SqliteTransaction Transaction;

        internal SqlCeTransaction(SqliteTransaction transaction)
        {
            Transaction = transaction;
        }

        public void Commit()
        {
            try
            {
                Transaction.Commit();
            }
            catch (SqliteException e)
            {
                throw new SqlCeException(e);
            }
        }

        // Rolls back when not committed
        public void Dispose()
        {
            Transaction.Dispose();
        }
    }

    public class SqlCeParameterCollection
    {
        private readonly SqliteParameterCollection parameters;

        internal SqlCeParameterCollection(SqliteParameterCollection parameters)
        {
            this.parameters = parameters;
        }

        public void AddWithValue(string parameterName, object value)
        {
            parameters.AddWithValue(parameterName, value);
        }

        public void Clear()
        {
            parameters.Clear();
        }
    }

    public class SqlCeCommand : IDisposable
    {
        private readonly SqliteCommand command;

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            command = new SqliteCommand(commandText, connection.Connection);
            Parameters = new SqlCeParameterCollection(command.Parameters);
        }

        public SqlCeParameterCollection Parameters { get; private set; }

        public string CommandText
        {
            set { command.CommandText = value; }
        }

        public SqlCeTransaction Transaction
        {
            set { command.Transaction = value.Transaction; }
        }

        public int ExecuteNonQuery()
        {
            try
            {
                return command.ExecuteNonQuery();
            }
            catch (SqliteException e)
            {
                throw new SqlCeException(e);
            }
        }

        public object ExecuteScalar()
        {
            try
            {
                return command.ExecuteScalar();
            }
            catch (SqliteException e)
            {
                throw new SqlCeException(e);
            }
        }

        public SqlCeDataReader ExecuteReader()
        {
            try
            {
                return new SqlCeDataReader(command.ExecuteReader());
            }
            catch (SqliteException e)
            {
                throw new SqlCeException(e);
            }
        }

        public void Dispose()
        {
            command.Dispose();
        }
    }

    public class SqlCeDataReader : IDisposable
    {
        private readonly SqliteDataReader reader;

        internal SqlCeDataReader(SqliteDataReader reader)
        {
            this.reader = reader;
        }

        public bool Read()
        {
            try
            {
                return reader.Read();
            }
            catch (SqliteException e)
            {
                throw new SqlCeException(e);
            }
        }

        public bool IsDBNull(int ordinal) { return reader.IsDBNull(ordinal); }
        public Guid GetGuid(int ordinal) { return reader.GetGuid(ordinal); }
        public int GetInt32(int ordinal) { return reader.GetInt32(ordinal); }
        public byte GetByte(int ordinal) { return reader.GetByte(ordinal); }
        public double GetDouble(int ordinal) { return reader.GetDouble(ordinal); }
        public bool GetBoolean(int ordinal) { return reader.GetBoolean(ordinal); }
        public string GetString(int ordinal) { return reader.GetString(ordinal); }
        public DateTime GetDateTime(int ordinal) { return reader.GetDateTime(ordinal); }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
