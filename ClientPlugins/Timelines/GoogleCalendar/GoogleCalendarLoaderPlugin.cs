/*
 * Registers the calendar timeline and its source with the host when the plugin is constructed, and
 * keeps no state. The constructor builds one TimelineType and gives the timeline registry
 * factories for timelines and their activity entities. It then builds a SourceType and registers
 * its setup step, fetcher and day-view loader under the source type name. Last, it registers the
 * calendar service and the importer for other code to resolve.
 */
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Finkit.ManicTime.Shared.Settings;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Google.Apis.Calendar.v3.Data;

namespace ClientPlugins.Timelines.GoogleCalendar
{
	/// <summary>
	/// This is the main plugin class. It contains the logic for registering and constructing plugin object.
	/// </summary>
	[Plugin]
	public class GoogleCalendarLoaderPlugin
	{
		public const string SourceTypeName = "ManicTime/GoogleCalendar";
		public const string TimelineTypeName = "ManicTime/GoogleCalendar";
		private const string NameTranslationKey = "ManicTime.Plugin.GoogleCalendar.Name";

		public GoogleCalendarLoaderPlugin(IServiceLocator serviceLocator, ITranslator translator, ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry, IObjectBuilder objectBuilder, PluginContext pluginContext, IServiceRegistry serviceRegistry)
		{
			TimelineType timelineType = new TimelineType(
				pluginContext,
				TimelineTypeName,
				() => translator.Translate("ManicTime.Plugin.GoogleCalendar.Name"));

			timelineTypeRegistry.RegisterTimelineType(timelineType);

			// Each created timeline gets a settings lookup that resolves ISettingsProvider through
			// the service locator when it runs, keyed by that timeline's id.
			timelineTypeRegistry.RegisterTimelineFactory(
				TimelineTypeName,
				() => new GoogleCalendarTimeline(
					timelineType,
					timeline => serviceLocator.GetInstance<ISettingsProvider>().GetUserSettings(timeline.Id),
					false));

			timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>(
				TimelineTypeName,
				() => new SingleGroupActivity());

			SourceType sourceType = new SourceType(SourceTypeName,
				() => translator.Translate("ManicTime.Plugin.GoogleCalendar.Name"),
				10) { Logo = Resources.GoogleCalendarLogo };
			sourceType.AddHelpTip(WebTopics.HelpAddGoogleTimeline,
				translator.Translate("ManicTime.Plugin.MicrosoftCalendarSource.Help"),
				() => translator.Translate("ManicTime.Plugin.GoogleCalendarSource.Link"));
			sourceTypeRegistry.RegisterSourceType(sourceType);
			// The lambda puts off resolving the setup view model until the registry calls it, so a
			// fresh instance can come from the locator each time.
			sourceTypeRegistry.RegisterSetupStep(SourceTypeName, () => serviceLocator.GetInstance<AddGoogleCalendarTimelineViewModel>());
			sourceTypeRegistry.RegisterSourceFetcher(SourceTypeName, objectBuilder.Build<GoogleCalendarActivityFetcher>());

			GoogleCalendarDayViewLoader dayViewLoader = objectBuilder.Build<GoogleCalendarDayViewLoader>();
			sourceTypeRegistry.RegisterTimelineDayViewActivityLoader(SourceTypeName, dayViewLoader);

			// The context is passed by its constructor parameter name, because the service keeps
			// sign-in credentials in that context's local data folder.
			GoogleCalendarService googleCalendarService = objectBuilder.Build<GoogleCalendarService>(
				new ConstructorParameter("pluginContext", pluginContext));
			// One built instance is registered, so every consumer shares the same service.
			serviceRegistry.RegisterInstance(googleCalendarService);
			serviceRegistry.RegisterInstance<GoogleCalendarImporter>();

		}
	}
}
