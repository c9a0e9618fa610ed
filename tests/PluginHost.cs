using System.IO;
using System.Linq;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Finkit.ManicTime.Shared.ObjectBuilding;

/// <summary>The parts as the example starts them: every [Plugin] class built through the host stand-in.</summary>
public static class PluginHost
{
    public static ServiceContainer Start()
    {
        ServiceContainer host = new ServiceContainer();
        ExampleHost.StartPlugins(host, TextWriter.Null);
        return host;
    }

    public static T Retriever<T>(this ServiceContainer host) =>
        host.GetAllInstances<IDocumentRetreiver>().OfType<T>().Single();
}
