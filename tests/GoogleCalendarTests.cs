using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ClientPlugins.Timelines.GoogleCalendar;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Xunit;

public class GoogleCalendarTests
{
    private const string TypeName = GoogleCalendarLoaderPlugin.TimelineTypeName;

    // Work: a release that runs past midnight into 3 June and a stand-up. Home: a week-long all-day
    // conference and a dentist on 4 June. Travel: a flight on 3 June and an all-day holiday on 4 June.
    private const string Account = """
        [
          { "id": "work", "summary": "Work", "colorId": "9", "events": [
            { "id": "release", "summary": "Release night", "start": { "dateTime": "2024-06-02T22:00:00" }, "end": { "dateTime": "2024-06-03T01:30:00" } },
            { "id": "standup", "summary": "Stand-up", "start": { "dateTime": "2024-06-03T09:00:00" }, "end": { "dateTime": "2024-06-03T09:15:00" } } ] },
          { "id": "home", "summary": "Home", "colorId": "4", "events": [
            { "id": "conference", "summary": "Conference", "start": { "date": "2024-06-01" }, "end": { "date": "2024-06-08" } },
            { "id": "dentist", "summary": "Dentist", "start": { "dateTime": "2024-06-04T10:00:00" }, "end": { "dateTime": "2024-06-04T11:00:00" } } ] },
          { "id": "travel", "summary": "Travel", "colorId": "2", "events": [
            { "id": "flight", "summary": "Flight", "start": { "dateTime": "2024-06-03T12:00:00" }, "end": { "dateTime": "2024-06-03T14:00:00" } },
            { "id": "holiday", "summary": "Holiday", "start": { "date": "2024-06-04" }, "end": { "date": "2024-06-05" } } ] }
        ]
        """;

    private static readonly DateTime June3 = new DateTime(2024, 6, 3), June4 = new DateTime(2024, 6, 4), June5 = new DateTime(2024, 6, 5);

    /// <summary>The plug-ins started with a data folder, and a timeline of the work and home calendars with its stored credential.</summary>
    private sealed class Opened : IDisposable
    {
        private readonly string dataFolder = Directory.CreateTempSubdirectory().FullName;
        private readonly string accountFile = Path.GetTempFileName();
        public readonly ServiceContainer Host;
        public readonly GoogleCalendarTimeline Timeline;

        public Opened()
        {
            File.WriteAllText(accountFile, Account);
            Host = PluginHost.Start(new PluginContext { LocalDataFolder = dataFolder });
            Dictionary<string, string> options = new Dictionary<string, string> { ["account"] = accountFile, ["calendars"] = "work,home" };
            Timeline = (GoogleCalendarTimeline)ExampleHost.OpenTimeline(Host, TypeName, options).Item1;
        }

        public T Get<T>() where T : class => Host.GetInstance<TimelineRegistry>().Get<T>(TypeName);

        public Activity[] Import(string[] calendarIds, DateTime from, DateTime to) =>
            Host.GetInstance<GoogleCalendarImporter>().GetEvents(Timeline.CredentialKey, () => new Group(), () => new SingleGroupActivity(), calendarIds, from, to);

        public void Dispose()
        {
            Directory.Delete(dataFolder, true);
            File.Delete(accountFile);
        }
    }

    private static string[] Titles(IEnumerable<Activity> activities) => activities.Select(a => a.DisplayName).ToArray();

    [Fact]
    public void PluginRegistersTheTimelineTypeWithItsSourceLoaderFetcherAndSetupStep()
    {
        TimelineRegistry timelines = PluginHost.Start().GetInstance<TimelineRegistry>();

        Assert.IsType<GoogleCalendarTimeline>(timelines.CreateTimeline(TypeName));
        Assert.IsType<GoogleCalendarActivityFetcher>(timelines.Get<IActivityFetcher>(TypeName));
        Assert.IsType<GoogleCalendarDayViewLoader>(timelines.Get<IDayViewLoader>(TypeName));
        Assert.IsType<AddGoogleCalendarTimelineViewModel>(timelines.Get<Func<WizardModel<TimelineEditorWizardState>>>(TypeName)());
        Assert.IsType<byte[]>(timelines.Get<SourceType>(TypeName).Logo);
    }

    [Fact]
    public void DayViewGivesEachSelectedCalendarAsAGroupWithItsEventsInTheRange()
    {
        using Opened opened = new Opened();

        DayViewLoadResult result = ExampleHost.LoadDayView(opened.Get<IDayViewLoader>(), opened.Timeline, June3, June4);

        // Events come calendar by calendar, work then home, not by start: the conference began on
        // 1 June yet comes last. Travel is not selected, so the flight is missing. The dentist on
        // 4 June lies past the range, and the release that began on 2 June still overlaps it.
        Assert.Equal(new[] { "Release night", "Stand-up", "Conference" }, Titles(result.Activities));
        // Only the selected calendars become groups. The colour is compared as the number 9, not
        // the account's text "9".
        Assert.Equal(new[] { ("work", "Work", (object)9), ("home", "Home", 4) },
            result.Activities.Select(a => a.Group).Distinct().Select(g => (g.SourceId, g.DisplayName, g.Color)));
    }

    [Fact]
    public void SearchWalksTheDaysFromTheLastNewestFirst()
    {
        using Opened opened = new Opened();

        // Days are walked from 4 June back to 3 June, and each day lists its events newest start
        // first. The conference spans both days, so it appears in each. 5 June is the exclusive
        // end; otherwise the conference would appear a third time.
        Assert.Equal(new[] { "Dentist", "Conference", "Stand-up", "Release night", "Conference" },
            Titles(ExampleHost.Search(opened.Get<IActivityFetcher>(), opened.Timeline, June3, June5)));
    }

    [Fact]
    public void SetupListsTheAccountsCalendarsWithTheTimelinesCalendarsChecked()
    {
        using Opened opened = new Opened();
        opened.Timeline.Title = "Mine";
        // This replaces the work and home selection made when the timeline was opened, so the
        // checks must follow the timeline's current ids.
        opened.Timeline.SetCalendarIds(new[] { "home", "travel" });
        AddGoogleCalendarTimelineViewModel setup = (AddGoogleCalendarTimelineViewModel)opened.Get<Func<WizardModel<TimelineEditorWizardState>>>()();
        setup.State = new TimelineEditorWizardState { Timeline = opened.Timeline };

        setup.OnViewLoaded(false);

        // The list is filled in the background after the view loads, so this polls for up to 5
        // seconds.
        Assert.True(SpinWait.SpinUntil(() => setup.CalendarListVisible, TimeSpan.FromSeconds(5)));
        // Every calendar of the account is listed in the account's order, and only the checked
        // flags come from the timeline.
        Assert.Equal(new[] { ("work", false), ("home", true), ("travel", true) }, setup.CalendarList.Select(c => (c.Id, c.Checked)));
    }

    [Fact]
    public void SetupShowsTheErrorWhenTheCalendarListCannotBeRead()
    {
        using Opened opened = new Opened();
        opened.Timeline.Title = "Mine";
        // No credential is stored under this key, so reading the calendar list fails.
        opened.Timeline.CredentialKey = "not stored";
        AddGoogleCalendarTimelineViewModel setup = (AddGoogleCalendarTimelineViewModel)opened.Get<Func<WizardModel<TimelineEditorWizardState>>>()();
        setup.State = new TimelineEditorWizardState { Timeline = opened.Timeline };

        setup.OnViewLoaded(false);

        Assert.True(SpinWait.SpinUntil(() => setup.Error != null, TimeSpan.FromSeconds(5)));
        // On failure the error is set and the list stays hidden.
        Assert.False(setup.CalendarListVisible);
    }

    [Fact]
    public void ImporterKeepsAnAllDayEventOnlyWhenItCoversTheRangeThenFillsItInactive()
    {
        using Opened opened = new Opened();

        // The range from 3 to 5 June covers two days. The conference spans all of it and is kept,
        // while the one-day holiday covers only part and is dropped.
        Activity[] activities = opened.Import(new[] { "home", "travel" }, June3, June5);

        // The order follows the calendars given, home then travel, so the dentist on 4 June comes
        // before the flight on 3 June.
        Assert.Equal(new[] { "Conference", "Dentist", "Flight" }, Titles(activities));
        // The kept all-day event is cut to the range, 3 June to 5 June, and marked inactive.
        Assert.Equal((June3, June5, false), (activities[0].StartTime, activities[0].EndTime, activities[0].IsActive));
    }

    [Fact]
    public void ImporterClipsTimedEventsToTheRange()
    {
        using Opened opened = new Opened();

        // The range runs from 01:00 to 09:10. The release began on 2 June and ends at 01:30, and
        // the stand-up runs from 9:00 to 9:15.
        Activity[] activities = opened.Import(new[] { "work" }, June3.AddHours(1), June3.AddHours(9).AddMinutes(10));

        // Both events are cut to the range: the release to 01:00 to 01:30, and the stand-up to
        // 09:00 to 09:10.
        Assert.Equal(new[] { (June3.AddHours(1), June3.AddHours(1.5)), (June3.AddHours(9), June3.AddHours(9).AddMinutes(10)) },
            activities.Select(a => (a.StartTime, a.EndTime)));
    }
}
