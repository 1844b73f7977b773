// Stand-in for SQL Server Compact's System.Data.SqlServerCe, which is Windows-only and served by no
// package registry. It holds only the members TorviFen calls and hands the work to Mono.Data.Sqlite:
// a .sdf file here is an SQLite database file. SQL that TorviFen sends to Compact and SQLite lacks is
// translated before it runs (see SqlCeCommand.Translate).
namespace System.Data.SqlServerCe
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Globalization;
    using System.IO;
    using System.Text.RegularExpressions;
    using Mono.Data.Sqlite;

    public sealed class SqlCeConnection : DbConnection
    {
        internal readonly SqliteConnection Inner = new SqliteConnection();
        private String connectionString = "";

        public SqlCeConnection(String connectionString)
        {
            this.connectionString = connectionString;
        }

        public override String ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value; }
        }

        /// <summary>The "Data Source" file of the connection string; the connection need not be open.</summary>
        public override String DataSource
        {
            get
            {
                object file;
                var b = new DbConnectionStringBuilder();
                b.ConnectionString = connectionString;
                return b.TryGetValue("Data Source", out file) ? (String)file : "";
            }
        }

        public override String Database { get { return ""; } }
        public override String ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }

        public override void ChangeDatabase(String databaseName)
        {
            throw new NotSupportedException();
        }

        /// <summary>As in SQL Compact, a missing database file is an error, never a new database.</summary>
        public override void Open()
        {
            if (!File.Exists(DataSource))
                throw new InvalidOperationException("The database file cannot be found. [ File name = " + DataSource + " ]");
            Inner.ConnectionString = "Data Source=" + DataSource;
            Inner.Open();
        }

        public override void Close()
        {
            Inner.Close();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return Inner.BeginTransaction(isolationLevel);
        }

        protected override DbCommand CreateDbCommand()
        {
            return new SqlCeCommand("", this);
        }
    }

    public sealed class SqlCeCommand : DbCommand
    {
        private readonly SqliteCommand inner = new SqliteCommand();
        private SqlCeConnection connection;

        public SqlCeCommand(String commandText, SqlCeConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public override String CommandText { get; set; }
        public override Int32 CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set { connection = (SqlCeConnection)value; inner.Connection = connection == null ? null : connection.Inner; }
        }

        protected override DbParameterCollection DbParameterCollection { get { return inner.Parameters; } }

        protected override DbTransaction DbTransaction
        {
            get { return inner.Transaction; }
            set { inner.Transaction = (SqliteTransaction)value; }
        }

        public override void Cancel()
        {
            inner.Cancel();
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            return inner.CreateParameter();
        }

        public override int ExecuteNonQuery()
        {
            Translate();
            return inner.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            Translate();
            return inner.ExecuteScalar();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            Translate();
            return new SqlCeDataReader(inner.ExecuteReader(behavior));
        }

        private const RegexOptions Sql = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        private const String Tables =
            "(SELECT name AS TABLE_NAME FROM sqlite_master WHERE type = 'table' AND substr(name, 1, 7) <> 'sqlite_')";

        private const String Columns =
            "(SELECT m.name AS TABLE_NAME, p.cid + 1 AS ORDINAL_POSITION, p.name AS COLUMN_NAME," +
            " lower(trim(CASE WHEN instr(p.type, '(') > 0 THEN substr(p.type, 1, instr(p.type, '(') - 1) ELSE p.type END)) AS DATA_TYPE," +
            " CASE WHEN p.type LIKE '%char%(%' THEN CAST(substr(p.type, instr(p.type, '(') + 1) AS INTEGER) END AS CHARACTER_MAXIMUM_LENGTH" +
            " FROM sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type = 'table' AND substr(m.name, 1, 7) <> 'sqlite_')";

        /// <summary>
        /// Rewrites what SQL Compact takes and SQLite lacks: the INFORMATION_SCHEMA views, convert(nchar(n), x)
        /// (padded or cut to n characters), select top(n), insert without into, and set identity_insert
        /// (SQLite always takes explicit key values). Backup's yyyy/MM/dd date values are bound as dates.
        /// </summary>
        private void Translate()
        {
            String sql = CommandText;
            sql = Regex.Replace(sql, @"INFORMATION_SCHEMA\.TABLES\b", Tables, Sql);
            sql = Regex.Replace(sql, @"INFORMATION_SCHEMA\.COLUMNS\b", Columns, Sql);
            // In this stub, convert(nchar(3), name) becomes substr(name || '   ', 1, 3), so 'AB'
            // gives 'AB ' and 'ABCDE' gives 'ABC'. An argument that holds parentheses, as in
            // convert(nchar(3), upper(x)), does not match and is left unchanged.
            sql = Regex.Replace(sql, @"convert\s*\(\s*n?char\s*\(\s*(\d+)\s*\)\s*,\s*([^()]+?)\s*\)", m =>
                "substr(" + m.Groups[2].Value + " || '" + new String(' ', Int32.Parse(m.Groups[1].Value)) + "', 1, " + m.Groups[1].Value + ")", Sql);
            // For example, "select top(5) a from t" becomes "select  a from t limit 5". Only a top
            // right after the first select of the text is rewritten, and limit goes after all of
            // the remaining text.
            sql = Regex.Replace(sql, @"^(\s*select\s+)top\s*\(?\s*(\d+)\s*\)?(.*)$", "$1$3 limit $2", Sql);
            sql = Regex.Replace(sql, @"^(\s*insert\s+)(?!into\b)", "$1into ", Sql);
            // Singleline lets .* run to the end of the text, so a command that begins with set
            // identity_insert is replaced whole by a query that does nothing.
            sql = Regex.Replace(sql, @"^\s*set\s+identity_insert\b.*$", "select 0", Sql);
            inner.CommandText = sql;

            DateTime date;
            foreach (SqliteParameter p in inner.Parameters)
                if (p.Value is String && DateTime.TryParseExact((String)p.Value, "yyyy/MM/dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                {
                    p.DbType = DbType.DateTime;
                    p.Value = date;
                }
        }
    }

    /// <summary>
    /// Holds a whole result in memory. Its schema table is SQLite's, with IsIdentity (an autoincrement
    /// key) added, an expression's unknown type taken from its values, and a size that SQLite does not
    /// know (an expression, unsized text) set to the longest value's length.
    /// </summary>
    public sealed class SqlCeDataReader : DbDataReader
    {
        private readonly DataTable schema;
        private readonly List<object[]> rows = new List<object[]>();
        private readonly int recordsAffected;
        private int row = -1;
        private bool closed;

        internal SqlCeDataReader(SqliteDataReader reader)
        {
            schema = reader.GetSchemaTable();
            while (reader.Read())
            {
                var values = new object[reader.FieldCount];
                reader.GetValues(values);
                rows.Add(values);
            }
            reader.Close();
            recordsAffected = reader.RecordsAffected;

            schema.Columns.Add("IsIdentity", typeof(bool));
            foreach (DataRow column in schema.Rows)
            {
                column["IsIdentity"] = column["IsAutoIncrement"];
                int ordinal = (int)column["ColumnOrdinal"];
                if ((Type)column["DataType"] == typeof(object))
                    foreach (var values in rows)
                        if (values[ordinal] != DBNull.Value) { column["DataType"] = values[ordinal].GetType(); break; }
                if ((int)column["ColumnSize"] != Int32.MaxValue) continue;
                int size = 0;
                foreach (var values in rows)
                    size = Math.Max(size, Convert.ToString(values[ordinal], CultureInfo.CurrentCulture).Length);
                column["ColumnSize"] = size;
            }
        }

        public override DataTable GetSchemaTable() { return schema; }
        /// <summary>
        /// This stub ignores Close here. SQL Server Compact throws when a closed reader is read.
        /// </summary>
        public override bool Read() { return ++row < rows.Count; }
        public override bool NextResult() { return false; }
        public override void Close() { closed = true; }
        public override bool IsClosed { get { return closed; } }
        public override int Depth { get { return 0; } }
        public override int FieldCount { get { return schema.Rows.Count; } }
        public override bool HasRows { get { return rows.Count > 0; } }
        public override int RecordsAffected { get { return recordsAffected; } }
        public override object this[int ordinal] { get { return GetValue(ordinal); } }
        public override object this[String name] { get { return GetValue(GetOrdinal(name)); } }
        public override String GetName(int ordinal) { return (String)schema.Rows[ordinal]["ColumnName"]; }
        public override Type GetFieldType(int ordinal) { return (Type)schema.Rows[ordinal]["DataType"]; }
        /// <summary>
        /// Gives the .NET type name, such as Int64, in this stub, where SQL Server Compact gives
        /// the column's SQL type name.
        /// </summary>
        public override String GetDataTypeName(int ordinal) { return GetFieldType(ordinal).Name; }
        public override object GetValue(int ordinal) { return rows[row][ordinal]; }
        public override bool IsDBNull(int ordinal) { return GetValue(ordinal) == DBNull.Value; }
        public override bool GetBoolean(int ordinal) { return Convert.ToBoolean(GetValue(ordinal)); }
        public override byte GetByte(int ordinal) { return Convert.ToByte(GetValue(ordinal)); }
        public override char GetChar(int ordinal) { return Convert.ToChar(GetValue(ordinal)); }
        public override DateTime GetDateTime(int ordinal) { return Convert.ToDateTime(GetValue(ordinal)); }
        public override decimal GetDecimal(int ordinal) { return Convert.ToDecimal(GetValue(ordinal)); }
        public override double GetDouble(int ordinal) { return Convert.ToDouble(GetValue(ordinal)); }
        public override float GetFloat(int ordinal) { return Convert.ToSingle(GetValue(ordinal)); }
        public override Guid GetGuid(int ordinal) { return (Guid)GetValue(ordinal); }
        public override short GetInt16(int ordinal) { return Convert.ToInt16(GetValue(ordinal)); }
        public override int GetInt32(int ordinal) { return Convert.ToInt32(GetValue(ordinal)); }
        public override long GetInt64(int ordinal) { return Convert.ToInt64(GetValue(ordinal)); }
        public override String GetString(int ordinal) { return Convert.ToString(GetValue(ordinal)); }
        public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }

        public override int GetOrdinal(String name)
        {
            for (int i = 0; i < FieldCount; i++)
                if (String.Equals(GetName(i), name, StringComparison.OrdinalIgnoreCase)) return i;
            throw new IndexOutOfRangeException(name);
        }

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            Array.Copy(rows[row], values, n);
            return n;
        }

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            var data = (byte[])GetValue(ordinal);
            if (buffer == null) return data.Length;
            int n = (int)Math.Max(0, Math.Min(length, data.Length - dataOffset));
            Array.Copy(data, dataOffset, buffer, bufferOffset, n);
            return n;
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            var data = GetString(ordinal).ToCharArray();
            if (buffer == null) return data.Length;
            int n = (int)Math.Max(0, Math.Min(length, data.Length - dataOffset));
            Array.Copy(data, dataOffset, buffer, bufferOffset, n);
            return n;
        }
    }

    public sealed class SqlCeDataAdapter : DbDataAdapter
    {
        public event EventHandler<RowUpdatingEventArgs> RowUpdating;

        protected override void OnRowUpdating(RowUpdatingEventArgs value)
        {
            if (RowUpdating != null) RowUpdating(this, value);
        }
    }

    /// <summary>Makes the insert, update and delete commands of an adapter from its select command.</summary>
    public sealed class SqlCeCommandBuilder : DbCommandBuilder
    {
        public SqlCeCommandBuilder(SqlCeDataAdapter adapter)
        {
            QuotePrefix = "[";
            QuoteSuffix = "]";
            // SQLite keeps dates as text, so rows are found by their key alone.
            ConflictOption = ConflictOption.OverwriteChanges;
            DataAdapter = adapter;
        }

        protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause)
        {
        }

        protected override String GetParameterName(int parameterOrdinal) { return "@p" + parameterOrdinal; }
        protected override String GetParameterName(String parameterName) { return "@" + parameterName; }
        protected override String GetParameterPlaceholder(int parameterOrdinal) { return "@p" + parameterOrdinal; }

        protected override void SetRowUpdatingHandler(DbDataAdapter adapter)
        {
            // Called with the builder's own adapter to let go of it, and with a new one to take it on.
            if (adapter == DataAdapter) ((SqlCeDataAdapter)adapter).RowUpdating -= Updating;
            else ((SqlCeDataAdapter)adapter).RowUpdating += Updating;
        }

        private void Updating(object sender, RowUpdatingEventArgs e)
        {
            RowUpdatingHandler(e);
        }
    }

    public sealed class SqlCeEngine : IDisposable
    {
        private readonly String connectionString;

        public SqlCeEngine(String connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>Makes a new, empty database file; an existing file is an error.</summary>
        public void CreateDatabase()
        {
            String file = new SqlCeConnection(connectionString).DataSource;
            if (File.Exists(file))
                throw new InvalidOperationException("The database file already exists. [ File name = " + file + " ]");
            SqliteConnection.CreateFile(file);
        }

        public void Dispose()
        {
        }
    }
}
