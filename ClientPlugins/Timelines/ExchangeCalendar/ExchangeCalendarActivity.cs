using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// One calendar event as an activity of the timeline: its subject, its start and end in local
    /// time, and the group it is shown in.
    /// </summary>
    public class ExchangeCalendarActivity : Activity
    {
        public ExchangeCalendarActivity(Group group, Activity activity, Office365CalendarItem calendarItem)
        {
            this.DisplayName = calendarItem.subject;
            this.Group = group;
            this.StartTime = calendarItem.start.dateTime.ToLocalTime();
            this.EndTime = calendarItem.end.dateTime.ToLocalTime();
        }
    }
}
