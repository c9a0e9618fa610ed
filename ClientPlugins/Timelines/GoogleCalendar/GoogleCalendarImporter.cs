/*
 * Turns calendar groups and events fetched from GoogleCalendarService into Group and Activity
 * entities for one time range. One group entity is made per calendar group and one activity per
 * kept event, and each activity is linked to its group. The activities are returned flattened into
 * one array.
 */
namespace ClientPlugins.Timelines.GoogleCalendar;

using System;
using System.Linq;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.AppSettings;

public class GoogleCalendarImporter
{
    private readonly GoogleCalendarService googleCalendarService;
    private readonly GlobalAppSettings globalAppSettings;

    public GoogleCalendarImporter(GoogleCalendarService googleCalendarService, GlobalAppSettings globalAppSettings)
    {
        this.googleCalendarService = googleCalendarService;
        this.globalAppSettings = globalAppSettings;
    }

    public Activity[] GetEvents(string timelineKey, Func<Group> createGroup, Func<Activity> createActivity, string[] calendarIds, DateTime from, DateTime to)
    {
        // ToArray runs every factory call and setter before returning, instead of waiting until
        // the caller enumerates the result.
        return googleCalendarService.GetGroupsWithEvents(timelineKey, from, to, calendarIds)
            .SelectMany(g =>
            {
                var currentGroup = createGroup();

                GoogleLoaderUtils.SetKey(currentGroup, g.Id);
                GoogleLoaderUtils.SetDisplayKey(currentGroup, GoogleLoaderUtils.GetKey(currentGroup));
                GoogleLoaderUtils.SetColor(currentGroup, g.Color);
                GoogleLoaderUtils.SetTitle(currentGroup, g.Title);

                // This is the home location's offset, recomputed for each group and read only by
                // the all-day filter.
                var currentOffset = GoogleLoaderUtils.GetUtcOffset(globalAppSettings.GetHomeLocation(null, false));

                // Timed events always pass. An all-day event is kept only when its start date is
                // on or before the start of the range and its end date is on or after the end of
                // the range, with both bounds shifted back by the offset.
                return g.CalendarEvents
                .Where(b => !b.IsAllDay || (b.StartTime.Date <= from - currentOffset && b.EndTime.Date >= to - currentOffset))
                .Select(x =>
                {
                    var currentEvent = createActivity();

                    GoogleLoaderUtils.SetTitle(currentEvent, x.Summary);
                    // The location, when present, is appended to the description between two
                    // resource strings.
                    GoogleLoaderUtils.SetSublabel(currentEvent, x.Description + (!string.IsNullOrEmpty(x.Location) ? StringResources.GetString(17634) + x.Location + StringResources.GetString(17610) : ""));

                    GoogleLoaderUtils.SetGroup(currentEvent, currentGroup);
                    GoogleLoaderUtils.SetKey(currentEvent, x.Id);

                    if (!x.IsAllDay)
                    {
                        // Times are clipped to the range: with from at 09:00, an 08:00–10:00 event
                        // becomes 09:00–10:00.
                        GoogleLoaderUtils.SetStartTime(currentEvent, GoogleLoaderUtils.ToLocalTime(from > x.StartTime ? from : x.StartTime));
                        GoogleLoaderUtils.SetEndTime(currentEvent, GoogleLoaderUtils.ToLocalTime(to < x.EndTime ? to : x.EndTime));
                    }
                    else
                    {
                        // All-day events span the whole range and are marked inactive.
                        GoogleLoaderUtils.SetStartTime(currentEvent, GoogleLoaderUtils.ToLocalTime(from));
                        GoogleLoaderUtils.SetEndTime(currentEvent, GoogleLoaderUtils.ToLocalTime(to));
                        GoogleLoaderUtils.SetIsActive(currentEvent, false);
                    }

                    return currentEvent;
                });
            }).ToArray();
    }
}
