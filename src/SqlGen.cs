using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.IO;
using System.Windows.Forms;

namespace TorviFen
{
    /// <summary>
    ///   Generic SQL handler that wraps SQLDB, SQLCE and MySql
    /// </summary>
    public class SqlGen
    {
        // class constructor
        public SqlGen()
        {
            connection = Connection(SqlServer.ConnectionString);
            sqlda = DataAdapter();
        }

        /// <summary>
        ///   Fill a dataset
        ///   For use with multiple tables
        /// </summary>
        /// <param name="query">Valid SQL script</param>
        /// <returns>Dataset</returns>
        public DataSet getDataSet(string query)
        {
            // The adapter is shared by this instance. Each fill replaces the select command and
            // the builder generates update commands from it, so Update applies to the latest
            // query only: the table of an earlier fill is let go.
            sqlda.SelectCommand = Command(query, connection);
            CommandBuilder(sqlda);
            dt = null;
            ds = new DataSet();
            try
            {
                sqlda.Fill(ds);
            }
            catch (Exception ex)
            {
                // On failure null is returned, so callers must check before use. ds keeps the
                // empty new DataSet.
                Utilities.CriticalError("SqlGen001", ex);
                return null;
            }
            return ds;
        }

        /// <summary>
        ///   Fill a datatable and return table
        ///   For use with a single table
        /// </summary>
        /// <param name="query">Valid SQL script</param>
        /// <returns>Table</returns>
        public DataTable getDataTable(string query)
        {
            return getDataTable(query, true);
        }

        /// <summary>
        /// Fill a datatable and return table
        /// For use with a single table
        /// </summary>
        /// <param name="query">Valid SQL script</param>
        /// <param name="catchMsg">If true then display an error message if exception occurs</param>
        /// <returns>Table</returns>
        public DataTable getDataTable(string query, bool catchMsg)
        {
            sqlda.SelectCommand = Command(query, connection);
            CommandBuilder(sqlda);
            ds = null;
            dt = new DataTable();
            try
            {
                sqlda.Fill(dt);
            }
            catch (Exception ex)
            {
                if (catchMsg)
                    Utilities.CriticalError("SqlGen002", ex + Environment.NewLine + query);
                
                // On failure dt has already been replaced by an empty table and null is returned.
                // A later Update then saves nothing from the earlier table.
                return null;
            }
            return dt;
        }

        /// <summary>
        /// Update any changedataset or datatable to the database
        /// </summary>
        /// <param name="none"></param>
        public void Update()
        {
            // Only the most recent fill is kept, and its commands come from its own query.
            if (dt != null) sqlda.Update(dt);
            if (ds != null) sqlda.Update(ds);
        }

        /// <summary>
        /// Check system is installed properly.
        /// This check is mainly for SQLCE installs
        /// </summary>
        /// <returns>int= o if okay, 9 for failed</returns>
        public static int SystemCheck()
        {
            // Server numbers map to engines: 0 Compact, 1 server, 2 MySQL. Any other number counts
            // as failed.
            switch(SqlServer.ServerNo)
            {
                case 0:
                    return SqlCe.SystemCheck();

                case 1:
                    return SqlXP.SystemCheck();

                case 2:
                    return MySql.SystemCheck();

                default:
                    break;
            }
            return 9;
        }

        /// <summary>
        /// To use this installation. Add a single table creation and (probably) an inserts script to your ALDENOR system project.
        /// Each end of statement must end with a semicolon (;) eg 
        /// ( "CREATE TABLE [ProgParameters] (ppVariable nvarchar (10) NOT NULL ,ppValue nvarchar (60) NULL);" +
        /// "CREATE TABLE [Prompts] (prDate datetime NULL ,prPrompt nvarchar (100) NULL);")
        /// </summary>
        /// <param name="tables"></param>
        /// <param name="inserts"></param>
        public static bool install(string tables, string inserts)
        {
            // ensure variables saved
            var d = new SqlGen();

            // create database for compact
            if (SqlServer.SQLCE && SystemCheck() == 0) DeleteTables();
            else
            {
                // For the other engines the database is dropped and recreated, and the tables come
                // from the script.
                CreateDataBase();
                ExecCommand(tables);
            }

            // Any inserts string of 10 characters or less is treated as empty.
            if (inserts.Length > 10) ExecCommand(inserts); // inserts assumed if length greater than 10

            MessageBox.Show("Database re-initialized.", SqlServer.Database + " Install");
            return true;
        }

        /// <summary>
        /// Warn user before re-installing and delete all tables
        /// You must suppy your own table createion and insert scripts.
        /// Each end of statement must end with a semicolon (;) eg 
        /// ( "CREATE TABLE [ProgParameters] (ppVariable nvarchar (10) NOT NULL ,ppValue nvarchar (60) NULL);" +
        /// "CREATE TABLE [Prompts] (prDate datetime NULL ,prPrompt nvarchar (100) NULL);")
        /// </summary>
        /// <param name="none"></param>
        public static bool reinstall(string tables, string inserts)
        {
            var buttonClicked = MessageBox.Show("Are you sure? All data will be lost.", "Re-Install System",
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning,
                MessageBoxDefaultButton.Button2);
            // No is the default button, so pressing Enter does not wipe the data.
            if (buttonClicked != DialogResult.Yes) return false;
            install(tables, inserts);
            return true;
        }

        /// <summary>
        /// Create the database skeleton; tables and identities not added.
        /// </summary>
        /// <param name="none"></param>
        public static void CreateDataBase()
        {
            string query = "";
            DbConnection connection = null;
            try
            {
                if (SqlServer.SQLCE)
                {
                    var en = new SqlCeEngine(SqlServer.ConnectionString);
                    en.CreateDatabase();
                    en.Dispose();
                }
                else
                {
                    connection = Connection(SqlServer.ConnectionStringNoDB);
                    connection.Open();
                    // The server connection has no database named, so it can run drop and create.
                    // SystemCheck returning 0 means the database exists and is dropped first.
                    if (SystemCheck() == 0)
                    {
                        // The database name is concatenated into the statement unquoted.
                        query = "drop database " + SqlServer.Database;
                        DbCommand command = Command(query, connection);
                        command.ExecuteNonQuery();
                    }
                    query = "create database " + SqlServer.Database;
                    {
                        DbCommand command = Command(query, connection);
                        command.ExecuteNonQuery();

                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                if (connection != null) connection.Close();
                Utilities.CriticalError("SqlGenCreate", ex + Environment.NewLine + query);
                return;
            }
        }

        /// <summary>
        /// Execute a query and store records in a csv file
        /// </summary>
        /// <param name="mquery"></param>
        /// <param name="csvFile"></param>
        public static void ExecQuery(string mquery, string outFile, string csvFile)
        {
            ExecQuery(mquery, outFile, csvFile, "");
        }

        /// <summary>
        /// Create a comma delimited file from a query
        /// </summary>
        /// <param name="mquery">Valid SQL Script</param>
        /// <param name="outFile">Output file</param>
        /// <param name="csvFile">Name of csv output file</param>
        /// <returns>false if a statement failed; the failure is written into outFile</returns>
        public static bool ExecQuery(string mquery, string outFile, string csvFile, string tabFile)
        {
            DbConnection connection = Connection(SqlServer.ConnectionString);
            // Statements are split at every ';', including ones inside string literals. A trailing
            // ';' leaves an empty last statement, which is skipped.
            string[] querys = mquery.Split(new char[] { ';' });
            string query = "";
            bool done = true;
            StreamWriter rout = null;
            StreamWriter rcsv = null;
            StreamWriter rtab = null;
            try
            {
                // STREAMWRITER
                rout = new StreamWriter(outFile);
                if (csvFile.Length > 0) rcsv = new StreamWriter(csvFile);
                if (tabFile.Length > 0) rtab = new StreamWriter(tabFile);

                foreach (String q in querys)
                {
                    query = q;
                    if (q.Trim().Length == 0) continue;
                    // The connection opens on first use and stays open across statements. The
                    // readers are closed one by one, so the same connection can be reused.
                    if (connection.State != ConnectionState.Open) connection.Open();
                    DbCommand command = Command(q, connection);
                    DbDataReader dr = command.ExecuteReader();
                    DataTable dt = dr.GetSchemaTable();

                    // find max col sizes based on column name or column size or type
                    var colName = new string[dt.Rows.Count];
                    var colFormat = new string[dt.Rows.Count];
                    var colCSVFormat = new string[dt.Rows.Count];
                    var colTabFormat = new string[dt.Rows.Count];

                    // hold the column size for later use
                    var colsizes = new int[dt.Rows.Count];

                    var types = new Type[dt.Rows.Count];
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Each schema row describes one result column, and the arrays below are
                        // indexed by column ordinal. The reader loop uses dr.FieldCount and
                        // assumes it equals this row count.
                        types[i] = (System.Type)dt.Rows[i]["DataType"];
                        // DEBUG - mySQL counts length of decimal too big
                        int ColumnSize = (int)dt.Rows[i]["ColumnSize"];
                        colName[i] = (string)dt.Rows[i]["ColumnName"];
                        int headSize = colName[i].Length;
                        // Width is the larger of the type's display width and the heading length.
                        // Example: a DateTime column named "Created" gets max(10, 7) = 10.
                        colsizes[i] = ColSize(types[i], ColumnSize, headSize);
                        colFormat[i] = ColFormat(types[i], colsizes[i], headSize);
                        colCSVFormat[i] = CsvColFormat(types[i]);
                        colTabFormat[i] = TabColFormat(types[i]);
                    }

                    // heading - space separated
                    if (tabFile.Length == 0)
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            if (tabFile.Length == 0) 
                                rout.Write(string.Format("{0," + -1 * colsizes[i] + "} ", colName[i]));
                            
                            if (csvFile.Length > 0) rcsv.Write(string.Format("{0}, ", colName[i]));
                        }
                        if (tabFile.Length == 0) rout.WriteLine();
                        if (csvFile.Length > 0) rcsv.WriteLine();

                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            if (tabFile.Length == 0) 
                                rout.Write(string.Format("{0 } ", new string('-', colsizes[i])));
                        }
                        // This sits inside the no-tab branch, so it runs only for the text output.
                        rout.WriteLine();
                    }
                    // results
                    while (dr.Read())
                    {
                        for (int i = 0; i < dr.FieldCount; i++)
                        {
                            // DBNull is checked first because the typed formats such as dd/MM/yyyy
                            // and 0.00 apply only to real values.
                            if (dr[i] == System.DBNull.Value)
                            {
                                string s = "null";
                                if (!QueryControl.ShowNull) s = " ";
                                if (tabFile.Length == 0)
                                    rout.Write(string.Format("{0," + colsizes[i] + "} ", s));
                                    
                                if (csvFile.Length > 0) rcsv.Write(string.Format("{0},", s));
                                // a backup keeps "null" whatever is shown, so restore reads it back as a null
                                if (tabFile.Length > 0) rtab.Write(string.Format("{0}\t", "null"));
                            }
                            else
                            {
                                if (tabFile.Length == 0)
                                    rout.Write(string.Format(colFormat[i], dr[i]));
                                    
                                if (csvFile.Length > 0) rcsv.Write(string.Format(colCSVFormat[i], types[i] == Type.GetType("System.String") ? dr[i].ToString().Replace("\"", "\"\"") : dr[i]));
                                if (tabFile.Length > 0) 
                                    // for "true" bool values mysql tab treats boolean as string, so it's recorded as false
                                    if (types[i] == Type.GetType("System.Boolean"))
                                    {
                                        if ((bool)dr[i]) rtab.Write(string.Format(colTabFormat[i], 1));    // 'true'
                                        else rtab.Write(string.Format(colTabFormat[i], 0));                // 'false'
                                    }
                                    else rtab.Write(string.Format(colTabFormat[i], dr[i]));
                            }
                        }
                        if (tabFile.Length == 0) 
                            rout.WriteLine();
                            
                        if (csvFile.Length > 0) rcsv.WriteLine();
                        if (tabFile.Length > 0) rtab.WriteLine();
                    }
                    dr.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from a statement after earlier output, is written
                // into the text output along with the user, the machine and the statement that
                // failed. The remaining statements are skipped. If rout itself could not be opened
                // there is nowhere to write, and the caller gets the exception.
                if (rout == null) throw;
                done = false;
                rout.WriteLine("extExec: " + Environment.UserDomainName + " " + Environment.MachineName + ex + Environment.NewLine + query + Environment.NewLine + mquery);
            }
            // The files are closed outside the try, so output written before an error is flushed.
            rout.Close();
            if (rcsv != null) rcsv.Close();
            if (rtab != null) rtab.Close();
            connection.Close();
            return done;
        }

        private static int ColSize(Type type, int colsize, int headsize)
        {
            int ss = colsize;
            // Fixed widths: a date in dd/MM/yyyy takes 10 characters and "False" takes 5. Byte
            // arrays and decimals get 10. Unbounded text reports a huge size: it gets 255.
            ss = Math.Min(ss, 255);
            if (type == Type.GetType("System.DateTime")) ss = 10;
            if (type == Type.GetType("System.Decimal")) ss = 10;
            if (type == Type.GetType("System.Boolean")) ss = 5;
            if (type == Type.GetType("System.Byte[]")) ss = 10;
            return Math.Max(ss, headsize);
        }
        /// <summary>
        /// Return format for column of a given size
        /// </summary>
        /// <param name="size"></param>
        /// <returns>string</returns>
        private static string ColFormat(Type type, int colsize, int headsize)
        {
            // compiler cannot optimize switch()  :(  colsize is not a constant
            if (type == Type.GetType("System.DateTime")) return "{0:dd/MM/yyyy} ";
            if (type == Type.GetType("System.String")) return "{0," + -1 * colsize + "} ";
            // This right-aligns in 10 characters with two decimals. Example: 3.5 gives "      3.50
            // ".
            if (type == Type.GetType("System.Decimal")) return "{0,10:0.00} ";
            else return "{0," + colsize + "} ";
        }

        /// <summary>
        /// Return csv column formrat
        /// </summary>
        /// <param name="size"></param>
        /// <returns>string</returns>
        private static string CsvColFormat(Type type)
        {
            if (type == Type.GetType("System.DateTime")) return "{0:dd/MM/yyyy},";
            // Strings are wrapped in quotes; ExecQuery doubles the quotes inside the value.
            if (type == Type.GetType("System.String")) return "\"{0}\",";
            else return "{0},";
        }

        /// <summary>
        /// Return tab column formrat
        /// </summary>
        /// <param name="size"></param>
        /// <returns>string</returns>
        private static string TabColFormat(Type type)
        {
            // The year comes first in backups, so adjustDate and the database can parse them no
            // matter the dd/MM order used for display.
            if (type == Type.GetType("System.DateTime")) return "{0:yyyy/MM/dd}\t";
            if (type == Type.GetType("System.Boolean")) return "{0:0}\t";
            return "{0}\t";
        }

        /// <summary>
        /// Execute sql commands seperated by ';'
        /// </summary>
        /// <param name="mcmd">Command string</param>
        public static void ExecCommand(string mcmd)
        {
            DbConnection connection = Connection(SqlServer.ConnectionString);
            string[] querys = mcmd.Split(new char[] { ';' });
            string query = "";
            try
            {
                foreach (String q in querys)
                {
                    query = q;
                    // A script's statements each end with ';', so the last piece is blank: skip it
                    if (q.Trim().Length == 0) continue;
                    // One connection serves every statement in the script. The first failure stops
                    // the rest and is reported along with the failing statement.
                    if (connection.State != ConnectionState.Open) connection.Open();
                    DbCommand command = Command(q, connection);
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Utilities.CriticalError("ExecCommand: ", ex + Environment.NewLine + query);
            }
            connection.Close();
        }

        /// <summary>
        /// For each table generate a text file of the contents
        /// </summary>
        /// <param name="directory">Destination</param>
        /// <returns>true if successsful</returns>
        public static bool backup(string directory)
        {
            bool done = true;
            foreach (var t in Tables)
            {
                // Each table gets its own tab file named after the table. Restore reads files by
                // this same name.
                var tFile = directory + @"\" + t + ".txt";   // results file
                // Errors are logged to QueryControl.outFile, and the method returns false when a
                // table fails.
                if (!ExecQuery("select * from " + t, QueryControl.outFile, "", tFile)) done = false;
            }
            return done;
        }

        /// <summary>
        /// Run text file with insert statements only
        /// </summary>
        /// <returns>true if successful</returns>
        public static bool restore(string directory)
        {
            return restore(directory, 0);
        }

        /// <summary>
        /// Run text file with insert statements only
        /// </summary>
        /// <returns>true if successful</returns>
        public static bool restore(string directory, int daysAdjust)
        {
            DbConnection connection = Connection(SqlServer.ConnectionString);
            string query = "";
            try
            {
                var tables = Tables;
                if (connection.State != ConnectionState.Open) connection.Open();
                foreach (var t in tables)
                {
                    // the backup file is opened first, so a table without one keeps its contents
                    var file = new StreamReader(directory + @"\" + t + ".txt");

                    ////////////////////
                    // delete contents 
                    query = "DELETE FROM " + t;
                    DbCommand command = Command(query, connection);
                    command.ExecuteNonQuery();

                    ////////////////
                    // get schema -- 
                    // issue: mySQL version 4 does not support TOP, but it does support limit.
                    // but mysql ver 5 supports TOP.  ASP supports ROWNUM only
                    // problem: the following works with all mysql (tested ver4 and ver5) but it would probably be easier to check
                    // your mysql version and if its = ver5 then the query = "select top(1) * from " + new_query (with the 'e' dropped)
                    // and the SchemaTable remains the same.
                    query = "select top(1) * from " + t;
                    string new_query = "select  * from " + t + " limit 1";
                    // Compact and server use TOP(1) and MySQL uses LIMIT 1. Only the schema is
                    // needed, and the reader is closed before the inserts reuse this connection.
                    command = Command(SqlServer.MYSQL ? new_query : query, connection);
                    DbDataReader dr = command.ExecuteReader();
                    DataTable dt = dr.GetSchemaTable();
                    dr.Close();

                    ////////////////////
                    // define columns 
                    var colNames = new string[dt.Rows.Count];
                    var identity = false;    // id col
                    for (var i = 0; i < dt.Rows.Count; i++)
                    {
                        colNames[i] = (string)dt.Rows[i]["ColumnName"];
                        // IsIdentity is read only when the engine is not MySQL, so that column is
                        // assumed to exist for the other two engines. When one identity column is
                        // found, the explicit key values in the file are allowed in.
                        if (!SqlServer.MYSQL && (bool)dt.Rows[i]["IsIdentity"]) identity = true;
                    }

                    ////////////////////
                    // iterate data 
                    
                    if (identity) IdentityInsertOn(connection, true, t);
                    using (file)
                    {
                        string line;
                        while ((line = file.ReadLine()) != null)
                        {
                            var cols = line.Split(new char[] { '\t' });
                            var sep = ",";
                            query = "insert " + t + " (";
                            // The column list is built from the first cols.Length - 1 schema
                            // names, by position. Each backup line ends with a tab, so splitting
                            // leaves an empty last field that is dropped. Example: "5\tabc\t"
                            // splits into 3 parts and yields 2 columns. The file's field order
                            // must therefore match the table's column order.
                            for (int i = 0; i < cols.Length - 1; i++)
                            {
                                if (i == cols.Length - 2) sep = "";
                                query = query + colNames[i] + sep;
                            }
                            query += ") values(";
                            sep = ",";
                            // Math.Max guards an empty line, which splits into one part and would
                            // otherwise ask for a negative array size. That line becomes "insert t
                            // () values(" with no closing parenthesis.
                            var values = new object[Math.Max(cols.Length - 1, 0)];
                            for (int i = 0; i < cols.Length - 1; i++)
                            {
                                if (i == cols.Length - 2) sep = ")";
                                object v = cols[i];
                                // The literal text "null" is how a DBNull was written on backup
                                // when QueryControl.ShowNull is true. With ShowNull false a single
                                // space is written instead, and it comes back as a space string,
                                // not DBNull.
                                if (cols[i] == "null") v = DBNull.Value;    // missing values
                                else if (daysAdjust != 0 && (Type)dt.Rows[i]["DataType"] == Type.GetType("System.DateTime"))
                                {
                                    // adjust date eg rotate next week's lineup to this week
                                    v = adjustDate(cols[i], daysAdjust);    // add adjusted date
                                }
                                values[i] = v;
                                // Values go in as parameters @p0, @p1 and so on, so quotes or
                                // separators inside data do not break the statement. Table and
                                // column names are still concatenated into the text.
                                query = query + "@p" + i + sep;
                            }
                            command = Command(query, connection);
                            for (int i = 0; i < values.Length; i++)
                            {
                                DbParameter p = command.CreateParameter();
                                p.ParameterName = "@p" + i;
                                p.Value = values[i];
                                command.Parameters.Add(p);
                            }
                            command.ExecuteNonQuery();
                        }
                        // This runs only after every line has been read. An exception before it
                        // leaves IDENTITY_INSERT on for this table until the connection ends.
                        if (identity) IdentityInsertOn(connection, false, t);
                    }
                }
            }
            catch (IOException ex)
            {
                // This catches a missing or unreadable table file. The message goes to the console
                // only and the method returns false, while the tables already handled stay as they
                // are.
                Console.WriteLine("SqlCe004 " + ex + " " + query);
                return false;
            }
            catch (Exception ex)
            {
                Utilities.CriticalError("SqlCe004", ex + " " + query);
                return false;
            }
            finally
            {
                connection.Close();
            }
            return true;
        }

        /// <summary>
        /// Adjust date, negative for previous
        /// </summary>
        /// <param name="oldDate">Date string</param>
        /// <param name="daysAdjust">Number of days, can be positive or negative</param>
        /// <returns></returns>
        private static string adjustDate(string oldDate, int daysAdjust)
        {
            if (oldDate == "null") return oldDate;
            // Times are cut to midnight, so the restored value keeps only the date.
            DateTime dt1 = System.DateTime.Parse(oldDate).Date;   //datetime
            DateTime dt2 = dt1.AddDays(daysAdjust);          // adjust sundays occur next sunday
            return string.Format("{0:yyyy/MM/dd}", dt2);          // encode
        }

        /// <summary>
        /// Is column a string type column
        /// </summary>
        /// <param name="type"></param>
        /// <returns>true if string type column</returns>
        private static bool StringTypeColumn(Type type)
        {
            if (type == Type.GetType("System.String")) return true;
            if (type == Type.GetType("System.DateTime")) return true;
            return false;
        }

        /// <summary>
        /// Hack to make table's id field an Identity field
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="b">true to turn on, false to turn off</param>
        /// <param name="table">name</param>
        private static void IdentityInsertOn(DbConnection connection, bool b, String table)
        {
            var status = "ON";
            if (!b) status = "OFF";
            // The table name is concatenated into the statement. A failure is only written to the
            // console.
            var q = "SET IDENTITY_INSERT " + table + " " + status;
            try
            {
                DbCommand command = Command(q, connection);
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Console.WriteLine("IdentityInsertOn:" + ex + "-" + q);
            }
        }

        /// <summary>
        /// Remove contents from tables in list
        /// </summary>
        public static void DeleteTables()
        {
            DbConnection connection = Connection(SqlServer.ConnectionString);
            string query = "";
            try
            {
                var tables = Tables;
                if (connection.State != ConnectionState.Open) connection.Open();
                foreach (var t in tables)
                {
                    query = "DELETE FROM " + t;
                    DbCommand command = Command(query, connection);
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Utilities.CriticalError("SqlGenDeleteTables", ex + " " + query);
            }
            connection.Close();
        }

        public static string[] Tables
        {
            get
            {
                switch (SqlServer.ServerNo)
                {
                    case 0:
                        return SqlCe.Tables;

                    case 1:
                        return SqlXP.Tables;

                    case 2:
                        return MySql.Tables;
                    default:
                        break;
                }
                // For an unknown server number this returns null, and callers that loop over it
                // throw.
                return null;
            }
        }

        /// <summary>
        /// The table names that an engine's query lists in its first column
        /// </summary>
        internal static string[] TableNames(string query)
        {
            SqlGen s = new SqlGen();
            DataTable dt = s.getDataTable(query);
            // An empty schema yields null rather than an empty array, and SystemCheck relies
            // on that to return 2.
            if (dt.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                String[] x = new String[dt.Rows.Count];
                for (int i = 0; i < x.Length; i++)
                {
                    x[i] = dt.Rows[i][0].ToString().Trim();
                }
                return x;
            }
        }

        /// <summary>
        /// System check of a server engine: 1 if the query, which counts databases named @db, finds
        /// no SqlServer.Database, 2 if it has no tables, else 0
        /// </summary>
        internal static int ServerCheck(string query)
        {
            DbConnection connection = Connection(SqlServer.ConnectionStringNoDB);
            connection.Open();
            DbCommand command = Command(query, connection);
            DbParameter p = command.CreateParameter();
            p.ParameterName = "@db";
            p.Value = SqlServer.Database;
            command.Parameters.Add(p);
            int found = Convert.ToInt32(command.ExecuteScalar());
            connection.Close();

            if (found == 0) return 1;
            if (Tables == null) return 2;
            return 0;
        }

        private DbConnection connection;
        private DbDataAdapter sqlda;
        private DataSet ds;
        private DataTable dt;

        public static DbConnection Connection(String cs)
        {
            switch (SqlServer.ServerNo)
            {
                case 0:
                    return SqlCe.Connection(cs);

                case 1:
                    return SqlXP.Connection(cs);

                case 2:
                    return MySql.Connection(cs);
                default:
                    break;
            }
            // As with the other factories, an unknown server number gives null.
            return null;
        }
        public static DbDataAdapter DataAdapter()
        {
            switch (SqlServer.ServerNo)
            {
                case 0:
                    return SqlCe.DataAdapter();

                case 1:
                    return SqlXP.DataAdapter();

                case 2:
                    return MySql.DataAdapter();
                default:
                    break;
            }
            return null;
        }
        public static DbCommandBuilder CommandBuilder(DbDataAdapter da)
        {
            switch (SqlServer.ServerNo)
            {
                case 0:
                    return SqlCe.CommandBuilder(da);

                case 1:
                    return SqlXP.CommandBuilder(da);

                case 2:
                    return MySql.CommandBuilder(da);
                default:
                    break;
            }
            return null;
        }
        public static DbCommand Command(String cmd, DbConnection con)
        {
            switch (SqlServer.ServerNo)
            {
                case 0:
                    return SqlCe.Command(cmd, con);

                case 1:
                    return SqlXP.Command(cmd, con);

                case 2:
                    return MySql.Command(cmd, con);
                default:
                    break;
            }
            return null;
        }
    }

}
