/*
 * These facts open the AdHoc form, set its boxes and checkboxes, press its buttons and read the
 * result box, the report file or the viewer. A button that opens a modal dialog blocks the test
 * thread, so Modal answers the dialog from a UI timer. Viewer's private key and print handlers are
 * reached by reflection to check its display, its export through a fake xdg-open, and its paging.
 * Each fact prepares a database through Db first, because the settings live in statics.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TorviFen;
using TorviFen.Properties;
using Xunit;

/// <summary>The AdHoc form and the report viewer, driven through their buttons as a user would.</summary>
public class FormTests
{
    /// <summary>
    /// The form is shown modeless, so the test thread keeps control and can drive it.
    /// </summary>
    static AdHoc Show()
    {
        var form = new AdHoc("RoomCodes", "ALDENOR");
        form.Show();
        return form;
    }

    /// <summary>
    /// The button is found by control name, not by caption as in Modal.Click.
    /// </summary>
    static void Click(Control form, String name)
    {
        ((Button)form.Controls[name]).PerformClick();
    }

    static String[] Result(Control form)
    {
        return ((TextBox)form.Controls["result"]).Lines;
    }

    [Fact]
    public void StartOpensOnGtcbb2AndRunsTheTypedQuery()
    {
        String file = Db.Compact();
        // Engine 2 is chosen beforehand, so the check below shows that starting with the file
        // switches the form to 0=SQL Compact.
        SqlServer.ServerNo = 2;
        String[] seen = null;
        // The entry point blocks in its message loop. This UI timer ticks on that loop, so it can
        // find the form, run the query and close it, which lets Invoke return.
        var timer = new System.Windows.Forms.Timer { Interval = 300 };
        timer.Tick += delegate
        {
            AdHoc form = Application.OpenForms.OfType<AdHoc>().FirstOrDefault();
            // The form may not be open yet on the first ticks.
            if (form == null) return;
            // The timer is stopped before acting so that no later tick repeats the run.
            timer.Stop();
            Click(form, "run");
            // Captures the caption and the engine, database and query boxes, then the result
            // lines, before Close disposes the form.
            seen = new[] { form.Text, form.Controls["engine"].Text, form.Controls["database"].Text, form.Controls["query"].Text }.Concat(Result(form)).ToArray();
            form.Close();
        };
        timer.Start();
        typeof(AdHoc).Assembly.EntryPoint.Invoke(null, new object[] { new[] { file } });
        timer.Dispose();

        Assert.Equal(new[] { "ALDENOR Ad Hoc Query", "0=SQL Compact", "GTCBB2", "select * from RoomCodes" }, seen.Take(4));
        // seen[4] to seen[7] are the report: header, dashes, HALL, STORE.
        Assert.StartsWith("rcId     rcCode", seen[4]);
        Assert.StartsWith("       2 STORE", seen[7]);
    }

    /// <summary>Whether a visible Busy form is open at some moment while the action runs.</summary>
    static bool BusyShownDuring(Action action)
    {
        bool shown = false;
        // A thread-pool timer polls every 50 ms while the action blocks the UI thread. Enumerating
        // OpenForms while a form opens or closes can throw InvalidOperationException, and that
        // poll is skipped.
        using (new System.Threading.Timer(delegate
        {
            try { shown |= Application.OpenForms.OfType<Busy>().Any(b => b.Visible); }
            catch (InvalidOperationException) { }
        }, null, 0, 50))
        {
            action();
        }
        return shown;
    }

    [Fact]
    public void EngineServerAndDatabaseBoxesReachMySql()
    {
        Db.MySql();
        SqlServer.Server = "nosuchhost.invalid";
        SqlServer.ServerNo = 0;
        SqlServer.Database = "GTCBB2";
        var form = Show();
        ((ComboBox)form.Controls["engine"]).SelectedItem = "2=MySQL";
        // Choosing an engine fills the server box from SqlServer.Server.
        Assert.Equal("nosuchhost.invalid", form.Controls["server"].Text);
        form.Controls["server"].Text = "localhost";
        form.Controls["database"].Text = "torvifen_test";
        // The one-second sleep gives the poller time to see the Busy form. Sleep returns 0.
        form.Controls["query"].Text = "select sleep(1) as pause";

        Assert.True(BusyShownDuring(() => Click(form, "run")));
        Assert.Equal(new[] { "pause ", "----- ", "    0 " }, Result(form));
        // No Busy form may remain once run returns.
        Assert.Empty(Application.OpenForms.OfType<Busy>());
        form.Close();
    }

    [Fact]
    public void ExternalRunsTheEnginesClient()
    {
        Db.MySql();
        var form = Show();
        ((CheckBox)form.Controls["external"]).Checked = true;
        form.Controls["query"].Text = "select rcCode from RoomCodes order by rcId";
        Click(form, "run");
        Assert.Equal(new[] { "+--------+", "| rcCode |", "+--------+", "| HALL   |" }, Result(form).Take(4));

        ((ComboBox)form.Controls["engine"]).SelectedItem = "1=SQL Express";
        Click(form, "run");
        // With SQLCMD.EXE off the path, the not-found message is the first result line.
        Assert.Equal("The SQL external command program (SQLCMD.EXE) cannot be found. Add it to your path", Result(form)[0]);
        form.Close();
    }

    [Fact]
    public void ShowNullsOffBlanksNulls()
    {
        Db.Compact();
        var form = Show();
        ((CheckBox)form.Controls["showNull"]).Checked = false;
        form.Controls["query"].Text = "select rcRate from RoomCodes";
        Click(form, "run");
        Assert.Equal("           ", Result(form)[3]);
        form.Close();
    }

    [Fact]
    public void RunFileStartsInTheRememberedFolderAndRemembersTheNewOne()
    {
        Db.Compact();
        // before is the remembered start folder and dir holds the script, so the two differ.
        String before = Db.Dir(), dir = Db.Dir(), file = Path.Combine(dir, "rooms.sql");
        File.WriteAllText(file, "select rcCode from RoomCodes;");
        Settings.Default.adHocDir = before;
        var form = Show();

        String startedIn = null;
        // The callback runs on a timer tick while the file dialog is modal. The sleep gives the
        // dialog time to fill its controls.
        Modal.Answer(() => Click(form, "runFile"), dialog =>
        {
            Thread.Sleep(500);
            var controls = dialog.Controls.Cast<Control>().ToList();
            // The folder combo shows only the folder's name, hence the GetFileName comparison
            // below.
            startedIn = controls.Single(c => c.GetType().Name == "DirComboBox").Text;
            // Single requires exactly one drop-down-style combo, the file-name box. The full path
            // is typed into it before Open is clicked.
            controls.OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
            Modal.Click(dialog, "Open");
        });

        Assert.Equal(Path.GetFileName(before), startedIn);
        Assert.Equal(new[] { "rcCode     ", "---------- ", "HALL       ", "STORE      " }, Result(form));
        // Reload rereads the stored settings, so the assert proves the new folder was saved and
        // not only set in memory.
        Settings.Default.Reload();
        Assert.Equal(dir, Settings.Default.adHocDir);
        form.Close();
    }

    [Fact]
    public void DictionaryButtonListsEveryColumn()
    {
        Db.Compact();
        var form = Show();
        Click(form, "dictionary");
        var lines = Result(form);
        Assert.Equal("GTCBB2 - Data Dictionary ", lines[0]);
        Assert.Equal("Table                No. Column               Type          Length ", lines[3]);
        Assert.Equal("RoomCodes            2   rcCode               nvarchar      10     ", lines[6]);
        Assert.Equal("Prompts              2   prPrompt             nvarchar      100    ", lines[13]);
        Assert.Equal(14, lines.Length);
        form.Close();
    }

    /// <summary>Puts an xdg-open on PATH that writes the file it is given into the returned file.</summary>
    static String FakeOpener()
    {
        String dir = Db.Dir(), opened = Path.Combine(dir, "opened");
        // Each run overwrites opened, so the file holds only the last path given.
        File.WriteAllText(Path.Combine(dir, "xdg-open"), "#!/bin/sh\necho \"$1\" > " + opened + "\n");
        Process.Start("chmod", "+x " + Path.Combine(dir, "xdg-open")).WaitForExit();
        // Putting the folder first on PATH makes this xdg-open the one found.
        Environment.SetEnvironmentVariable("PATH", dir + ":" + Environment.GetEnvironmentVariable("PATH"));
        return opened;
    }

    static String WaitFor(String file)
    {
        // Polls at most 50 times at 100 ms, about five seconds, because the opener runs in its own
        // process. If the file never appears, ReadAllText throws and the test fails.
        for (int i = 0; i < 50 && !File.Exists(file); i++) Thread.Sleep(100);
        return File.ReadAllText(file).Trim();
    }

    [Fact]
    public void ViewerShowsTheReportAndOpensItOrItsCsv()
    {
        Db.Compact();
        String opened = FakeOpener();
        var form = Show();
        // View stays disabled until a run has produced a report.
        Assert.False(form.Controls["view"].Enabled);
        Click(form, "run");

        var seen = new List<String>();
        Modal.Answer(() => Click(form, "view"), viewer =>
        {
            seen.Add(viewer.Controls["rView"].Text);
            typeof(Viewer).GetMethod("rView_KeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(viewer, new object[] { null, new KeyEventArgs(Keys.F12) });
            seen.Add(viewer.Controls["msg"].Text);
            Click(viewer, "excel");
            seen.Add(WaitFor(opened));
            // Deleting the file makes the next WaitFor wait for Word's path instead of reading
            // Excel's.
            File.Delete(opened);
            Click(viewer, "word");
            seen.Add(WaitFor(opened));
            Click(viewer, "close");
        });

        Assert.Equal(String.Join(Environment.NewLine, Db.Report()) + Environment.NewLine, seen[0]);
        // Excel gets the CSV and Word the text report, both by full path.
        Assert.Equal(new[] { "Header lines=0", Path.GetFullPath(QueryControl.csvFile), Path.GetFullPath(QueryControl.outFile) }, seen.Skip(1));

        ((CheckBox)form.Controls["external"]).Checked = true;
        Click(form, "run");
        bool excel = true;
        // After an external run, the viewer's Excel button must be disabled.
        Modal.Answer(() => Click(form, "view"), viewer => { excel = viewer.Controls["excel"].Enabled; Click(viewer, "close"); });
        Assert.False(excel);
        form.Close();
    }

    [Fact]
    public void ViewerShowsALongReportWithoutStalling()
    {
        var watch = Stopwatch.StartNew();
        new Viewer().view(Enumerable.Range(0, 3000).Select(i => "line " + i).ToArray());
        // The elapsed time doubles as the failure message.
        Assert.True(watch.ElapsedMilliseconds < 5000, watch.ElapsedMilliseconds + " ms");
    }

    [Fact]
    public void PrintRepeatsHeaderLinesOnContinuationPagesAndEnds()
    {
        var viewer = new Viewer { HeaderLinesCount = 2 };
        viewer.view(Enumerable.Range(0, 100).Select(i => "line " + i).ToArray());
        // pd_PrintPage is private. Binding it to viewer lets each call print one page onto the
        // bitmap's Graphics.
        var printPage = (PrintPageEventHandler)Delegate.CreateDelegate(typeof(PrintPageEventHandler), viewer, "pd_PrintPage");
        // The change in linesPrinted during a call is that page's body line count.
        FieldInfo printed = typeof(Viewer).GetField("linesPrinted", BindingFlags.NonPublic | BindingFlags.Instance);

        var bodyLines = new List<int>();
        PrintPageEventArgs page;
        using (var bitmap = new Bitmap(850, 1100))
        using (var g = Graphics.FromImage(bitmap))
        {
            do
            {
                int before = (int)printed.GetValue(viewer);
                page = new PrintPageEventArgs(g, new Rectangle(50, 50, 750, 500), new Rectangle(0, 0, 850, 1100), null);
                printPage(viewer, page);
                bodyLines.Add((int)printed.GetValue(viewer) - before);
            } while (page.HasMorePages && bodyLines.Count < 50);
        }

        // The two header lines take room on every page after the first.
        Assert.True(bodyLines.Count > 2);
        // Every page between the first and the last holds two fewer body lines than the first. The
        // last page may be short.
        Assert.All(bodyLines.Skip(1).Take(bodyLines.Count - 2), n => Assert.Equal(bodyLines[0] - 2, n));
        // The per-page counts must add up to exactly the 100 lines viewed.
        Assert.Equal(100, bodyLines.Sum());
    }
}
