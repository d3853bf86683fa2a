/*
 * Tests the Repcoder report calls, whose windows, listings and errors come out as text on standard
 * output or standard error. NativeOutput captures that text at the file-descriptor level, so
 * writes that bypass the managed Console streams are caught too. Each test gets a fresh instance:
 * the constructor calls init, and Dispose calls exit and deletes the temporary form folder, so
 * windows and forms do not carry over between tests.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

/// <summary>Reads what the engine writes to standard output (1) or standard error (2) during an action.</summary>
static class NativeOutput
{
    [DllImport("libc")] static extern int dup(int fd);
    [DllImport("libc")] static extern int dup2(int fd, int to);
    [DllImport("libc")] static extern int close(int fd);

    /// <summary>
    /// dup keeps a copy of the descriptor, and dup2 points the descriptor at a temporary file while
    /// the action runs. The finally block restores and closes the copy even if the action throws.
    /// The file is read only after the stream is disposed and the descriptor restored. libc must be
    /// present, as on a Unix-like system.
    /// </summary>
    public static string Capture(int fd, Action action)
    {
        string path = Path.GetTempFileName();
        int saved = dup(fd);
        using (var file = File.Open(path, FileMode.Create)) {
            dup2((int)file.SafeFileHandle.DangerousGetHandle(), fd);
            try { action(); } finally { dup2(saved, fd); close(saved); }
        }
        string text = File.ReadAllText(path);
        File.Delete(path);
        return text;
    }
}

/// <summary>The report calls of Repcoder on the stand-in's report host, with form files written here.</summary>
public class RepcoderTests : IDisposable
{
    /// <summary>
    /// xUnit builds one instance per test, so each test gets its own uniquely named temporary
    /// folder.
    /// </summary>
    readonly string folder = Directory.CreateTempSubdirectory("forms").FullName;

    public RepcoderTests() { Assert.True(Repcoder.init()); }

    public void Dispose()
    {
        Repcoder.exit();
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// The description line ends in "\r\n", yet get_report_desc returns it without the carriage
    /// return, and the body follows on the next line.
    /// </summary>
    string Form(string name, string description)
    {
        string path = Path.Combine(folder, name);
        File.WriteAllText(path, description + "\r\nbody of the form\n");
        return path;
    }

    [Fact]
    public void OpenReportShowsItsWindowWithTheParametersItGot()
    {
        string form = Form("sales.rpt", "Sales by month");
        Repcoder.set_user("ANNA");
        Repcoder.set_role("SALES");
        bool opened = false, called = false;
        string lines = NativeOutput.Capture(1, () => {
            // Three parameter numbers meet two values, and only two pairs appear: 1=2024 and
            // 2=EUR. The record number, user and role also appear in the window line.
            opened = Repcoder.open_report(IntPtr.Zero, true, form, 3, new[] { 1, 2, 3 }, new[] { "2024", "EUR" },
                false, true, false, true, true);
            called = Repcoder.call_report_param2(IntPtr.Zero, true, form, true, "year=2024;cur=EUR", false);
        });
        Assert.True(opened);
        Assert.True(called);
        Assert.Equal($"report window \"Sales by month\" ({form}): modal, run mode, record 3, params 1=2024 2=EUR, " +
            "user ANNA, role SALES\n" +
            $"report window \"Sales by month\" ({form}): modal, design mode, params 'year=2024;cur=EUR', " +
            "user ANNA, role SALES\n", lines);
        // A form that cannot be read makes open_report2 return false.
        Assert.False(Repcoder.open_report2(IntPtr.Zero, true, Path.Combine(folder, "missing.rpt"), 1, "", false, false,
            false, false, false));
    }

    [Fact]
    public void WindowsThatAreNotModalStayOpenUntilExit()
    {
        string form = Form("stock.rpt", "Stock list");
        // A modal call leaves no window open. Each non-modal call adds one and blocks can_exit
        // until exit closes them all.
        NativeOutput.Capture(1, () => Repcoder.call_report(IntPtr.Zero, true, form, false));
        Assert.Equal(0, Repcoder.get_open_count());
        Assert.True(Repcoder.can_exit());
        NativeOutput.Capture(1, () => {
            Repcoder.call_report(IntPtr.Zero, false, form, false);
            Repcoder.call_report_param(IntPtr.Zero, false, form, false, new[] { 1 }, new[] { "A" }, false);
        });
        Assert.Equal(2, Repcoder.get_open_count());
        Assert.False(Repcoder.can_exit());
        Repcoder.exit();
        Assert.Equal(0, Repcoder.get_open_count());
        Assert.True(Repcoder.can_exit());
    }

    [Fact]
    public void ReportDescriptionIsTheFirstLineOfItsForm()
    {
        Assert.Equal("Monthly sales, by region", Repcoder.get_report_desc(Form("monthly.rpt", "Monthly sales, by region")));
        // A missing form gives an empty description instead of an error.
        Assert.Equal("", Repcoder.get_report_desc(Path.Combine(folder, "missing.rpt")));
    }

    [Fact]
    public void CreateResultGivesNoTextOnSuccessAndTheReasonOnFailure()
    {
        string form = Form("sales.rpt", "Sales by month"), missing = Path.Combine(folder, "missing.rpt");
        // Success returns an empty string. A repeated name, an empty name or an unreadable form
        // returns the reason as text.
        Assert.Equal("", Repcoder.create_result(form, "March", "Sales of March"));
        Assert.Equal("the result 'March' already exists", Repcoder.create_result(form, "March", "again"));
        Assert.Equal("the result name is empty", Repcoder.create_result(form, "", "no name"));
        Assert.Equal($"the report form '{missing}' cannot be read", Repcoder.create_result(missing, "April", "x"));
        Assert.Equal("", Repcoder.create_result_param(form, "April", "Sales of April", new[] { 1, 2 }, new[] { "2024-04" }));
        // The explorer lists the results in creation order, March before April, with their
        // parameter pairs. One value for two numbers gives just 1=2024-04.
        Assert.Equal($"report explorer {folder}: modal, run mode, params none\n" +
            $"  result March: Sales of March (form {form}, params none)\n" +
            $"  result April: Sales of April (form {form}, params 1=2024-04)\n",
            NativeOutput.Capture(1, () => Repcoder.explorer(IntPtr.Zero, true, folder, false, true)));
    }

    [Fact]
    public void ExplorerListsTheFormsOfItsFolder()
    {
        Form("stock.rpt", "Stock list");
        Form("orders.rpt", "Open orders");
        Directory.CreateDirectory(Path.Combine(folder, "archive"));
        // Forms are listed by file name, so orders.rpt comes before stock.rpt although they were
        // written in the other order, and the archive subfolder is left out. One number with two
        // values gives only 7=north. This non-modal explorer counts as one open window.
        Assert.Equal($"report explorer {folder}: not modal, design mode, params 7=north\n" +
            "  orders.rpt: Open orders\n  stock.rpt: Stock list\n",
            NativeOutput.Capture(1, () => Repcoder.explorer_param(IntPtr.Zero, false, folder, true, false,
                new[] { 7 }, new[] { "north", "south" }, false)));
        Assert.Equal(1, Repcoder.get_open_count());
    }

    [Fact]
    public void DemoStatusStaysOn()
    {
        // The demo status cannot be switched off: set_demo(false) returns false, and get_demo
        // stays true.
        Assert.True(Repcoder.get_demo());
        Assert.False(Repcoder.set_demo(false));
        Assert.True(Repcoder.get_demo());
        Assert.True(Repcoder.set_demo(true));
    }

    [Fact]
    public void AdminSetupNeedsTheProjectAndItsDatabase()
    {
        // The setup is accepted with the first flag true and database shop.fdb, or with it false,
        // a connection string and no database name. With the first flag true and an empty database
        // name it fails and writes the reason to standard error. The last two calls fail: one with
        // the final flag false, the other with that flag false and an empty fifth argument as
        // well.
        Assert.True(Repcoder.admin_setup(true, "", "admin", "pw", "Shop", "shop.fdb", "", "", "", true, true));
        Assert.True(Repcoder.admin_setup(false, "Server=localhost", "admin", "pw", "Shop", "", "", "", "", true, true));
        bool result = true;
        Assert.Equal("admin setup: the database name is empty\n", NativeOutput.Capture(2, () =>
            result = Repcoder.admin_setup(true, "Server=localhost", "admin", "pw", "Shop", "", "", "", "", true, true)));
        Assert.False(result);
        Assert.False(Repcoder.admin_setup(false, "", "admin", "pw", "Shop", "shop.fdb", "", "", "", true, false));
        Assert.False(Repcoder.admin_setup(true, "", "admin", "pw", "", "shop.fdb", "", "", "", true, false));
    }
}
