// Stand-in for System.Data.OleDb under Mono, which has no OleDb ("OleDb is not implemented").
// Only the members that the program calls, handing the real work on to System.Data.SqlClient:
// the sqloledb connection string becomes SqlClient's and positional '?' markers become named
// parameters bound in order. Windows builds keep the real OleDb classes.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Text;

namespace System.Data.OleDb
{
    /// <summary>
    /// Only VarWChar is defined here, with the same value 202 it has in the real enum, which has
    /// many more members.
    /// </summary>
    public enum OleDbType
    {
        VarWChar = 202,
    }

    /// <summary>
    /// Unlike the real sealed OleDbException, which exposes an Errors collection of provider
    /// errors, this one carries only the message and the SqlException as InnerException.
    /// </summary>
    public class OleDbException : Exception
    {
        public OleDbException(string message, Exception inner) : base(message, inner) { }
    }

    public class OleDbConnection : IDisposable
    {
        internal SqlConnection Inner = new SqlConnection();
        // Kept apart: SqlClient drops the password from Inner.ConnectionString once it is open.
        internal string SqlConnectionString;
        private string connectionString = string.Empty;

        public string ConnectionString
        {
            get { return connectionString; }
            set
            {
                connectionString = value;
                SqlConnectionString = ToSqlClient(value);
                Inner.ConnectionString = SqlConnectionString;
            }
        }

        /// <summary>The last reader opened on this connection, still open until its caller closes it.</summary>
        internal SqlDataReader ActiveReader;

        public ConnectionState State { get { return Inner.State; } }

        public string Database { get { return Inner.Database; } }

        public void Open() { Run(() => { Inner.Open(); return 0; }); }

        public void Close() { Inner.Close(); }

        public void ChangeDatabase(string database) { Run(() => { Inner.ChangeDatabase(database); return 0; }); }

        public void Dispose() { Inner.Dispose(); }

        /// <summary>
        /// provider=sqloledb;data source=..;user id=..;password=..; (or integrated security=sspi)
        /// gives the same keys without the provider, which SqlClient does not know.
        /// </summary>
        private static string ToSqlClient(string oleDb)
        {
            var builder = new DbConnectionStringBuilder();
            builder.ConnectionString = oleDb;
            builder.Remove("provider");
            // Pooling is switched off for every connection, so each Open makes a new server
            // connection, whereas real OleDb connections are pooled by default through OLE DB
            // services.
            builder["pooling"] = false;
            return builder.ConnectionString;
        }

        internal static T Run<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (SqlException e)
            {
                throw new OleDbException(e.Message, e);
            }
        }
    }

    public class OleDbParameter
    {
        internal SqlParameter Inner;

        internal OleDbParameter(SqlParameter inner) { Inner = inner; }

        public object Value
        {
            get { return Inner.Value; }
            set { Inner.Value = value; }
        }
    }

    public class OleDbParameterCollection
    {
        internal readonly List<OleDbParameter> Items = new List<OleDbParameter>();

        public OleDbParameter AddWithValue(string name, object value)
        {
            return Add(new SqlParameter(name, value ?? DBNull.Value));
        }

        /// <summary>
        /// The type argument is ignored, so every parameter added this way is NVarChar, whereas the
        /// real collection keeps the OleDbType it is given.
        /// </summary>
        public OleDbParameter Add(string name, OleDbType type)
        {
            return Add(new SqlParameter(name, SqlDbType.NVarChar));
        }

        public void Clear() { Items.Clear(); }

        private OleDbParameter Add(SqlParameter parameter)
        {
            var p = new OleDbParameter(parameter);
            Items.Add(p);
            return p;
        }
    }

    public class OleDbCommand : IDisposable
    {
        public OleDbConnection Connection { get; set; }
        public string CommandText { get; set; } = string.Empty;
        public int CommandTimeout { get; set; } = 30;
        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        public OleDbDataReader ExecuteReader()
        {
            return ExecuteReader(CommandBehavior.Default);
        }

        public OleDbDataReader ExecuteReader(CommandBehavior behavior)
        {
            return OleDbConnection.Run(() =>
            {
                SqlCommand cmd = Prepare();
                SqlDataReader reader = cmd.ExecuteReader(cmd.Connection == Connection.Inner ? behavior : behavior | CommandBehavior.CloseConnection);
                if (cmd.Connection == Connection.Inner)
                {
                    Connection.ActiveReader = reader;
                }
                return new OleDbDataReader(reader);
            });
        }

        public object ExecuteScalar()
        {
            return OleDbConnection.Run(() => Finish(Prepare(), c => c.ExecuteScalar()));
        }

        public int ExecuteNonQuery()
        {
            return OleDbConnection.Run(() => Finish(Prepare(), c => c.ExecuteNonQuery()));
        }

        /// <summary>
        /// Dispose does nothing in this stub, where each execute builds a new SqlCommand, whereas
        /// the real OleDbCommand releases its provider command here.
        /// </summary>
        public void Dispose() { }

        private T Finish<T>(SqlCommand cmd, Func<SqlCommand, T> call)
        {
            try
            {
                return call(cmd);
            }
            finally
            {
                if (cmd.Connection != Connection.Inner)
                {
                    cmd.Connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds the SqlCommand: each '?' outside quoted text and brackets becomes @p0, @p1, ...
        /// bound to the parameters in the order they were added.
        /// </summary>
        private SqlCommand Prepare()
        {
            var sql = new StringBuilder();
            char quote = '\0';
            int marker = 0;
            foreach (char c in CommandText)
            {
                if (quote != '\0')
                {
                    if (c == quote) quote = '\0';
                    sql.Append(c);
                }
                else if (c == '\'' || c == '"' || c == '[')
                {
                    quote = c == '[' ? ']' : c;
                    sql.Append(c);
                }
                else if (c == '?')
                {
                    sql.Append("@p").Append(marker++);
                }
                else
                {
                    sql.Append(c);
                }
            }
            var cmd = new SqlCommand(sql.ToString(), Connection == null ? null : Connection.Inner);
            // Like sqloledb, a command on a connection whose reader is still open runs on an
            // implicit second connection to the same database.
            if (Connection != null && Connection.ActiveReader != null && !Connection.ActiveReader.IsClosed)
            {
                cmd.Connection = new SqlConnection(Connection.SqlConnectionString);
                cmd.Connection.Open();
                cmd.Connection.ChangeDatabase(Connection.Inner.Database);
            }
            cmd.CommandTimeout = CommandTimeout;
            for (int i = 0; i < marker && i < Parameters.Items.Count; i++)
            {
                SqlParameter given = Parameters.Items[i].Inner;
                cmd.Parameters.Add(new SqlParameter("@p" + i, given.SqlDbType) { Value = given.Value ?? DBNull.Value });
            }
            return cmd;
        }
    }

    /// <summary>
    /// Reader over SqlClient's; a DbDataReader, so DataTable.Load takes it as it is.
    /// </summary>
    public class OleDbDataReader : DbDataReader
    {
        private readonly SqlDataReader inner;

        internal OleDbDataReader(SqlDataReader inner) { this.inner = inner; }

        public override object this[int ordinal] { get { return inner[ordinal]; } }
        public override object this[string name] { get { return inner[name]; } }
        public override int Depth { get { return inner.Depth; } }
        public override int FieldCount { get { return inner.FieldCount; } }
        public override bool HasRows { get { return inner.HasRows; } }
        public override bool IsClosed { get { return inner.IsClosed; } }
        public override int RecordsAffected { get { return inner.RecordsAffected; } }

        public override bool Read() { return OleDbConnection.Run(() => inner.Read()); }
        public override bool NextResult() { return OleDbConnection.Run(() => inner.NextResult()); }
        public override void Close() { inner.Close(); }
        public override DataTable GetSchemaTable() { return inner.GetSchemaTable(); }
        public override string GetName(int ordinal) { return inner.GetName(ordinal); }
        public override int GetOrdinal(string name) { return inner.GetOrdinal(name); }
        public override string GetDataTypeName(int ordinal) { return inner.GetDataTypeName(ordinal); }
        public override Type GetFieldType(int ordinal) { return inner.GetFieldType(ordinal); }
        public override object GetValue(int ordinal) { return inner.GetValue(ordinal); }
        public override int GetValues(object[] values) { return inner.GetValues(values); }
        public override bool IsDBNull(int ordinal) { return inner.IsDBNull(ordinal); }
        public override bool GetBoolean(int ordinal) { return inner.GetBoolean(ordinal); }
        public override byte GetByte(int ordinal) { return inner.GetByte(ordinal); }
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override char GetChar(int ordinal) { return inner.GetChar(ordinal); }
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override DateTime GetDateTime(int ordinal) { return inner.GetDateTime(ordinal); }
        public override decimal GetDecimal(int ordinal) { return inner.GetDecimal(ordinal); }
        public override double GetDouble(int ordinal) { return inner.GetDouble(ordinal); }
        public override float GetFloat(int ordinal) { return inner.GetFloat(ordinal); }
        public override Guid GetGuid(int ordinal) { return inner.GetGuid(ordinal); }
        public override short GetInt16(int ordinal) { return inner.GetInt16(ordinal); }
        public override int GetInt32(int ordinal) { return inner.GetInt32(ordinal); }
        public override long GetInt64(int ordinal) { return inner.GetInt64(ordinal); }
        public override string GetString(int ordinal) { return inner.GetString(ordinal); }
        public override IEnumerator GetEnumerator() { return inner.GetEnumerator(); }
    }
}
