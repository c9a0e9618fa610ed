using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClientPlugins.Timelines.ExchangeCalendar;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Xunit;

public class ExchangeCalendarTests
{
    private const string TypeName = ExchangeCalendarLoaderPluginConstants.TimelineTypeName;

    // A meeting, an all-day event on the same day and a review two days later.
    private const string Events = """
        [
          { "id": "standup", "subject": "Stand-up", "isAllDay": false,
            "start": { "dateTime": "2024-06-03T09:00:00", "timeZone": "UTC" }, "end": { "dateTime": "2024-06-03T09:15:00", "timeZone": "UTC" } },
          { "id": "offsite", "subject": "Team offsite", "isAllDay": true,
            "start": { "dateTime": "2024-06-03T00:00:00", "timeZone": "UTC" }, "end": { "dateTime": "2024-06-04T00:00:00", "timeZone": "UTC" } },
          { "id": "review", "subject": "Design review", "isAllDay": false,
            "start": { "dateTime": "2024-06-05T14:00:00", "timeZone": "UTC" }, "end": { "dateTime": "2024-06-05T15:00:00", "timeZone": "UTC" } }
        ]
        """;

    private static readonly DateTime June3 = new DateTime(2024, 6, 3), June4 = new DateTime(2024, 6, 4);

    private sealed class Opened : IDisposable
    {
        public ServiceContainer Host = PluginHost.Start();
        public Timeline Timeline;
        private readonly IDisposable standIn;
        private readonly string eventsFile = Path.GetTempFileName();

        public Opened(string acceptedToken = "stored-token")
        {
            File.WriteAllText(eventsFile, Events);
            // The client is given token, while the server gets accept. Differing values make every
            // request unauthorized.
            Dictionary<string, string> options = new Dictionary<string, string> { ["events"] = eventsFile, ["token"] = "stored-token", ["accept"] = acceptedToken };
            (Timeline, standIn) = ExampleHost.OpenTimeline(Host, TypeName, options);
        }

        public T Get<T>() where T : class => Host.GetInstance<TimelineRegistry>().Get<T>(TypeName);

        public void Dispose()
        {
            standIn.Dispose();
            File.Delete(eventsFile);
        }
    }

    private static string[] Subjects(IEnumerable<Finkit.ManicTime.Plugins.Activities.Activity> activities) => activities.Select(a => a.DisplayName).ToArray();

    [Fact]
    public void PluginRegistersTheTimelineTypeWithItsSourceLoaderFetcherAndSetupStep()
    {
        TimelineRegistry timelines = PluginHost.Start().GetInstance<TimelineRegistry>();

        Assert.IsType<ExchangeCalendarTimeline>(timelines.CreateTimeline(TypeName));
        Assert.IsType<ExchangeCalendarActivityFetcher>(timelines.Get<IActivityFetcher>(TypeName));
        Assert.IsType<ExchangeCalendarDayViewLoader>(timelines.Get<IDayViewLoader>(TypeName));
        Assert.NotNull(timelines.Get<TimelineType>(TypeName));
        Assert.NotNull(timelines.Get<Func<Finkit.ManicTime.Client.Views.WizardModel<Finkit.ManicTime.Client.Views.TimelineEditorWizardState>>>(TypeName));
        Assert.EndsWith(".ExchangeCalendar.Docs.Title", timelines.Get<SourceType>(TypeName).HelpTitle);
    }

    [Fact]
    public void DayViewGivesTheEventsOfTheRangeOrderedByStart()
    {
        using Opened opened = new Opened();

        DayViewLoadResult result = ExampleHost.LoadDayView(opened.Get<IDayViewLoader>(), opened.Timeline, June3, June4);

        // The offsite starts at midnight and the stand-up at 9:00, so the all-day event comes
        // first. The review on 5 June lies outside the range.
        Assert.Equal(new[] { "Team offsite", "Stand-up" }, Subjects(result.Activities));
        // The start reads 09:00, the same clock time as the file's UTC value.
        Assert.Equal(June3.AddHours(9), result.Activities[1].StartTime);
    }

    [Fact]
    public void DayViewShowsEventsThatBeginBeforeTheRangeOrReachPastIt()
    {
        using Opened opened = new Opened();

        // The range runs from 9:10 to 12:00. The stand-up began at 9:00 and the offsite spans the
        // day, so both overlap and both are shown.
        DayViewLoadResult result = ExampleHost.LoadDayView(opened.Get<IDayViewLoader>(), opened.Timeline, June3.AddHours(9).AddMinutes(10), June3.AddHours(12));

        Assert.Equal(new[] { "Team offsite", "Stand-up" }, Subjects(result.Activities));
    }

    [Fact]
    public void SearchListsTheEventsOfTheDaysOrderedByStart()
    {
        using Opened opened = new Opened();

        // Across three days the events are ordered by start, oldest first.
        Assert.Equal(new[] { "Team offsite", "Stand-up", "Design review" }, Subjects(ExampleHost.Search(opened.Get<IActivityFetcher>(), opened.Timeline, June3, June3.AddDays(3))));
        // Starting on 5 June leaves only the review.
        Assert.Equal(new[] { "Design review" }, Subjects(ExampleHost.Search(opened.Get<IActivityFetcher>(), opened.Timeline, June3.AddDays(2), June3.AddDays(3))));
    }

    [Fact]
    public void RefusedStoredTokenGivesTheServiceError()
    {
        using Opened opened = new Opened(acceptedToken: "renewed-token");

        // ToArray makes the whole search run inside the assert, and the failure arrives wrapped in
        // AggregateException.
        AggregateException refused = Assert.Throws<AggregateException>(() => ExampleHost.Search(opened.Get<IActivityFetcher>(), opened.Timeline, June3, June4).ToArray());

        // The 401 from the server surfaces as a message starting with Error: Unauthorized.
        Assert.StartsWith("Error: Unauthorized", refused.InnerException.Message);
        // The day view may wrap the failure differently, so only its innermost exception is
        // checked.
        Exception dayView = Assert.ThrowsAny<Exception>(() => ExampleHost.LoadDayView(opened.Get<IDayViewLoader>(), opened.Timeline, June3, June4));
        Assert.StartsWith("Error: Unauthorized", dayView.GetBaseException().Message);
    }
}
