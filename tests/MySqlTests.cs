/*
 * Runs the shared engine facts on engine 2, where the key comes back as a plain int and the rate
 * as 85.50. It adds checks of SystemCheck and of the dictionary query.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using TorviFen;
using Xunit;

/// <summary>SqlGen and QueryControl on engine 2, MySQL (the MariaDB that .ci/run starts).</summary>
public class MySqlTests : EngineTests
{
    protected override void Install() { Db.MySql(); }
    protected override object Id(int id) { return id; }
    protected override String Rate { get { return "85.50"; } }

    [Fact]
    public void SystemCheckTellsMissingEmptyAndReady()
    {
        Db.UseMySql("torvifen_missing");
        // SystemCheck gives 1 for a missing database, 0 for an installed one and 2 for one with no
        // tables.
        Assert.Equal(1, SqlGen.SystemCheck());

        Db.MySql();
        Assert.Equal(0, SqlGen.SystemCheck());
        Assert.Equal(new[] { "Prompts", "RoomCodes" }, SqlGen.Tables.OrderBy(t => t));

        // Runs while still on torvifen_test, to create the empty database checked next.
        SqlGen.ExecCommand("DROP DATABASE IF EXISTS torvifen_empty;CREATE DATABASE torvifen_empty;");
        Db.UseMySql("torvifen_empty");
        Assert.Equal(2, SqlGen.SystemCheck());
    }

    [Fact]
    public void DictionaryListsEveryColumn()
    {
        Db.MySql();
        new QueryControl().execQuery(SqlServer.Dictionary);
        var report = Db.Report();
        Assert.StartsWith("Table ", report[0]);
        // Here the type carries its length, varchar(10), with no separate length column as in the
        // Compact dictionary.
        Assert.Contains(report, l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).SequenceEqual(new[] { "RoomCodes", "2", "rcCode", "varchar(10)" }));
        // Two heading lines plus the nine columns of the two tables make 11 lines.
        Assert.Equal(11, report.Length);
        Assert.All(report, l => Assert.True(l.Length < 1000));
    }
}
