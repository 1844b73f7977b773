/*
 * Runs a SQL query and writes its result to files under the TEMP folder, then shows those files in
 * a Viewer. execQuery hands the query and both output paths to SqlGen.ExecQuery. extQuery instead
 * starts sqlcmd.exe or mysql.exe, and each of these writes only the text file. The CSVProduced
 * flag records which path ran last, so displayOutput knows whether a CSV exists to offer. The file
 * variants read the whole file as one query and then take the same path.
 */
namespace TorviFen
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Diagnostics;
    using System.Windows.Forms;


    public class QueryControl
    {
        public static bool ShowNull = true;

        /// <summary>
        /// Static, so every instance reads and writes the same two files; the paths are built once
        /// from the TEMP environment variable when the type is first used.
        /// </summary>
        public static String outFile = Environment.GetEnvironmentVariable("TEMP") + @"\\TorviFenOutput.doc";
        public static String csvFile = Environment.GetEnvironmentVariable("TEMP") + @"\\TorviFenOutput.csv";
        // Used to indicate whether CSV file available
        bool CSVProduced = true;

        public QueryControl()
        {
        }

        public void execQueryFile(String file)
        {
            // read in query file
            StreamReader sr = new StreamReader(file);
            // The whole file becomes one query string, so a file may hold several statements as
            // long as the chosen engine accepts them in one batch.
            String query = sr.ReadToEnd();
            sr.Close();
            // call main exec
            execQuery(query);
        }

        public void execQuery(String query)
        {
            SqlGen.ExecQuery(query, outFile, csvFile, "");
            // Set after the call so that displayOutput offers the CSV file as well as the text
            // file.
            CSVProduced = true;
        }

        public void extQueryFile(String file)
        {
            // read in query file
            StreamReader sr = new StreamReader(file);
            String query = sr.ReadToEnd();
            sr.Close();
            // call main exec
            extQuery(query);
        }

        public void extQuery(String query)
        {
            // Only ServerNo 1 goes to sqlcmd; every other setting, including 0 for SQL Compact, is
            // sent to mysql.exe.
            if (SqlServer.SQLXP) { SQLCMD(query); }
            else { MYSQL(query); }
            // The external tools write only the text file, so the viewer must not offer the CSV
            // left over from an earlier execQuery.
            CSVProduced = false;
        }

        private void SQLCMD(String query)
        {
            // process query using external program

            Process p = new Process();
            p.StartInfo.CreateNoWindow = false;
            p.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
            p.StartInfo.FileName = "sqlcmd.exe";

            String dbOption = (SqlServer.Database.Trim().Length == 0) ? " " : " -d " + SqlServer.Database + " ";
            // With Server "(local)\SQLExpress" and a blank Database this gives -E
            // -S(local)\SQLExpress, then -Q with the query and -o with outFile; a query holding
            // "a" is passed as \"a\". -E uses the Windows login.
            p.StartInfo.Arguments = "-E -S" + SqlServer.Server + dbOption + " -Q \"" + query.Replace("\"", "\\\"") + "\" -o \"" + outFile + "\"";

            try
            {
                p.Start();
                // Waiting for exit makes sure sqlcmd has finished writing outFile before
                // displayOutput or output reads it.
                p.WaitForExit();
            }
            catch (Exception e)
            {
                // The failure is written into outFile so the viewer shows the message where the
                // results would have been.
                using (StreamWriter sw = new StreamWriter(outFile))
                {
                    sw.WriteLine("The SQL external command program (SQLCMD.EXE) cannot be found. Add it to your path");
                    sw.WriteLine("ERROR=" + e);
                }
                return;
            }
            p.Close();
        }

        private void MYSQL(String query)
        {
            Process p = new Process();
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.FileName = "mysql.exe";
            String dbOption = (SqlServer.Database.Trim().Length == 0) ? " " : " -D " + SqlServer.Database + " ";

            // --table asks mysql for its boxed table layout even though its output goes to a pipe
            // rather than a console.
            p.StartInfo.Arguments = dbOption +" -u aldenor --password=<password> --table=true";

            try
            {
                p.Start();
                // put in query

                p.StandardInput.WriteLine(query);
                // Closing standard input marks the end of the query text, so mysql runs it and
                // exits; without this, the reads below would wait forever.
                p.StandardInput.Close();
                // write to the output
            
                using (StreamWriter sw = new StreamWriter(outFile))
                {
                    // Stdout is written before stderr, so errors appear after any results. Stderr
                    // is read meanwhile, so a full error pipe cannot stall mysql.
                    var err = p.StandardError.ReadToEndAsync();
                    sw.WriteLine(p.StandardOutput.ReadToEnd());
                    sw.WriteLine(err.Result);
                }
            }
            catch (Exception e)
            {
                using (StreamWriter sw = new StreamWriter(outFile))
                {
                    sw.WriteLine ("The MYSQL external command program (MYSQL.EXE) cannot be found. Add it to your path");
                    sw.WriteLine ("ERROR="+e);
                }
            }
            p.Close();
        }

        public void displayOutput()
        {
            Viewer v = new Viewer();
            //view as CSV available or if view based on extnl progrm
            if (CSVProduced) { v.view(outFile, csvFile); }
            else { v.view(outFile); }
            v.ShowDialog();
        }

        public String[] output
        {
            get
            {
                // Lines are pushed onto a stack and then popped into the array from the last index
                // back to the first, which restores file order.
                Stack<String> st = new Stack<String>();
                String ln;

                Int32 cnt = 0;
                StreamReader sr = new StreamReader(outFile);
                // The count is compared before it is incremented, so the loop stops after the
                // 502nd line is pushed; shorter files are returned whole.
                while ((ln = sr.ReadLine()) != null)
                {
                    st.Push(ln);
                    // limit display to 500 lines (was causng errors on large queries)
                    if (cnt++ > 500) { break; }

                } sr.Close();

               // build array base 0
               String[] lines = new String[st.Count];
                // load base zero array from last to first
                for (int i = st.Count - 1; i >= 0; i--)
                        lines[i] = st.Pop();

               return lines;
            }
        }
    }
}
