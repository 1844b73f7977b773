using System;
using System.Data;
using System.IO;
using System.Linq;
using TorviFen;
using Xunit;

/// <summary>SqlGen and QueryControl on engine 2, MySQL (the MariaDB that .ci/run starts).</summary>
public class MySqlTests
{
    [Fact]
    public void SystemCheckTellsMissingEmptyAndReady()
    {
        Db.UseMySql("torvifen_missing");
        Assert.Equal(1, SqlGen.SystemCheck());

        Db.MySql();
        Assert.Equal(0, SqlGen.SystemCheck());
        Assert.Equal(new[] { "Prompts", "RoomCodes" }, SqlGen.Tables.OrderBy(t => t));

        SqlGen.ExecCommand("DROP DATABASE IF EXISTS torvifen_empty;CREATE DATABASE torvifen_empty;");
        Db.UseMySql("torvifen_empty");
        Assert.Equal(2, SqlGen.SystemCheck());
    }

    [Fact]
    public void ExecQueryWritesReport()
    {
        Db.MySql();
        new QueryControl().execQuery("select rcCode, rcRate, rcOpened, rcActive from RoomCodes order by rcId");
        Assert.Equal(new[]
        {
            "rcCode     rcRate     rcOpened   rcActive ",
            "---------- ---------- ---------- -------- ",
            "HALL            85.50 01/03/2024     True ",
            "STORE            null       null    False ",
        }, Db.Report());
    }

    [Fact]
    public void ExtQueryRunsTheMysqlClient()
    {
        Db.MySql();
        new QueryControl().extQuery("select rcCode from RoomCodes order by rcId");
        Assert.Equal(new[] { "+--------+", "| rcCode |", "+--------+", "| HALL   |", "| STORE  |", "+--------+" }, Db.Report().Take(6));
    }

    [Fact]
    public void BackupThenRestoreMovesDates()
    {
        Db.MySql();
        String dir = Db.Dir();
        Assert.True(SqlGen.backup(dir));
        Assert.Equal(new[] { "1\tHALL\tMain hall\t120\t85.50\t2024/03/01\t1\t", "2\tSTORE\tnull\tnull\tnull\tnull\t0\t" },
            File.ReadAllLines(Path.Combine(dir, "RoomCodes.txt")));

        SqlGen.ExecCommand("UPDATE RoomCodes SET rcCode = 'GONE'");
        bool restored = false;
        Assert.Empty(Modal.Answer(() => restored = SqlGen.restore(dir, -1)));
        Assert.True(restored);

        DataTable rooms = new SqlGen().getDataTable("select * from RoomCodes order by rcId");
        Assert.Equal(new object[] { 1, "HALL", "Main hall", 120, 85.5m, new DateTime(2024, 2, 29), true }, rooms.Rows[0].ItemArray);
        Assert.Equal(new object[] { 2, "STORE", DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, false }, rooms.Rows[1].ItemArray);
    }

    [Fact]
    public void GetDataTableEditsAreSavedByUpdate()
    {
        Db.MySql();
        var s = new SqlGen();
        DataTable rooms = s.getDataTable("select * from RoomCodes");
        rooms.Rows[0]["rcDescription"] = "Great hall";
        rooms.Rows[1].Delete();
        rooms.Rows.Add(null, "MEET1", "Meeting room", 12, 20m, new DateTime(2024, 5, 15), false);
        s.Update();

        DataTable saved = new SqlGen().getDataTable("select rcCode, rcDescription from RoomCodes order by rcId");
        Assert.Equal(new[] { "HALL Great hall", "MEET1 Meeting room" }, saved.Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1]));
    }

    [Fact]
    public void DictionaryListsEveryColumn()
    {
        Db.MySql();
        new QueryControl().execQuery(SqlServer.Dictionary);
        var report = Db.Report();
        Assert.StartsWith("Table ", report[0]);
        Assert.Contains(report, l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).SequenceEqual(new[] { "RoomCodes", "2", "rcCode", "varchar(10)" }));
        Assert.Equal(11, report.Length);
    }
}
