using System;
using System.Data;
using System.IO;
using System.Linq;
using TorviFen;
using Xunit;

/// <summary>SqlGen and QueryControl on engine 0, SQL Compact (the stand-in over SQLite).</summary>
public class CompactTests
{
    [Fact]
    public void ExecQueryWritesReportAndCsv()
    {
        Db.Compact();
        new QueryControl().execQuery("select * from RoomCodes");

        Assert.Equal(new[]
        {
            "rcId     rcCode     rcDescription                            rcCapacity rcRate     rcOpened   rcActive ",
            "-------- ---------- ---------------------------------------- ---------- ---------- ---------- -------- ",
            "       1 HALL       Main hall                                       120      85.50 01/03/2024     True ",
            "       2 STORE                                          null       null       null       null    False ",
        }, Db.Report());
        Assert.Equal(new[]
        {
            "rcId, rcCode, rcDescription, rcCapacity, rcRate, rcOpened, rcActive, ",
            "1,\"HALL\",\"Main hall\",120,85.5,01/03/2024,True,",
            "2,\"STORE\",null,null,null,null,False,",
        }, File.ReadAllLines(QueryControl.csvFile));
    }

    [Fact]
    public void NullsShowBlankWhenShowNullIsOff()
    {
        Db.Compact();
        QueryControl.ShowNull = false;
        new QueryControl().execQuery("select rcDescription from RoomCodes where rcCode = 'STORE'");
        Assert.Equal("                                         ", Db.Report()[2]);
    }

    [Fact]
    public void FailingStatementIsReportedAfterEarlierResults()
    {
        Db.Compact();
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
        SqlServer.ServerNo = 7;
        Assert.Equal(9, SqlGen.SystemCheck());
    }

    [Fact]
    public void InstallAgainEmptiesTablesBeforeTheInserts()
    {
        Db.Compact();
        Assert.Equal(new[] { "RoomCodes", "Prompts" }, SqlGen.Tables);
        Assert.Equal(new[] { "GTCBB2 Install" }, Modal.Answer(() => SqlGen.install(Db.CompactTables, Db.Inserts)));
        Assert.Equal(2, new SqlGen().getDataTable("select * from RoomCodes").Rows.Count);
    }

    [Fact]
    public void ReinstallAsksFirst()
    {
        Db.Compact();
        SqlGen.ExecCommand("DELETE FROM Prompts");

        bool done = true;
        Assert.Equal(new[] { "Re-Install System" }, Modal.Answer(() => done = SqlGen.reinstall(Db.CompactTables, Db.Inserts), "No"));
        Assert.False(done);
        Assert.Equal(0, new SqlGen().getDataTable("select * from Prompts").Rows.Count);

        var titles = Modal.Answer(() => done = SqlGen.reinstall(Db.CompactTables, Db.Inserts), f => Modal.Click(f, f.Text == "Re-Install System" ? "Yes" : "OK"));
        Assert.Equal(new[] { "Re-Install System", "GTCBB2 Install" }, titles);
        Assert.True(done);
        Assert.Equal(1, new SqlGen().getDataTable("select * from Prompts").Rows.Count);
    }

    [Fact]
    public void BackupThenRestoreMovesDates()
    {
        Db.Compact();
        String dir = Db.Dir();
        Assert.True(SqlGen.backup(dir));
        Assert.Equal(new[] { "1\tHALL\tMain hall\t120\t85.5\t2024/03/01\t1\t", "2\tSTORE\tnull\tnull\tnull\tnull\t0\t" },
            File.ReadAllLines(Path.Combine(dir, "RoomCodes.txt")));

        SqlGen.ExecCommand("UPDATE RoomCodes SET rcCode = 'GONE'");
        bool restored = false;
        Assert.Empty(Modal.Answer(() => restored = SqlGen.restore(dir, 7)));
        Assert.True(restored);

        DataTable rooms = new SqlGen().getDataTable("select * from RoomCodes order by rcId");
        Assert.Equal(new object[] { 1L, "HALL", "Main hall", 120, 85.5m, new DateTime(2024, 3, 8), true }, rooms.Rows[0].ItemArray);
        Assert.Equal(new object[] { 2L, "STORE", DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, false }, rooms.Rows[1].ItemArray);
        Assert.Equal(new DateTime(2024, 3, 11), new SqlGen().getDataTable("select prDate from Prompts").Rows[0][0]);
    }

    [Fact]
    public void RestoreWithoutBackupFilesFails()
    {
        Db.Compact();
        Assert.False(SqlGen.restore(Db.Dir()));
    }

    [Fact]
    public void GetDataTableEditsAreSavedByUpdate()
    {
        Db.Compact();
        var s = new SqlGen();
        DataTable rooms = s.getDataTable("select * from RoomCodes");
        rooms.Rows[0]["rcDescription"] = "Great hall";
        rooms.Rows[1].Delete();
        rooms.Rows.Add(null, "MEET1", "Meeting room", 12, 20m, new DateTime(2024, 5, 15), false);
        s.Update();

        DataTable saved = new SqlGen().getDataTable("select rcCode, rcDescription, rcOpened from RoomCodes order by rcId");
        Assert.Equal(new[] { "HALL Great hall", "MEET1 Meeting room" }, saved.Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1]));
        Assert.Equal(new DateTime(2024, 5, 15), saved.Rows[1][2]);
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
        Assert.Equal(new[] { "SqlGen002" }, Modal.Answer(() => dt = new SqlGen().getDataTable("select * from NoSuchTable")));
        Assert.Null(dt);
        Assert.Equal(new[] { "SqlGen001" }, Modal.Answer(() => new SqlGen().getDataSet("select * from NoSuchTable")));
    }

    [Fact]
    public void DictionaryListsEveryColumn()
    {
        Db.Compact();
        new QueryControl().execQuery(SqlServer.Dictionary);
        var report = Db.Report();
        Assert.Equal("GTCBB2 - Data Dictionary ", report[0]);
        Assert.Equal("Table                No. Column               Type          Length ", report[3]);
        Assert.Equal("RoomCodes            2   rcCode               nvarchar      10     ", report[6]);
        Assert.Equal("Prompts              2   prPrompt             nvarchar      100    ", report[13]);
        Assert.Equal(14, report.Length);
    }
}
