namespace TorviFen
{
    using System.Data.Common;
    using MySqlConnector;

    public static class MySql
    {
        /// <summary>
        /// Returns 1 when the database SqlServer.Database is not on the server, 2 when it has no
        /// tables, and 0 when it has at least one table.
        /// </summary>
        public static int SystemCheck()
        {
            return SqlGen.ServerCheck("SELECT COUNT(*) FROM INFORMATION_SCHEMA.SCHEMATA WHERE SCHEMA_NAME = @db");
        }

        public static string[] Tables
        {
            get { return SqlGen.TableNames("SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = DATABASE() AND TABLE_TYPE = 'BASE TABLE'"); }
        }

        public static DbConnection Connection(string cs)
        {
            return new MySqlConnection(cs);
        }

        public static DbDataAdapter DataAdapter()
        {
            return new MySqlDataAdapter();
        }

        public static DbCommandBuilder CommandBuilder(DbDataAdapter da)
        {
            return new MySqlCommandBuilder((MySqlDataAdapter)da);
        }

        public static DbCommand Command(string query, DbConnection con)
        {
            return new MySqlCommand(query, (MySqlConnection)con);
        }
    }
}
