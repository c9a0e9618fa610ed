// Stands in for the host application's context of a loaded plug-in.
namespace Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
    /// <summary>What the host gives a plug-in: the folders for its files shared across machines and kept on this one.</summary>
    public class PluginContext
    {
        public string CommonDataFolder { get; set; }

        public string LocalDataFolder { get; set; }
    }
}
