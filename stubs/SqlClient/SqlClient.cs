// Stand-in for SQL Server as System.Data.SqlClient reaches it: hands every call on to SQLite through
// Mono.Data.Sqlite. The server name (Data Source or server=) is a folder; each database (Initial Catalog
// or database=) is the SQLite file <database>.db in it. Linked as source into each project that uses
// SqlClient, so that it wins over the framework's System.Data (CS0436). Only the members called here.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlClient
{
    public class SqlConnection : IDisposable
    {
        internal SqliteConnection inner;

        public SqlConnection(string connectionString)
        {
            string server = null, database = null;
            foreach (string part in connectionString.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq < 0) continue;
                string key = part.Substring(0, eq).Trim().ToLowerInvariant(), value = part.Substring(eq + 1).Trim();
                if (key == "data source" || key == "server") server = value;
                if (key == "initial catalog" || key == "database") database = value;
            }
            if (!Directory.Exists(server ?? ""))
                throw new ArgumentException("A network-related error occurred: server '" + server + "' was not found.");
            inner = new SqliteConnection("Data Source=" + Path.Combine(server, database + ".db"));
        }

        public ConnectionState State { get { return inner.State; } }

        public void Open() { inner.Open(); }

        public void Close() { inner.Close(); }

        public void Dispose() { inner.Dispose(); }

        public SqlTransaction BeginTransaction() { return new SqlTransaction(inner.BeginTransaction()); }
    }

    public class SqlTransaction
    {
        internal SqliteTransaction inner;

        internal SqlTransaction(SqliteTransaction inner) { this.inner = inner; }

        public void Commit() { inner.Commit(); }

        public void Rollback() { inner.Rollback(); }
    }

    public class SqlParameterCollection
    {
        internal List<KeyValuePair<string, object>> items = new List<KeyValuePair<string, object>>();

        public void AddWithValue(string parameterName, object value)
        {
            items.Add(new KeyValuePair<string, object>(parameterName, value ?? DBNull.Value));
        }
    }

    public class SqlCommand : IDisposable
    {
        private SqlParameterCollection parameters = new SqlParameterCollection();

        public SqlCommand() { }

        public SqlCommand(string commandText, SqlConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public SqlConnection Connection { get; set; }
        public SqlTransaction Transaction { get; set; }
        public string CommandText { get; set; }
        public SqlParameterCollection Parameters { get { return parameters; } }

        private SqliteCommand Build()
        {
            // SQL Server refuses an empty command text, though it runs a blank batch.
            if (string.IsNullOrEmpty(CommandText))
                throw new InvalidOperationException("ExecuteScalar: CommandText property has not been initialized");
            SqliteCommand command = new SqliteCommand(CommandText, Connection.inner);
            if (Transaction != null) command.Transaction = Transaction.inner;
            foreach (KeyValuePair<string, object> item in parameters.items)
                command.Parameters.AddWithValue(item.Key, item.Value);
            return command;
        }

        public object ExecuteScalar() { using (SqliteCommand command = Build()) return command.ExecuteScalar(); }

        public int ExecuteNonQuery() { using (SqliteCommand command = Build()) return command.ExecuteNonQuery(); }

        public IDataReader ExecuteReader() { return Build().ExecuteReader(); }

        public void Dispose() { }
    }
}
