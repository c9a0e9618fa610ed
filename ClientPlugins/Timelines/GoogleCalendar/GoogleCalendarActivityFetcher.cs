/*
 * Supplies Google Calendar events as timeline activities, newest first. Enumerate walks backward
 * one day at a time from endDate to the converted start date. For each day it asks the injected
 * importer for that day's events and yields them sorted by start time, latest first. The importer
 * receives factories that create groups and activities tied to the requested timeline.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Queries;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    [UsedImplicitly]
    public class GoogleCalendarActivityFetcher : IActivityFetcher
    {
        [NotNull] private readonly ITimelineEntityFactory _timelineEntityFactory;
        [NotNull] private readonly GoogleCalendarImporter _googleCalendarImporter;
        [NotNull] private readonly GlobalAppSettings _globalAppSettings;

        public GoogleCalendarActivityFetcher([NotNull] ITimelineEntityFactory timelineEntityFactory, [NotNull] GoogleCalendarImporter googleCalendarImporter, [NotNull] GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _googleCalendarImporter = googleCalendarImporter;
            _globalAppSettings = globalAppSettings;
        }

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
        {
            var timelineKey = GoogleCalendarTimeline.GetTimelineKey((GoogleCalendarTimeline)timeline);
            // Only the lower bound goes through ConvertFromLocalDate and GetDate; endDate is used
            // as given.
            var from = (int)_globalAppSettings.TimelineUtilities.GetDate(_globalAppSettings.TimelineUtilities.ConvertFromLocalDate(startDate));
            // Because this is an iterator, each day is fetched only when the caller reads that
            // far, so stopping early skips older days.
            for (var date = endDate; date >= from; date--)
            {
                // Each query spans one day, from date to date + 1.
                foreach (var activity in _googleCalendarImporter.GetEvents(timelineKey, () => _timelineEntityFactory.Create<Group>(timeline), () => _timelineEntityFactory.Create<Activity>(timeline), GoogleCalendarTimeline.GetCalendarIds((GoogleCalendarTimeline)timeline), new TimelinePosition(date, _globalAppSettings), new TimelinePosition(date + 1, _globalAppSettings)).OrderByDescending(a => a.StartTime))
                {
                    yield return activity;
                }
            }
        }
    }
}
