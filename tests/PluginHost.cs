using System.IO;
using System.Linq;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

/// <summary>The parts as the example starts them: every [Plugin] class built through the host stand-in.</summary>
public static class PluginHost
{
    /// <param name="context">The context that the host gives the plug-ins, when they need its data folders.</param>
    public static ServiceContainer Start(PluginContext context = null)
    {
        ServiceContainer host = new ServiceContainer();
        if (context != null)
            host.RegisterInstance(context);
        ExampleHost.StartPlugins(host, TextWriter.Null);
        return host;
    }

    public static T Retriever<T>(this ServiceContainer host) =>
        host.GetAllInstances<IDocumentRetreiver>().OfType<T>().Single();
}
