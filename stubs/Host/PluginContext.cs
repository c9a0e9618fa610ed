// Stands in for the host application's context of one loaded plug-in.
namespace Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
    public class PluginContext
    {
    }
}
