using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.ExchangeCalendar;

using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using System;
using System.Windows.Media;

using Exchange365WS;

/// <summary>
/// Helper class to get Exchange Calendar events.
/// </summary>
public static partial class ExchangeCalendarImporter
{
    /// <summary>
    /// Get calendar activities.
    /// </summary>
    /// <param name="timeline">The timeline.</param>
    /// <param name="getNewGroup">The get new group method.</param>
    /// <param name="getNewActivity">The get new activity method.</param>
    /// <param name="from">From datetime.</param>
    /// <param name="to">To datetime.</param>
    /// <param name="office365CalenderService">An instance of <see cref="Office365CalendarService"/> to be used.</param>
    /// <param name="decryptPassword">Calls to decrypt passwords.</param>
    /// <param name="dayStartShift">Used for the day view. Normally 00:00.</param>
    /// <returns>An array of the new activities.</returns>
    public static Activity[] GetEvents(
        ExchangeCalendarTimeline timeline,
        Func<Group> getNewGroup,
        Func<Activity> getNewActivity,
        DateTime from,
        DateTime to,
        Office365CalendarService office365CalenderService,
        Func<string, string> decryptPassword,
        TimeSpan dayStartShift)
    {
        // Stored credentials take precedence: when both a password and an account are present, the
        // access token is never consulted.
        if (timeline.Properties.TryGetValue(StringResources.GetString(10994), out var password))
        {
            if (timeline.Properties.TryGetValue(StringResources.GetString(10976), out var account))
            {
                // The password is stored encrypted and is only decrypted here, just before the
                // call.
                var rawCalendarItems = LegacyApi.ExchangeCalendarService.GetCalendarItems((string)account, decryptPassword((string)password), from, to);
                return ProcessCalendarItems(getNewActivity, getNewGroup, rawCalendarItems.ToArray(), from, to, dayStartShift);
            }
        }

        // Reached when either credential property is absent; a missing password alone is enough to
        // fall through to the token path.
        if (timeline.AccessToken != null)
        {
            var calendarItems = office365CalenderService.GetCalendarItems(from, to, timeline).Result;
            return ProcessOffice365CalendarItems(getNewActivity, getNewGroup, calendarItems, from, to, dayStartShift);
        }

        // Neither credential set is usable, so the caller receives an exception rather than an
        // empty array.
        throw new Exception("No valid token information found.");
    }

    /// <summary>
    /// Process the Exchange Calendar events.
    /// </summary>
    /// <param name="getActivity">The get new activity method.</param>
    /// <param name="getGroup">The get new group method.</param>
    /// <param name="calendarItems">The calendar events.</param>
    /// <param name="from">The activities from.</param>
    /// <param name="to">The activities to.</param>
    /// <param name="dayShift">The day view shift to be applied (normally 00:00).</param>
    /// <returns>An array of activities.</returns>
    private static Activity[] ProcessCalendarItems(Func<Activity> getActivity, Func<Group> getGroup, CalendarItemType[] calendarItems, DateTime from, DateTime to, TimeSpan dayShift)
    {
        var activities = new List<Activity>();

        var logGroup = getGroup();
        // All activities produced by one call share this single group and its color.
        logGroup.Color = Color.FromRgb((byte)EmbeddedArrayLoader.ReadInt(4), (byte)EmbeddedArrayLoader.ReadInt(5), (byte)EmbeddedArrayLoader.ReadInt(6));
        logGroup.DisplayName = StringResources.GetString(10293);
        // The source ID is the display string, so every call yields a group with the same
        // identity.
        logGroup.SetSourceID(StringResources.GetString(10293));
        logGroup.DisplayKey = logGroup.DisplayName;

        for (int i = 0; i < calendarItems.Length; i += 1)
        {
            var calendarItem = calendarItems[i];
            // An all-day event is kept only when its local start equals the shifted view start;
            // with a shift of 01:00 and from at 01:00, only an event starting at 00:00 matches.
            // All other all-day events are skipped.
            if (calendarItem.IsAllDayEvent && from - dayShift != calendarItem.Start.ToLocalTime())
            {
                continue;
            }

            var activity = getActivity();
            activity.SetSourceID(calendarItem.ItemId.Id);
            // An empty or null location adds nothing, so the display name is then just the
            // subject.
            var location = string.IsNullOrEmpty(calendarItem.Location)
                ? ""
                : string.Concat(StringResources.GetString(10282), calendarItem.Location, StringResources.GetString(10242));
            // Null and empty category arrays are treated the same and add no text.
            var categories = calendarItem.Categories == null || calendarItem.Categories.Length == 0
                ? ""
                : string.Concat(StringResources.GetString(10314), string.Join(StringResources.GetString(10304), calendarItem.Categories), StringResources.GetString(10687));
            activity.DisplayName = string.Concat(calendarItem.Subject, location, categories);
            activity.Notes = calendarItem.Subject;
            activity.Group = logGroup;
            // All-day events span the whole requested range and are marked inactive instead of
            // using their own times.
            if (calendarItem.IsAllDayEvent)
            {
                activity.StartTime = from;
                activity.EndTime = to;
                activity.IsActive = false;
            }
            else
            {
                // Times are converted to local time and clamped to the range, so an event crossing
                // from or to is cut at that boundary.
                activity.StartTime = calendarItem.Start.ToLocalTime();
                if (calendarItem.Start.ToLocalTime() < from)
                {
                    activity.StartTime = from;
                }
                activity.EndTime = calendarItem.End.ToLocalTime();
                if (calendarItem.End.ToLocalTime() > to)
                {
                    activity.EndTime = to;
                }
            }
            activities.Add(activity);
        }

        return activities.ToArray();
    }

    /// <summary>
    /// Process the Exchange Calendar events.
    /// </summary>
    /// <param name="getActivity">The get new activity method.</param>
    /// <param name="getGroup">The get new group method.</param>
    /// <param name="calendarItems">The calendar events.</param>
    /// <param name="from">The activities from.</param>
    /// <param name="to">The activities to.</param>
    /// <param name="dayShift">The day view shift to be applied (normally 00:00).</param>
    /// <returns>An array of activities.</returns>
    private static Activity[] ProcessOffice365CalendarItems(Func<Activity> getActivity, Func<Group> getGroup, Office365CalendarItem[] calendarItems, DateTime from, DateTime to, TimeSpan dayShift)
    {
        var activities = new List<Activity>();

        var logGroup = getGroup();
        logGroup.Color = Color.FromRgb((byte)EmbeddedArrayLoader.ReadInt(4), (byte)EmbeddedArrayLoader.ReadInt(5), (byte)EmbeddedArrayLoader.ReadInt(6));
        logGroup.DisplayName = StringResources.GetString(11198);
        logGroup.SetSourceID(StringResources.GetString(11198));
        logGroup.DisplayKey = logGroup.DisplayName;

        for (int i = 0; i < calendarItems.Length; i += 1)
        {
            var calendarItem = calendarItems[i];
            // Unlike the other path, start.dateTime is compared without ToLocalTime, so the match
            // depends on the time zone that value already carries.
            if (calendarItem.isAllDay && from - dayShift != calendarItem.start.dateTime)
            {
                continue;
            }

            var activity = getActivity();
            activity.SetSourceID(calendarItem.id);
            // Location is dereferenced directly here, so a null Location object throws instead of
            // being treated as empty.
            var location = string.IsNullOrEmpty(calendarItem.location.displayName)
                ? ""
                : string.Concat(StringResources.GetString(11191), calendarItem.location.displayName, StringResources.GetString(11186));
            var categories = calendarItem.categories != null && calendarItem.categories.Count() > 0
                ? string.Concat(StringResources.GetString(11184), string.Join(StringResources.GetString(11183), calendarItem.categories), StringResources.GetString(11178))
                : "";
            activity.DisplayName = string.Concat(calendarItem.subject, location, categories);
            activity.Notes = calendarItem.subject;
            activity.Group = logGroup;
            if (calendarItem.isAllDay)
            {
                activity.StartTime = from;
                activity.EndTime = to;
                activity.IsActive = false;
            }
            else
            {
                // Same clamping to the requested range as the other path, using the converted
                // local time.
                activity.StartTime = calendarItem.start.dateTime.ToLocalTime();
                if (calendarItem.start.dateTime.ToLocalTime() < from)
                {
                    activity.StartTime = from;
                }
                activity.EndTime = calendarItem.end.dateTime.ToLocalTime();
                if (calendarItem.end.dateTime.ToLocalTime() > to)
                {
                    activity.EndTime = to;
                }
            }
            activities.Add(activity);
        }

        return activities.ToArray();
    }
}
