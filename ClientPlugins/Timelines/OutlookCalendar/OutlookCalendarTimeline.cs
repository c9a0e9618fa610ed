namespace ClientPlugins.Timelines.OutlookCalendar;
using Finkit.ManicTime.Plugins.Timelines;
using System;
using System.Collections.Generic;

/// <summary>
/// A timeline of calendar appointments, read from the calendars chosen in the wizard.
/// </summary>
public class OutlookCalendarTimeline : Timeline
{
    /// <summary>
    /// The calendars that the timeline reads.
    /// </summary>
    public List<OutlookCalendar> OutlookCalendars
    {
        get => this.GetPropertyValueOrDefault<List<OutlookCalendar>>("OutlookCalendar.OutlookCalendars");
        set => this.SetProperty("OutlookCalendar.OutlookCalendars", value);
    }

    /// <summary>
    /// Whether appointments are grouped by their first category rather than by their subject.
    /// </summary>
    public bool UseCategories
    {
        get => this.GetPropertyValueOrDefault<bool>("OutlookCalendar.UseCategories");
        set => this.SetProperty("OutlookCalendar.UseCategories", value);
    }

    public string HistoricalEmailAddress
    {
        get => this.GetPropertyValueOrDefault<string>("OutlookCalendar.HistoricalEmailAddress");
        set => this.SetProperty("OutlookCalendar.HistoricalEmailAddress", value);
    }

    public OutlookCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
        : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
    { }
}
