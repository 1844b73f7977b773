/*
 * Checks whether a SQL Server Compact database can be used and hands out its connection, adapter,
 * builder and command objects typed as the general ADO.NET base classes. Callers can then work
 * through DbConnection and the other base types, whatever the engine.
 */
namespace TorviFen
{
    using System;
    using System.Data;
    using System.Data.SqlServerCe;
    using System.Data.Common;
    using System.IO;

    public static class SqlCe
    {
        public static int SystemCheck()
        {
            SqlCeConnection con = new SqlCeConnection(SqlServer.ConnectionString);
            FileInfo fi = new FileInfo(con.DataSource);

            if (fi.Exists == false)
            {
                // 1 means the file named by Data Source in SqlServer.ConnectionString does not
                // exist; 2 means the table list came back null; 0 means both checks passed.
                return 1;
            }

            if (SqlCe.Tables == null)
            {
                return 2;
            }

            return 0;
        }

        public static string[] Tables
        {
            get { return SqlGen.TableNames("SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES"); }
        }

        public static DbConnection Connection(string cs)
        {
            return new SqlCeConnection(cs);
        }

        public static DbDataAdapter DataAdapter()
        {
            return new SqlCeDataAdapter();
        }

        public static DbCommandBuilder CommandBuilder(DbDataAdapter da)
        {
            // The casts mean these two factories accept only Compact-typed arguments; any other
            // type throws InvalidCastException.
            return new SqlCeCommandBuilder((SqlCeDataAdapter)da);
        }

        public static DbCommand Command(string query, DbConnection con)
        {
            return new SqlCeCommand(query, (SqlCeConnection)con);
        }
    }
}
