namespace ClientPlugins.Timelines.GoogleCalendar;

/// <summary>
/// One of the account's calendars in the setup page's list; the checked ones are the timeline's.
/// </summary>
public class GoogleCalendarListItem
{
    public string Id { get; set; }

    public string Title { get; set; }

    public bool Checked { get; set; }
}
