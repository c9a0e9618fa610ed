using Finkit.ManicTime.Shared.Plugins;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging;

namespace CyveTor.Client.Plugins.WindowsMediaPlayer
{
    [Plugin]
    public class PluginRegistrator
    {
        public PluginRegistrator(IServiceRegistry serviceRegistry, ILoggerFactory loggerFactory)
        {
            // Both retrievers are registered. Their version ranges are disjoint, so for a given
            // player window at most one returns a document.
            serviceRegistry.RegisterInstance<IDocumentRetreiver>(new WindowsMediaPlayerLegacyRetreiver(loggerFactory));
            serviceRegistry.RegisterInstance<IDocumentRetreiver>(new WindowsMediaPlayerRetreiver(loggerFactory));
        }
    }
}
