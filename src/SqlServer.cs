/*
 * Holds the chosen database engine and its connection settings as static state shared by the whole
 * program. servno indexes the parallel arrays, with 0 for SQL Compact, 1 for SQL Express and 2 for
 * MySQL. ServerName and Server read the arrays at that index, and the SQLCE, SQLXP and MYSQL flags
 * each test for one value. ConnectionString and Dictionary switch on the same number, so ServerNo
 * should be set before any of these are read.
 */
namespace TorviFen
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    public static class SqlServer
    {
        /// <summary>
        /// Nothing checks the range, so a value outside 0–2 makes ServerName and Server throw
        /// IndexOutOfRangeException; ConnectionStringNoDB and Dictionary return "" and null
        /// instead.
        /// </summary>
        private static int servno = 0;

        private static String[] avail = { "0=SQL Compact", "1=SQL Express", "2=MySQL" };
        private static String[] servname = { "SQL Compact", "SQL Express", "MySQL"};
        public static bool [] Available = { true, true, true};
        /// <summary>
        /// The MySQL entry starts as the user's domain name and is used as the host in the MySQL
        /// connection string.
        /// </summary>
        private static String[] serv = { "", @"(local)\SQLExpress", Environment.UserDomainName };
        private static String ceconnstring = "";
        private static String user = "aldenor";
        private static String psw = "<password>";
        private static String db = "";

        public static String[] AvailableServers
        {
            get {return servname;}
        }

        public static String[] AvailableServersWithNos
        {
            get {return avail;}
        }
        public static bool SQLCE
        {
            get { if (servno != 0) { return false; } else { return true; } }
        }

        public static bool SQLXP
        {
            get { if (servno != 1) { return false; } else { return true; } }
        }

        public static bool MYSQL
        {
            get { if (servno != 2) { return false; } else { return true; } }
        }

        public static int ServerNo
        {
            get { return servno; }
            set { servno = value; }
        }

        public static String ServerName
        {
            get { return servname[servno]; }
        }

        public static String Server
        {
            get { return serv[servno]; }
            // Writes into the slot for the current engine only; the Express connection string has
            // its own server text and does not read this slot.
            set { serv[servno] = value; }
        }

        public static String ConnectionStringNoDB
        {
            get { switch (ServerNo)
                {
                    case 0: return "";
                    case 1: return @"server=(local)\SQLExpress;Trusted_Connection=yes;database=";
                    case 2: return "server=" +serv[2]+ ";user="+user+";Password=" + psw + ";database=";
                    default: return "";
                }
            }
        }


        public static String ConnectionString
        {
            // For example, with ServerNo 1 and Database "Sales" this gives
            // server=(local)\SQLExpress;Trusted_Connection=yes;database=Sales, while Compact
            // ignores Database and uses CeConnString whole.
            get { if (SQLCE) { return ceconnstring; } else { return ConnectionStringNoDB + db; } }
        }

        public static String CeConnString
        {
            get { return ceconnstring; }
            set { ceconnstring = value; }
        }

        public static String Database
        {
            get { return db; }
            set { db = value; }
        }

        public static String MYSQLUser
        {
            get { return user; }
            set { user = value; }
        }

        public static String MYSQLPsw
        {
            get { return psw; }
            set { psw = value; }
        }

        public static String Dictionary
        {
            get {
                // Both SQL Server engines share one dictionary query because both expose
                // INFORMATION_SCHEMA.COLUMNS in the same form.
                switch (ServerNo)
                {
                    case 0: return SQLDictionary;
                    case 1: return SQLDictionary;
                    case 2: return MySQLDictionary;
                    default: return null;
                }
            }
        }

        private static String SQLDictionary
        {
            // The first statement returns an empty column whose quoted heading is the database
            // name, with any " doubled inside that heading. The second pads or cuts each field to
            // a fixed nchar width (20, 3, 20, 13, 4) so the columns line up in text output.
            get { return "Select '' \"" + Database.Replace("\"", "\"\"") + " - Data Dictionary\";" +
                    @" select convert(nchar(20),Table_Name) ""Table"", Convert(nchar(3),Ordinal_Position) ""No."", convert(nchar(20),Column_name) ""Column"", convert(nchar(13),Data_Type) ""Type"", Convert(nchar(4),CHARACTER_MAXIMUM_LENGTH) ""Length"" from INFORMATION_SCHEMA.COLUMNS";
            }
        }

        private static String MySQLDictionary
        {
            // Backslashes are doubled first and quotes after, so the name stays a single MySQL
            // string literal; for example, a'b becomes a''b.
            get { return "select table_name 'Table', ordinal_position 'Col', column_name 'Field', column_type 'Type'  from information_schema.columns where table_schema = '"
                           + Database.Replace("\\", "\\\\").Replace("'", "''") + "' order by table_name, ordinal_position"; }
        }
    }
}
