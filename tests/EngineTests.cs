/*
 * Shared facts run once for each engine subclass. Each fact first calls the abstract Install, then
 * drives QueryControl or SqlGen and checks the report file, the CSV file, the backup text or
 * tables read back. Id and Rate carry the only values that differ between engines: the key's type
 * and the decimal's text.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using TorviFen;
using Xunit;

/// <summary>What every engine does alike, run on each engine that is here.</summary>
public abstract class EngineTests
{
    /// <summary>Installs the test database on the engine.</summary>
    protected abstract void Install();

    /// <summary>The key column's value as the engine gives it back.</summary>
    protected abstract object Id(int id);

    /// <summary>How the engine's decimal 85.5 reads in a backup.</summary>
    protected abstract String Rate { get; }

    [Fact]
    public void ExecQueryWritesReportAndCsv()
    {
        Install();
        new QueryControl().execQuery("select rcCode, rcRate, rcOpened, rcActive from RoomCodes order by rcId");
        // Text is left-aligned and other values are right-aligned. Nulls print as the word null
        // because Install leaves ShowNull true.
        Assert.Equal(new[]
        {
            "rcCode     rcRate     rcOpened   rcActive ",
            "---------- ---------- ---------- -------- ",
            "HALL            85.50 01/03/2024     True ",
            "STORE            null       null    False ",
        }, Db.Report());
        // The CSV quotes strings, leaves the other values bare and ends each line with a comma.
        Assert.Equal(new[] { "rcCode, rcRate, rcOpened, rcActive, ", "\"HALL\"," + Rate + ",01/03/2024,True,", "\"STORE\",null,null,False," },
            File.ReadAllLines(QueryControl.csvFile));
    }

    [Fact]
    public void BackupThenRestoreMovesDates()
    {
        Install();
        // A fresh temporary folder keeps these backup files apart from any other run.
        String dir = Db.Dir();
        // Backup ignores ShowNull: the lines below still hold the word null.
        QueryControl.ShowNull = false;
        Assert.True(SqlGen.backup(dir));
        // There is one tab-separated line per row, with a tab after every value. Dates are written
        // yyyy/MM/dd and the bit as 1 or 0.
        Assert.Equal(new[] { "1\tHALL\tMain hall\t120\t" + Rate + "\t2024/03/01\t1\t", "2\tSTORE\tnull\tnull\tnull\tnull\t0\t" },
            File.ReadAllLines(Path.Combine(dir, "RoomCodes.txt")));

        // Changing every code gives the restore something to put back.
        SqlGen.ExecCommand("UPDATE RoomCodes SET rcCode = 'GONE'");
        bool restored = false;
        // Assert.Empty requires that restore opened no modal form. The 7 moves every date forward
        // seven days.
        Assert.Empty(Modal.Answer(() => restored = SqlGen.restore(dir, 7)));
        Assert.True(restored);

        DataTable rooms = new SqlGen().getDataTable("select * from RoomCodes order by rcId");
        Assert.Equal(new object[] { Id(1), "HALL", "Main hall", 120, 85.5m, new DateTime(2024, 3, 8), true }, rooms.Rows[0].ItemArray);
        Assert.Equal(new object[] { Id(2), "STORE", DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, false }, rooms.Rows[1].ItemArray);
        // Prompts shifts too: 4 March plus 7 days is 11 March.
        Assert.Equal(new DateTime(2024, 3, 11), new SqlGen().getDataTable("select prDate from Prompts").Rows[0][0]);
    }

    [Fact]
    public void GetDataTableEditsAreSavedByUpdate()
    {
        Install();
        var s = new SqlGen();
        // This edit sits in a table from getDataSet, and the last assert requires that Update
        // leaves it unsaved.
        s.getDataSet("select * from Prompts").Tables[0].Rows[0]["prPrompt"] = "Not saved";
        DataTable rooms = s.getDataTable("select * from RoomCodes");
        rooms.Rows[0]["rcDescription"] = "Great hall";
        rooms.Rows[1].Delete();
        rooms.Rows.Add(null, "MEET1", "Meeting room", 12, 20m, new DateTime(2024, 5, 15), false);
        // Update writes the edit, the delete and the insert made to the table from getDataTable.
        s.Update();

        DataTable saved = new SqlGen().getDataTable("select rcCode, rcDescription, rcOpened from RoomCodes order by rcId");
        // STORE is gone, and MEET1 comes after HALL in rcId order.
        Assert.Equal(new[] { "HALL Great hall", "MEET1 Meeting room" }, saved.Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1]));
        Assert.Equal(new DateTime(2024, 5, 15), saved.Rows[1][2]);
        Assert.Equal("Book the hall", new SqlGen().getDataTable("select prPrompt from Prompts").Rows[0][0]);
    }
}
