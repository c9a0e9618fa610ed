using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.CustomTitle;
using Xunit;

public class CustomTitleTests : IDisposable
{
    private readonly string common;
    private readonly string local;
    private readonly CustomTitleRetreiver retriever;

    // The rules folders sit below a folder of their own, as the common file's watcher watches its parent.
    public CustomTitleTests()
    {
        string root = Directory.CreateTempSubdirectory().FullName;
        common = Directory.CreateDirectory(Path.Combine(root, "common")).FullName;
        local = Directory.CreateDirectory(Path.Combine(root, "local")).FullName;
        retriever = new CustomTitleRetreiver(common, local, null);
    }

    public void Dispose()
    {
        retriever.Dispose();
        // Deleting the shared parent removes both rules folders.
        Directory.Delete(Path.GetDirectoryName(common), true);
    }

    private void WriteRules(string folder, string file, params string[] lines) =>
        File.WriteAllLines(Path.Combine(folder, file), lines);

    /// <summary>
    /// ExecutablePath defaults to /opt/ plus the name, so two asks for one window differ in path
    /// only when a path is given.
    /// </summary>
    private DocumentInfo Ask(string name, string title, int window, string executablePath = null) =>
        retriever.GetDocument(new ApplicationInfo { ProcessName = name, ExecutablePath = executablePath ?? $"/opt/{name}", Title = title, WindowHandle = window });

    [Fact]
    public void RulesOfBothFilesNameTheFileAndTheDocumentFromTheTitle()
    {
        // Fields are separated by tabs: the process name, the title pattern, then an optional
        // replacement. The # line is not a rule, and the noted line has no tab.
        WriteRules(common, "titlerules.txt",
            "#editor\t^(.*)$",
            "editor\t^(.*) - Text Editor$\t$1",
            "viewer\t^(?:\\[(.*)\\] )?(.+\\.pdf)",
            "noted ^(.*)$");
        // The first pattern and replacement give the path, and the second pair gives the name.
        // Without the second pair, the name equals the path.
        WriteRules(local, "titlerules-local.txt", "sheets\t^(.+\\.xlsx) - .+$\t$1\t^(.+)\\.xlsx - (.+) - Sheets$\t$1, sheet $2");

        // Process names match regardless of case, so Editor uses the editor rule.
        DocumentInfo replaced = Ask("Editor", "notes.txt - Text Editor", 1);
        Assert.Equal(("notes.txt", "notes.txt", "CustomTitle"), (replaced.DocumentPath, replaced.DocumentName, replaced.DocumentType));
        DocumentInfo captured = Ask("viewer", "report.pdf - Page 3", 2);
        // With no replacement, the path comes out as report.pdf, and the bracket group is
        // optional.
        Assert.Equal(("report.pdf", "report.pdf"), (captured.DocumentPath, captured.DocumentName));
        DocumentInfo titled = Ask("sheets", "budget.xlsx - Summary - Sheets", 3);
        Assert.Equal(("budget.xlsx", "budget, sheet Summary"), (titled.DocumentPath, titled.DocumentName));
        // A title that the pattern does not match gives null, not the raw title.
        Assert.Null(Ask("editor", "Untitled", 4));
        // Had the # line been read as a rule, it would match any title of #editor.
        Assert.Null(Ask("#editor", "notes.txt", 5));
    }

    [Fact]
    public void DocumentIsKeptForItsWindowUntilAnotherWindowAsks()
    {
        WriteRules(common, "titlerules.txt", "editor\t^(.*) - Text Editor$\t$1");

        Assert.Equal("a.txt", Ask("editor", "a.txt - Text Editor", 1).DocumentPath);
        // For the same window and executable, the first answer is kept even though the title
        // changed.
        Assert.Equal("a.txt", Ask("editor", "b.txt - Text Editor", 1).DocumentPath);
        // A different executable path on the same handle reads the title again.
        Assert.Equal("b.txt", Ask("editor", "b.txt - Text Editor", 1, "/usr/bin/editor").DocumentPath);
        Assert.Equal("c.txt", Ask("editor", "c.txt - Text Editor", 2).DocumentPath);
        // Asking for window 2 dropped what window 1 had, so its new title is read.
        Assert.Equal("d.txt", Ask("editor", "d.txt - Text Editor", 1).DocumentPath);
    }

    /// <summary>
    /// Rules are reloaded in the background. This polls every 50 ms for up to 10 seconds and gives
    /// null if nothing ever matched.
    /// </summary>
    private DocumentInfo AskUntilFound(string name, string title, int window)
    {
        DocumentInfo document = null;
        for (Stopwatch waited = Stopwatch.StartNew(); document == null && waited.Elapsed < TimeSpan.FromSeconds(10); Thread.Sleep(50))
            document = Ask(name, title, window);
        return document;
    }

    [Fact]
    public void RulesAreReadAgainWhenARulesFileChangesOrIsSavedByRenaming()
    {
        WriteRules(common, "titlerules.txt", "editor\t^(.*) - Text Editor$\t$1");
        Assert.Null(Ask("viewer", "report.pdf - Viewer", 1));

        WriteRules(common, "titlerules.txt", "viewer\t^(.*) - Viewer$\t$1");
        // Each step asks with a new handle, so an answer kept for an earlier window cannot hide a
        // missed reload.
        Assert.Equal("report.pdf", AskUntilFound("viewer", "report.pdf - Viewer", 1)?.DocumentPath);
        // Rewriting the common file replaced its rules, so the editor rule is gone.
        Assert.Null(Ask("editor", "notes.txt - Text Editor", 2));

        WriteRules(local, "titlerules-local.txt", "editor\t^(.*) - Text Editor$\t$1");
        Assert.Equal("notes.txt", AskUntilFound("editor", "notes.txt - Text Editor", 3)?.DocumentPath);

        // The file is written under another name and then moved over the rules file, which is how
        // some editors save. The rename must trigger a reload too.
        WriteRules(common, "titlerules.tmp", "sheets\t^(.*) - Sheets$\t$1");
        File.Move(Path.Combine(common, "titlerules.tmp"), Path.Combine(common, "titlerules.txt"), true);
        Assert.Equal("budget.xlsx", AskUntilFound("sheets", "budget.xlsx - Sheets", 4)?.DocumentPath);
    }
}
