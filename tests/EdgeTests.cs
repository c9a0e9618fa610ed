using System;
using System.Linq;
using CyveTor.Client.Plugins.Edge;
using CyveTor.Client.Shared.Windows.Win32;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using UIAComWrapper;
using Xunit;

public class EdgeTests
{
    private static ApplicationInfo Window(string executablePath, IntPtr windowHandle) =>
        new ApplicationInfo { ExecutablePath = executablePath, WindowHandle = windowHandle };

    [Fact]
    public void ReportsTheAddressInTheBrowsersAddressBar()
    {
        // Handle 603 is never loaded, so FromHandle throws for it, yet the retriever must still
        // give null.
        AutomationTree.Load(601, AppContext.BaseDirectory + "edge-window.txt");
        AutomationTree.Load(602, AppContext.BaseDirectory + "player-window.txt");
        EdgeDocumentRetreiver retriever = PluginHost.Start().Retriever<EdgeDocumentRetreiver>();

        DocumentInfo document = retriever.GetDocument(Window("/opt/edge/msedge.exe", 601));

        // The address serves as both the name and the path.
        Assert.Equal("https://example.org/news/today", document.DocumentName);
        Assert.Equal("https://example.org/news/today", document.DocumentPath);
        Assert.Null(retriever.GetDocument(Window("/opt/edge/msedge.exe", 602)));
        Assert.Null(retriever.GetDocument(Window("/opt/edge/msedge.exe", 603)));
        // Edge's window asked with another executable gives null, so the executable decides.
        Assert.Null(retriever.GetDocument(Window("/opt/firefox/firefox.exe", 601)));
    }

    [Fact]
    public void IgnoresABrowserWindowWhoseCaptionIsEmptyOrUnreadable()
    {
        IApplicationStatusProvider provider = PluginHost.Start().GetAllInstances<IApplicationStatusProvider>().OfType<EdgeApplicationStatusProvider>().Single();
        ActiveProcess edge = new ActiveProcess { ProcessName = "msedge" };
        User32.SetWindowText(611, "News");
        // 612 has an empty caption and 613 has none at all. Both are ignored, and a process other
        // than msedge gets null.
        User32.SetWindowText(612, "");

        Assert.Equal(ApplicationStatus.Active, provider.GetApplicationStatus(edge, 611));
        Assert.Equal(ApplicationStatus.Ignore, provider.GetApplicationStatus(edge, 612));
        Assert.Equal(ApplicationStatus.Ignore, provider.GetApplicationStatus(edge, 613));
        Assert.Null(provider.GetApplicationStatus(new ActiveProcess { ProcessName = "firefox" }, 611));
    }
}
