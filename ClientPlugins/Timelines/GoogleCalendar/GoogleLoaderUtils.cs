namespace ClientPlugins.Timelines.GoogleCalendar;

using System;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;

/// <summary>
/// Sets what the importer reads from a calendar and its events on the timeline's groups and activities.
/// </summary>
public static class GoogleLoaderUtils
{
    public static void SetKey(Group group, string key) => group.SetSourceID(key);

    public static string GetKey(Group group) => group.SourceId;

    public static void SetDisplayKey(Group group, string displayKey) => group.DisplayKey = displayKey;

    public static void SetColor(Group group, int color) => group.Color = color;

    public static void SetTitle(Group group, string title) => group.DisplayName = title;

    public static void SetTitle(Activity activity, string title) => activity.DisplayName = title;

    public static void SetSublabel(Activity activity, string sublabel) => activity.Notes = sublabel;

    public static void SetGroup(Activity activity, Group group) => activity.Group = group;

    public static void SetKey(Activity activity, string key) => activity.SetSourceID(key);

    public static void SetStartTime(Activity activity, DateTime startTime) => activity.StartTime = startTime;

    public static void SetEndTime(Activity activity, DateTime endTime) => activity.EndTime = endTime;

    public static void SetIsActive(Activity activity, bool isActive) => activity.IsActive = isActive;

    /// <summary>The events' times are the clock times of this machine's time zone.</summary>
    public static DateTime ToLocalTime(DateTime time) => DateTime.SpecifyKind(time, DateTimeKind.Local);

    /// <summary>The offset from UTC of the home time zone, now.</summary>
    public static TimeSpan GetUtcOffset(TimeZoneInfo homeTimeZone) => homeTimeZone.GetUtcOffset(DateTimeOffset.Now);
}
