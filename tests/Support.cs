using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using TorviFen;
using Xunit;

// SqlServer and QueryControl hold their settings in statics: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Answers the modal forms that open while an action runs (under Mono a MessageBox and a file
/// dialog are forms) and returns their titles.
/// </summary>
static class Modal
{
    public static List<String> Answer(Action action, Action<Form> answer)
    {
        var titles = new List<String>();
        var timer = new Timer { Interval = 300 };
        timer.Tick += delegate
        {
            foreach (Form f in Application.OpenForms)
                if (f.Modal && f.Visible) { titles.Add(f.Text); answer(f); break; }
        };
        timer.Start();
        try { action(); }
        finally { timer.Dispose(); }
        return titles;
    }

    public static List<String> Answer(Action action, String button = "OK")
    {
        return Answer(action, f => Click(f, button));
    }

    public static void Click(Control form, String text)
    {
        foreach (Control c in form.Controls)
            if (c is Button && c.Text == text) { ((Button)c).PerformClick(); return; }
    }
}

/// <summary>Test databases, made by SqlGen.install as a program of the system would.</summary>
static class Db
{
    public const String CompactTables =
        "CREATE TABLE RoomCodes (rcId integer PRIMARY KEY AUTOINCREMENT, rcCode nvarchar(10) NOT NULL, rcDescription nvarchar(40) NULL, rcCapacity int NULL, rcRate decimal(8,2) NULL, rcOpened datetime NULL, rcActive bit NULL);" +
        "CREATE TABLE Prompts (prDate datetime NULL, prPrompt nvarchar(100) NULL);";

    public const String MySqlTables =
        "CREATE TABLE RoomCodes (rcId int AUTO_INCREMENT PRIMARY KEY, rcCode nvarchar(10) NOT NULL, rcDescription nvarchar(40) NULL, rcCapacity int NULL, rcRate decimal(8,2) NULL, rcOpened datetime NULL, rcActive tinyint(1) NULL);" +
        "CREATE TABLE Prompts (prDate datetime NULL, prPrompt nvarchar(100) NULL);";

    public const String Inserts =
        "INSERT INTO RoomCodes (rcCode, rcDescription, rcCapacity, rcRate, rcOpened, rcActive) VALUES ('HALL', 'Main hall', 120, 85.5, '2024-03-01', 1);" +
        "INSERT INTO RoomCodes (rcCode, rcDescription, rcCapacity, rcRate, rcOpened, rcActive) VALUES ('STORE', NULL, NULL, NULL, NULL, 0);" +
        "INSERT INTO Prompts (prDate, prPrompt) VALUES ('2024-03-04', 'Book the hall');";

    public static String Dir()
    {
        String dir = Path.Combine(Path.GetTempPath(), "torvifen-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>Points engine 0 at a Compact database file that does not exist yet, and returns it.</summary>
    public static String UseCompact()
    {
        String file = Path.Combine(Dir(), "GTCBB2.sdf");
        SqlServer.ServerNo = 0;
        SqlServer.Database = "GTCBB2";
        SqlServer.CeConnString = "Data Source=" + file;
        QueryControl.ShowNull = true;
        return file;
    }

    public static String Compact()
    {
        String file = UseCompact();
        Assert.Equal(new[] { "GTCBB2 Install" }, Modal.Answer(() => SqlGen.install(CompactTables, Inserts)));
        return file;
    }

    /// <summary>Points engine 2 at the MariaDB that .ci/run starts, on this machine.</summary>
    public static void UseMySql(String database)
    {
        SqlServer.ServerNo = 2;
        SqlServer.Server = "localhost";
        SqlServer.Database = database;
        QueryControl.ShowNull = true;
    }

    public static void MySql()
    {
        UseMySql("torvifen_test");
        Assert.Equal(new[] { "torvifen_test Install" }, Modal.Answer(() => SqlGen.install(MySqlTables, Inserts)));
    }

    public static String[] Report()
    {
        return File.ReadAllLines(QueryControl.outFile);
    }
}
