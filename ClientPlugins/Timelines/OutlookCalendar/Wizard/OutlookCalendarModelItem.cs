namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    /// <summary>
    /// A calendar in the wizard's list, ticked when it is to be read by the timeline.
    /// </summary>
    public class OutlookCalendarModelItem
    {
        public OutlookCalendarFolder Folder { get; set; }
        public bool IsSelected { get; set; }
    }
}
