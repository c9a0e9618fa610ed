namespace ClientPlugins.Timelines.GoogleCalendar;
using Finkit.ManicTime.Plugins.Timelines;
using System;

/// <summary>
/// A timeline of the calendars that its setup selected, read with the credential stored under its key.
/// </summary>
public class GoogleCalendarTimeline : Timeline
{
    /// <summary>
    /// The user name of the signed-in account.
    /// </summary>
    public string Username
    {
        // Values are kept in the timeline's property bag, so the key strings must stay stable.
        get => this.GetPropertyValueOrDefault<string>("GoogleCalendar.Username");
        set => this.SetProperty("GoogleCalendar.Username", value);
    }

    /// <summary>
    /// The key under which the sign-in stored this timeline's credential.
    /// </summary>
    public string CredentialKey
    {
        get => this.GetPropertyValueOrDefault<string>("GoogleCalendar.CredentialKey");
        set => this.SetProperty("GoogleCalendar.CredentialKey", value);
    }

    /// <summary>
    /// Selects the calendars that the timeline shows.
    /// </summary>
    public void SetCalendarIds(string[] calendarIds) => this.SetProperty("GoogleCalendar.CalendarIds", calendarIds);

    /// <summary>
    /// The ids of the selected calendars, or null when none were selected yet.
    /// </summary>
    public static string[] GetCalendarIds(GoogleCalendarTimeline timeline) => timeline.GetPropertyValueOrDefault<string[]>("GoogleCalendar.CalendarIds");

    public static string GetTimelineKey(GoogleCalendarTimeline timeline) => timeline.CredentialKey;

    /// <param name="timelineType">The timeline type.</param>
    /// <param name="getUserSettings">Gets the timeline's own user settings; what the timeline stores is kept in its properties.</param>
    /// <param name="flag">The plug-in passes false; nothing here reads it.</param>
    public GoogleCalendarTimeline(TimelineType timelineType, Func<Timeline, object> getUserSettings, bool flag)
        : base(timelineType, timelineType.TypeName, timelineType.TypeName, null)
    { }
}
