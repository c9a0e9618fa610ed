/*
 * Wires the Exchange Calendar timeline into the client inside the constructor: it registers the
 * Office 365 calendar, authentication and credential services, then a timeline type and factory,
 * an activity entity factory, a source fetcher, a source type with a help tip, a day-view loader
 * and a setup step. Each of these registrations is keyed by the same timeline type name, and
 * afterwards the instance keeps only the translator.
 */
namespace ClientPlugins.Timelines.ExchangeCalendar;


using ClientPlugins.Timelines.ExchangeCalendar.Wizard;

using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;

[Plugin]
public class ExchangeCalendarLoaderPlugin
{
    private const string NameTranslationKey = "ManicTime.Plugin.ExchangeCalendar.Name";

    private readonly ITranslator translator;

    public ExchangeCalendarLoaderPlugin(
        IServiceLocator serviceLocator,
        ITranslator translator,
        ITimelineTypeRegistry timelineTypeRegistry,
        ISourceTypeRegistry sourceTypeRegistry,
        IObjectBuilder objectBuilder,
        PluginContext pluginContext,
        IServiceRegistry serviceRegistry)
    {
        this.translator = translator;

        // These service registrations come before the object builder creates the fetcher and the
        // day-view loader further down.
        serviceRegistry.RegisterInstance<Office365CalendarService>();
        serviceRegistry.RegisterInstance<Office365Authentication>();
        serviceRegistry.RegisterInstance<Office365Credentials>();


        // The name is passed as a delegate, so it is translated each time it is read rather than
        // once here.
        var timelineType = new TimelineType(pluginContext, ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () => translator.Translate(NameTranslationKey));
        timelineTypeRegistry.RegisterTimelineType(timelineType);
        // New timelines are named after their group's display name, or "Exchange Calendar" when
        // the group or its name is null.
        timelineTypeRegistry.RegisterTimelineFactory(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () => new ExchangeCalendarTimeline(timelineType, ExchangeCalendarLoaderPluginConstants.TimelineTypeName, ExchangeCalendarLoaderPluginConstants.TimelineTypeName, (a) => a.Group?.DisplayName ?? "Exchange Calendar"));

        timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () => new SingleGroupActivity());
        sourceTypeRegistry.RegisterSourceFetcher(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, objectBuilder.Build<ExchangeCalendarActivityFetcher>());
        var sourceType = new SourceType(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () => translator.Translate(NameTranslationKey), 130);
        // The title is translated once here, while the link is translated lazily through its
        // delegate.
        sourceType.AddHelpTip(Finkit.ManicTime.Common.WebTopics.HelpAddExchangeTimeline, translator.Translate(@"ManicTime.Plugin.ExchangeCalendar.Docs.Title"), () => translator.Translate(@"ManicTime.Plugin.ExchangeCalendar.Docs.WebLink"));
        sourceTypeRegistry.RegisterSourceType(sourceType);
        var dayViewLoader = objectBuilder.Build<ExchangeCalendarDayViewLoader>();
        sourceTypeRegistry.RegisterTimelineDayViewActivityLoader(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, dayViewLoader);
        // The view model is resolved from the locator each time the step is requested, not at
        // construction.
        sourceTypeRegistry.RegisterSetupStep(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () => serviceLocator.GetInstance<AddExchangeCalendarSourceTimelineViewModel>());
    }
}
