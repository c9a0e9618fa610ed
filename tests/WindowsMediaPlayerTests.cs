using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using CyveTor.Client.Plugins.WindowsMediaPlayer;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Finkit.ManicTime.Shared.ObjectBuilding;
using UIAComWrapper;
using Xunit;

public class WindowsMediaPlayerTests
{
    // Players of file major version 12 and 11, on both sides of the split: assemblies that carry that file version.
    private static readonly string Players = Directory.CreateTempSubdirectory().FullName;

    static WindowsMediaPlayerTests()
    {
        foreach (string version in new[] { "12", "11" })
        {
            PersistedAssemblyBuilder player = new PersistedAssemblyBuilder(new AssemblyName("wmplayer"), typeof(object).Assembly,
                new[] { new CustomAttributeBuilder(typeof(AssemblyFileVersionAttribute).GetConstructor(new[] { typeof(string) }), new object[] { version + ".0.0.0" }) });
            player.DefineDynamicModule("wmplayer");
            // Separate folders let both files keep the name wmplayer.exe.
            player.Save(Directory.CreateDirectory(Path.Combine(Players, version)).FullName + "/wmplayer.exe");
        }
    }

    private static ApplicationInfo Player(string folder, IntPtr windowHandle) =>
        new ApplicationInfo { ExecutablePath = Path.Combine(Players, folder, "wmplayer.exe"), WindowHandle = windowHandle };

    [Fact]
    public void EachPlayerVersionIsReadByItsOwnRetriever()
    {
        // Handle 621 ties the ApplicationInfo values below to this loaded window tree.
        AutomationTree.Load(621, AppContext.BaseDirectory + "player-window.txt");
        ServiceContainer host = PluginHost.Start();
        WindowsMediaPlayerLegacyRetreiver legacy = host.Retriever<WindowsMediaPlayerLegacyRetreiver>();
        WindowsMediaPlayerRetreiver current = host.Retriever<WindowsMediaPlayerRetreiver>();

        DocumentInfo document = current.GetDocument(Player("12", 621));
        Assert.Equal("Summer Breeze.mp3", document.DocumentName);
        Assert.Equal("wmplayer.exe", document.DocumentGroupName);
        // Each retriever returns null for the other version rather than reading it.
        Assert.Null(legacy.GetDocument(Player("12", 621)));

        Assert.Equal("Morning Walk.wma", legacy.GetDocument(Player("11", 621)).DocumentName);
        Assert.Null(current.GetDocument(Player("11", 621)));

        // A missing file or another program gives null, not an exception.
        Assert.Null(current.GetDocument(Player("missing", 621)));
        Assert.Null(current.GetDocument(new ApplicationInfo { ExecutablePath = "/opt/edge/msedge.exe", WindowHandle = 621 }));
    }

    [Fact]
    public void APlayingTimeIsNoDocument()
    {
        // A separate handle keeps this tree apart from the one the other test loads.
        AutomationTree.Load(622, AppContext.BaseDirectory + "player-playing-time.txt");

        Assert.Null(PluginHost.Start().Retriever<WindowsMediaPlayerRetreiver>().GetDocument(Player("12", 622)));
    }
}
