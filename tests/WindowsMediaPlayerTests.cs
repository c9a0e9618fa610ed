using System;
using CyveTor.Client.Plugins.WindowsMediaPlayer;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Finkit.ManicTime.Shared.ObjectBuilding;
using UIAComWrapper;
using Xunit;

public class WindowsMediaPlayerTests
{
    private static ApplicationInfo Player(string folder, IntPtr windowHandle) =>
        new ApplicationInfo { ExecutablePath = AppContext.BaseDirectory + folder + "/wmplayer.exe", WindowHandle = windowHandle };

    [Fact]
    public void EachPlayerVersionIsReadByItsOwnRetriever()
    {
        AutomationTree.Load(621, AppContext.BaseDirectory + "player-window.txt");
        ServiceContainer host = PluginHost.Start();
        WindowsMediaPlayerLegacyRetreiver legacy = host.Retriever<WindowsMediaPlayerLegacyRetreiver>();
        WindowsMediaPlayerRetreiver current = host.Retriever<WindowsMediaPlayerRetreiver>();

        DocumentInfo document = current.GetDocument(Player("12", 621));
        Assert.Equal("Summer Breeze.mp3", document.DocumentName);
        Assert.Equal("wmplayer.exe", document.DocumentGroupName);
        Assert.Null(legacy.GetDocument(Player("12", 621)));

        Assert.Equal("Morning Walk.wma", legacy.GetDocument(Player("11", 621)).DocumentName);
        Assert.Null(current.GetDocument(Player("11", 621)));

        Assert.Null(current.GetDocument(Player("missing", 621)));
        Assert.Null(current.GetDocument(new ApplicationInfo { ExecutablePath = "/opt/edge/msedge.exe", WindowHandle = 621 }));
    }

    [Fact]
    public void APlayingTimeIsNoDocument()
    {
        AutomationTree.Load(622, AppContext.BaseDirectory + "player-playing-time.txt");

        Assert.Null(PluginHost.Start().Retriever<WindowsMediaPlayerRetreiver>().GetDocument(Player("12", 622)));
    }
}
