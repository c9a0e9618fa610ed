/*
 * Registers the Outlook calendar timeline with the host when the plugin is constructed. The
 * constructor creates a timeline type and registers it with factories for timelines and their
 * activities, then registers a day-view loader, a setup step, a source type with its help and info
 * text, and an activity fetcher. All of these are keyed by nameof(OutlookCalendarLoaderPlugin),
 * which ties the registrations to one another.
 */
using System;
using Finkit.ManicTime.Shared.ObjectBuilding;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Finkit.ManicTime.Common;

namespace ClientPlugins.Timelines.OutlookCalendar;

[Plugin]
public class OutlookCalendarLoaderPlugin
{
    const string NameKey = "ManicTime.Plugin.OutlookCalendar.Name";
    readonly ITranslator translator;
    /// <summary>
    /// SourceTypeName and TimelineTypeName hold the same string.
    /// </summary>
    public const string SourceTypeName = "ManicTime/OutlookCalendar";
    public const string TimelineTypeName = "ManicTime/OutlookCalendar";

    public OutlookCalendarLoaderPlugin(IServiceLocator serviceLocator, ITranslator translator, ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry, IObjectBuilder objectBuilder, PluginContext pluginContext)
    {
        this.translator = translator;
        // Built once here; the registered day-view loader is this single instance.
        var dayViewLoader = objectBuilder.Build<OutlookCalendarDayViewLoader>();
        // The title is translated through a lambda, so it is looked up each time it is shown
        // rather than fixed at construction.
        var timelineType = new TimelineType(pluginContext, nameof(OutlookCalendarLoaderPlugin), () => this.translator.Translate("Manictime.Plugin.OutlookCalendar.Title")).WithHandsOnControl(true);
        timelineTypeRegistry.RegisterTimelineType(timelineType);

        // Each timeline's display name comes from its group's display name with spaces trimmed.
        timelineTypeRegistry.RegisterTimelineFactory(nameof(OutlookCalendarLoaderPlugin), () => new OutlookCalendarTimeline(timelineType, ResourceStrings.GetString(8227), ResourceStrings.GetString(8217), timeline => timeline.Group.DisplayName.Trim()));
        // Activities of this timeline are SingleGroupActivity, the type OutlookCalendarImporter
        // casts its new activities to before filling them.
        timelineTypeRegistry.RegisterTimelineEntityFactory(nameof(OutlookCalendarLoaderPlugin), () => new SingleGroupActivity());

        sourceTypeRegistry.RegisterTimelineDayViewActivityLoader(nameof(OutlookCalendarLoaderPlugin), dayViewLoader);
        // Passed as a method group, so the view model is resolved from the service locator when
        // the step runs, not while the plugin is constructed.
        sourceTypeRegistry.RegisterSetupStep(nameof(OutlookCalendarLoaderPlugin), serviceLocator.GetInstance<AddOutlookCalendarSourceTimelineViewModel>);

        var sourceType = 
            new SourceType(
                   nameof(OutlookCalendarLoaderPlugin)
                , () => this.translator.Translate("ManicTime.Plugin.OutlookCalendar.GetDataTitle")
                , SourceType.FetchSourceNamePriorityLevel.Lower)
                .WithAddViaApiInfo(WebTopics.HelpAddOutlookTimeline)
                .WithHelpSectionName("OutlookCalendarTimeline")
                .WithInfoMessageFunc(() => translator.Translate("OlonnaRT-18220"));
        sourceTypeRegistry.RegisterSourceType(sourceType);

        // The fetcher is built once through the object builder and registered under the same key
        // as the source type above.
        sourceTypeRegistry.RegisterSourceFetcher(nameof(OutlookCalendarLoaderPlugin), objectBuilder.Build<OutlookCalendarActivityFetcher>());
    }
}
