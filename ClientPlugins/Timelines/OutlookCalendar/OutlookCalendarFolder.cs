namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// Holds a calendar's display name, its folder's identifier and its store's identifier.
    /// </summary>
    public class OutlookCalendarFolder
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public string StoreId { get; set; }
    }
}
