/*
 * Loads calendar activities for the day view on a background task and reports each timeline
 * separately through the callback. For every requested timeline it asks GoogleCalendarImporter for
 * events in the given range. It passes factory lambdas so that groups and activities are created
 * for that timeline, then wraps the activities in a DayViewLoadResult with no folders.
 */
namespace ClientPlugins.Timelines.GoogleCalendar;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;

public class GoogleCalendarDayViewLoader : IDayViewLoader
{
    private readonly ITimelineEntityFactory timelineEntityFactory;
    private readonly GoogleCalendarImporter googleCalendarImporter;

    public GoogleCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GoogleCalendarImporter googleCalendarImporter)
    {
        this.timelineEntityFactory = timelineEntityFactory;
        this.googleCalendarImporter = googleCalendarImporter;
    }

    public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
    {
        // BeginLoad returns at once, and onLoadComplete runs on a thread-pool thread once per
        // timeline, so callers get several calls, none of them on the calling thread.
        Task.Run(() =>
            {
                try
                {
                    foreach (Timeline timeline in timelinesWithTimestamps.Keys)
                    {
                        // A failure here is reported for this timeline alone with a null result
                        // and the exception, and the loop moves on to the next timeline. This
                        // includes the cast failing when a timeline is not a
                        // GoogleCalendarTimeline.
                        try
                        {
                            onLoadComplete(new[] { timeline }.ToDictionary(a => a, a => new DayViewLoadResult(googleCalendarImporter.GetEvents(
                                GoogleCalendarTimeline.GetTimelineKey((GoogleCalendarTimeline)a),
                                () => timelineEntityFactory.Create<Group>(timeline),
                                () => timelineEntityFactory.Create<Activity>(timeline),
                                GoogleCalendarTimeline.GetCalendarIds((GoogleCalendarTimeline)a),
                                fromLocalTime,
                                toLocalTime), new Folder[0], null)), null);
                        }
                        catch (Exception ex) { onLoadComplete(new[] { timeline }.ToDictionary(a => a, a => (DayViewLoadResult)null), ex); }
                    }
                }
                catch (Exception e) { onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(a => a, a => (DayViewLoadResult)null), e); }
            });
    }
}
