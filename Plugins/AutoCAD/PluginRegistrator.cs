/*
 * Registers one AutoCADRetriever instance as the IDocumentRetreiver service in the supplied
 * registry whenever this plugin class is constructed.
 */
using Finkit.ManicTime.Shared.Plugins;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.AutoCAD;

[Plugin]
public class PluginRegistrator
{
    #region Constructors

    public PluginRegistrator(IServiceRegistry serviceRegistry)
    {
        serviceRegistry.RegisterInstance<IDocumentRetreiver>(new AutoCADRetriever());
    }

    #endregion
}
