namespace TorviFen
{
    using System.Data.Common;
    using System.Data.SqlClient;

    public static class SqlXP
    {
        /// <summary>
        /// Returns 1 when the database SqlServer.Database is not on the server, 2 when it has no
        /// tables, and 0 when it has at least one table.
        /// </summary>
        public static int SystemCheck()
        {
            return SqlGen.ServerCheck("SELECT COUNT(*) FROM sys.databases WHERE name = @db");
        }

        public static string[] Tables
        {
            get { return SqlGen.TableNames("SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE = 'BASE TABLE'"); }
        }

        public static DbConnection Connection(string cs)
        {
            return new SqlConnection(cs);
        }

        public static DbDataAdapter DataAdapter()
        {
            return new SqlDataAdapter();
        }

        public static DbCommandBuilder CommandBuilder(DbDataAdapter da)
        {
            return new SqlCommandBuilder((SqlDataAdapter)da);
        }

        public static DbCommand Command(string query, DbConnection con)
        {
            return new SqlCommand(query, (SqlConnection)con);
        }
    }
}
