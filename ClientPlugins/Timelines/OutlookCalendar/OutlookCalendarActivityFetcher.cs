/*
 * Lists Outlook calendar activities for a timeline one day at a time, newest day first. Each day
 * number becomes a time range in the home time zone, and that day's events are yielded newest
 * first.
 */
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using ClientPlugins.Timelines.OutlookCalendar;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly GlobalAppSettings _globalAppSettings;

        public OutlookCalendarActivityFetcher(
            ITimelineEntityFactory timelineEntityFactory,
            GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// Runs lazily as an iterator: the cast and the offset lookup happen only once the caller
        /// starts enumerating, and stopping early skips the remaining days. If endDate is below
        /// startDate, nothing is yielded.
        /// </summary>
        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
        {
            var offset = DateUtils.GetOffsetForTimeZone(_globalAppSettings.GetHomeLocation(null, false));
            // Counting down keeps the whole sequence newest first; e.g. startDate 10 and endDate
            // 12 query days 12, 11, then 10.
            for (int day = endDate; day >= startDate; day--)
            {
                var outlookCalendarTimeline = (OutlookCalendarTimeline)timeline;

                // Each day runs from its own start to the next day's start, both computed with the
                // same offset.
                var activities = OutlookCalendarImporter.GetEvents(outlookCalendarTimeline.OutlookCalendars, outlookCalendarTimeline.UseCategories,
                    () => _timelineEntityFactory.Create<Group>(outlookCalendarTimeline),
                    () => _timelineEntityFactory.Create<Activity>(outlookCalendarTimeline),
                    DateUtils.FromDayNumber(day, offset), DateUtils.FromDayNumber(day + 1, offset), offset);
                foreach (var activity in activities.OrderByDescending(x => x.StartTime))
                {
                    yield return activity;
                }
            }
        }
    }
}
