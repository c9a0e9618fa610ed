/*
 * Building this plugin class registers two Edge instances in the service registry: a document
 * retriever created with the logger factory, and the application status provider; registration
 * happens entirely inside the constructor.
 */
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Finkit.ManicTime.Shared.Plugins;
using Microsoft.Extensions.Logging;

namespace CyveTor.Client.Plugins.Edge
{
    [Plugin]
    public class PluginRegistrator
    {
        public PluginRegistrator(IServiceRegistry serviceRegistry, ILoggerFactory loggerFactory)
        {
            serviceRegistry.RegisterInstance<IDocumentRetreiver>(new EdgeDocumentRetreiver(loggerFactory));
            serviceRegistry.RegisterInstance<IApplicationStatusProvider>(new EdgeApplicationStatusProvider());
        }
    }
}
