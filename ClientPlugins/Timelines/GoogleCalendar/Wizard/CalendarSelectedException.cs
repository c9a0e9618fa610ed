namespace ClientPlugins.Timelines.GoogleCalendar.Wizard;

using System;

/// <summary>
/// No calendar was checked on the setup page.
/// </summary>
public class CalendarSelectedException : Exception
{
    public CalendarSelectedException(string message) : base(message)
    {
    }
}
