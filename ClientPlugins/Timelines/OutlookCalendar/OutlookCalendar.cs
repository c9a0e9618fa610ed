namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// A calendar chosen for a timeline: its display name, its folder id and the colour of its group.
    /// </summary>
    public class OutlookCalendar
    {
        public string Name { get; set; }
        public string CalendarId { get; set; }
        public int Color { get; set; }
    }
}
