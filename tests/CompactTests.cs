/*
 * Runs the shared engine tests against engine 0, the Compact provider, and adds Compact-only
 * cases. The added cases cover SystemCheck's statuses, install and reinstall prompts, restore and
 * backup failures, and query errors. Modal.Answer runs an action, answers each message box it
 * raises and returns the titles seen, so a test can check both the dialogs shown and the data left
 * behind.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using TorviFen;
using Xunit;

/// <summary>SqlGen and QueryControl on engine 0, SQL Compact (the stand-in over SQLite).</summary>
public class CompactTests : EngineTests
{
    protected override void Install() { Db.Compact(); }
    /// <summary>
    /// Keys come back from the SQLite provider as Int64, so expected ids are boxed as long to
    /// compare equal.
    /// </summary>
    protected override object Id(int id) { return (long)id; }
    protected override String Rate { get { return "85.5"; } }

    [Fact]
    public void FailingStatementIsReportedAfterEarlierResults()
    {
        Db.Compact();
        // Two statements in one text: the first statement's row lands at report[2], and the
        // failure of the second follows at report[3] with the failing SQL echoed.
        new QueryControl().execQuery("select prPrompt from Prompts;select * from NoSuchTable");
        var report = Db.Report();
        Assert.Equal("Book the hall", report[2].TrimEnd());
        Assert.StartsWith("extExec: ", report[3]);
        Assert.Contains("select * from NoSuchTable", String.Join("\n", report));
    }

    [Fact]
    public void SystemCheckTellsMissingEmptyAndReady()
    {
        Db.UseCompact();
        Assert.Equal(1, SqlGen.SystemCheck());
        SqlGen.CreateDataBase();
        Assert.Equal(2, SqlGen.SystemCheck());
        SqlGen.ExecCommand(Db.CompactTables);
        Assert.Equal(0, SqlGen.SystemCheck());
        // An engine number of 7 is expected to make SystemCheck return 9, outside its 0 to 2
        // statuses.
        SqlServer.ServerNo = 7;
        Assert.Equal(9, SqlGen.SystemCheck());
    }

    [Fact]
    public void InstallAgainEmptiesTablesBeforeTheInserts()
    {
        Db.Compact();
        Assert.Equal(new[] { "RoomCodes", "Prompts" }, SqlGen.Tables);
        // Installing over filled tables shows one message and still leaves 2 rows, so the tables
        // are emptied before the inserts run.
        Assert.Equal(new[] { "GTCBB2 Install" }, Modal.Answer(() => SqlGen.install(Db.CompactTables, Db.Inserts)));
        Assert.Equal(2, new SqlGen().getDataTable("select * from RoomCodes").Rows.Count);
    }

    [Fact]
    public void ReinstallAsksFirst()
    {
        Db.Compact();
        SqlGen.ExecCommand("DELETE FROM Prompts");

        bool done = true;
        // Answering No returns false and leaves the emptied Prompts table untouched.
        Assert.Equal(new[] { "Re-Install System" }, Modal.Answer(() => done = SqlGen.reinstall(Db.CompactTables, Db.Inserts), "No"));
        Assert.False(done);
        Assert.Equal(0, new SqlGen().getDataTable("select * from Prompts").Rows.Count);

        // Yes to the confirmation, then OK to the install message, rebuilds the data, restoring
        // the one prompt row.
        var titles = Modal.Answer(() => done = SqlGen.reinstall(Db.CompactTables, Db.Inserts), f => Modal.Click(f, f.Text == "Re-Install System" ? "Yes" : "OK"));
        Assert.Equal(new[] { "Re-Install System", "GTCBB2 Install" }, titles);
        Assert.True(done);
        Assert.Equal(1, new SqlGen().getDataTable("select * from Prompts").Rows.Count);
    }

    [Fact]
    public void RestoreWithoutBackupFilesFails()
    {
        Db.Compact();
        // With no backup files in the folder, restore returns false and the existing rows stay.
        Assert.False(SqlGen.restore(Db.Dir()));
        Assert.Equal(2, new SqlGen().getDataTable("select * from RoomCodes").Rows.Count);
    }

    [Fact]
    public void OutputThatCannotBeWrittenIsAFailure()
    {
        Db.Compact();
        String missing = Path.Combine(Db.Dir(), "missing");
        Assert.False(SqlGen.backup(missing));
        Assert.Throws<DirectoryNotFoundException>(() => SqlGen.ExecQuery("select * from RoomCodes", Path.Combine(missing, "out.doc"), ""));
    }

    [Fact]
    public void GetDataSetFillsFromQuery()
    {
        Db.Compact();
        DataSet ds = new SqlGen().getDataSet("select rcCode from RoomCodes");
        Assert.Equal("STORE", ds.Tables[0].Rows[1][0]);
    }

    [Fact]
    public void FailedQueryShowsCriticalError()
    {
        Db.Compact();
        DataTable dt = new DataTable();
        // A failing query shows an error titled SqlGen002, and getDataTable returns null instead
        // of a table.
        Assert.Equal(new[] { "SqlGen002" }, Modal.Answer(() => dt = new SqlGen().getDataTable("select * from NoSuchTable")));
        Assert.Null(dt);
        Assert.Equal(new[] { "SqlGen001" }, Modal.Answer(() => new SqlGen().getDataSet("select * from NoSuchTable")));
    }
}
