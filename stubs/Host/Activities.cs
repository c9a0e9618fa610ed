// Stands in for the host application's activities and groups, and the contracts through which a timeline type
// hands them to the day view and to search.
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Plugins.Groups
{
    public class Group
    {
        public string SourceId { get; private set; }

        public string DisplayName { get; set; }

        public string DisplayKey { get; set; }

        /// <summary>The display colour, as the plug-in gives it.</summary>
        public object Color { get; set; }

        public void SetSourceID(string sourceId) => SourceId = sourceId;
    }
}

namespace Finkit.ManicTime.Plugins.Activities
{
    using Finkit.ManicTime.Plugins.Groups;

    public class Activity
    {
        public string SourceId { get; private set; }

        public string DisplayName { get; set; }

        public string Notes { get; set; }

        public Group Group { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public bool IsActive { get; set; } = true;

        public void SetSourceID(string sourceId) => SourceId = sourceId;
    }

    /// <summary>An activity that belongs to one group.</summary>
    public class SingleGroupActivity : Activity
    {
    }
}

namespace Finkit.ManicTime.Plugins.Folders
{
    public class Folder
    {
    }
}

namespace Finkit.ManicTime.Client.Plugins
{
    /// <summary>Lists a timeline's activities for search, over the days from startDate to endDate (day numbers).</summary>
    public interface IActivityFetcher
    {
        IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData);
    }
}

namespace Finkit.ManicTime.Client.Views.DayView
{
    public class DayViewLoadResult
    {
        /// <param name="timestamp">What the loader gives back for the timeline's timestamp; the calendar parts give none.</param>
        public DayViewLoadResult(Activity[] activities, Folder[] folders, object timestamp = null)
        {
            Activities = activities;
            Folders = folders;
        }

        public Activity[] Activities { get; }

        public Folder[] Folders { get; }
    }

    /// <summary>Loads the day view's activities of some timelines and reports them through onLoadComplete.</summary>
    public interface IDayViewLoader
    {
        void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete);
    }
}
