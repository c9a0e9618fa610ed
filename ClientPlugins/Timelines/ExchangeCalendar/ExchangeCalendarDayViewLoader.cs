/*
 * Loads day-view data for Exchange calendar timelines in the background. For each timeline it sets
 * that timeline's credentials, fetches calendar items for the local-time range and wraps each one
 * in an activity. It keeps only activities that overlap the range, sorts them by start and pairs
 * them with an empty folder list. The outcome reaches the caller only through onLoadComplete, as a
 * dictionary keyed by timeline or as an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly Office365Credentials credentials;
        private readonly Office365CalendarService office365CalenderService;
        private readonly IPE ipe;
        private readonly GlobalAppSettings globalAppSettings;

        public ExchangeCalendarDayViewLoader(
            ITimelineEntityFactory timelineEntityFactory,
            Office365Credentials credentials,
            Office365CalendarService office365CalenderService,
            IPE iIpe,
            GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.ipe = iIpe;
            this.globalAppSettings = globalAppSettings;
            this.credentials = credentials;
            this.office365CalenderService = office365CalenderService;
        }

        public void BeginLoad(
            Dictionary<Timeline, object> timelinesWithTimestamps,
            DateTime fromLocalTime,
            DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            // Calendar events
            {
                // Only the keys are used; the timestamp values are ignored. Copying the keys to an
                // array fixes the set before the task starts.
                var timelines = timelinesWithTimestamps.Select(a => a.Key).ToArray();
                // The work runs on a thread-pool task, so onLoadComplete is called off the calling
                // thread. If GetCalendarItems throws, onLoadComplete gets the exception.
                var process = () =>
                {
                    // Events are fetched once per timeline, with the credentials stored on that
                    // timeline.
                    Dictionary<Timeline, DayViewLoadResult> result;
                    try
                    {
                        result = timelines.Select(timeline =>
                        {
                            // This cast throws for any timeline that is not an
                            // ExchangeCalendarTimeline, and the catch below reports it. The
                            // credentials are set globally just before each fetch, so this pairing
                            // must stay in this order.
                            credentials.SetGlobalCredentialsFromTimelineOptions((ExchangeCalendarTimeline)timeline);
                            // The blocking Result ties up the pool thread until the fetch
                            // finishes. The overlap filter keeps an event from 9:00 to 10:00 for
                            // the range 9:30–11:00. It drops an event that ends exactly at
                            // fromLocalTime.
                            var activities = office365CalenderService?.GetCalendarItems(fromLocalTime, toLocalTime, (ExchangeCalendarTimeline)timeline).Result?
                                .Select(o => new ExchangeCalendarActivity(
                                    timelineEntityFactory.Create<Group>(timeline),
                                    timelineEntityFactory.Create<Activity>(timeline),
                                    o))
                                .Where(o => o.StartTime < toLocalTime && o.EndTime > fromLocalTime)
                                .OrderBy(a => a.StartTime).ToArray();
                            // A missing service or a null item list maps the timeline to a null
                            // result, not to an empty one.
                            if (activities is null)
                                return (timeline, null);
                            return (timeline, new DayViewLoadResult(activities, new Folder[]{}));
                        }).ToDictionary(a => a.timeline, a => a.Item2);
                    }
                    catch (Exception exception)
                    {
                        // With no callback, a failure is discarded silently.
                        if (onLoadComplete != null)
                        {
                            onLoadComplete(null, exception);
                        }
                        return;
                    }

                    if (onLoadComplete != null)
                    {
                        onLoadComplete(result, null);
                    }
                };

                // The task is not awaited, so BeginLoad returns at once.
                Task.Run(process);
            }
        }
    }
}
