/*
 * Loads Outlook calendar events for the day view in the background and reports each timeline
 * separately through a callback as soon as its events are read. Each report is a one-entry
 * dictionary holding either the events with an empty folder list, or a null result with the
 * exception that caused it.
 */
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using ClientPlugins.Timelines.OutlookCalendar;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly GlobalAppSettings _globalAppSettings;

        public OutlookCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _globalAppSettings = globalAppSettings;
        }

        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            // Returns at once; the loading and every callback run on a thread-pool thread, so
            // onLoadComplete must cope with being called off the caller's thread.
            Task.Run(() =>
            {
                try
                {
                    foreach (var key in timelinesWithTimestamps.Keys)
                    {
                        // A failure here stays with this timeline: it is logged and reported, and
                        // the loop moves on to the next key.
                        try
                        {
                            var timeline = (OutlookCalendarTimeline)key;
                            
                            // The events are read inside the value selector, so an import error
                            // surfaces in the catch below. The home time zone offset is looked up
                            // again for each timeline.
                            onLoadComplete(new[] { key }.ToDictionary(x => x,
                                                x =>
                                                new DayViewLoadResult(
                                                    OutlookCalendarImporter.GetEvents(timeline.OutlookCalendars, timeline.UseCategories,
                                                            () => _timelineEntityFactory.Create<Group>(timeline),
                                                            () => _timelineEntityFactory.Create<Activity>(timeline),
                                                            fromLocalTime, toLocalTime, DateUtils.GetOffsetForTimeZone(_globalAppSettings.GetHomeLocation(null, false))),
                                                        new Folder[0], null)),
                                            null);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                            onLoadComplete(new[] { key }.ToDictionary(x => x, x => (DayViewLoadResult)null), ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    // Reached by errors the per-timeline handler does not catch, such as a throw
                    // from the callback inside it; every timeline, including those already
                    // reported, then gets a null result.
                    onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(x => x, x => (DayViewLoadResult)null), ex);
                }
            });
        }
    }
}
