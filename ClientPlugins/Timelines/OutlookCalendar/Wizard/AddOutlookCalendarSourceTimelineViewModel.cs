/*
 * Lets the user pick Outlook calendar folders and set a title, an update interval and category
 * use, then builds a new Outlook calendar timeline or updates the one being edited. When the view
 * loads, it lists every calendar folder and preselects either the only folder or those already
 * stored in the edited timeline. It also copies that timeline's settings into the bound
 * properties. Moving on runs validation and saving on the UI dispatcher, which runs a one-day
 * event fetch and then adds the timeline to the state's new or changed list. A failure leaves the
 * page in place with the connection status shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Utils;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public class AddOutlookCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory timelineFactory;
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GlobalAppSettings globalAppSettings;

        /// <summary>
        /// Held as text in minutes, as typed by the user. It is only checked as an integer when
        /// saving.
        /// </summary>
        private string updateInterval;
        private string title;
        private List<OutlookCalendarModelItem> outlookCalendars;
        private bool connectionStatusVisible;
        private Exception error;
        private bool useCategories;

        public string UpdateInterval
        {
            get => updateInterval;
            set
            {
                if (updateInterval == value) return;
                updateInterval = value;
                OnPropertyChanged(nameof(UpdateInterval));
            }
        }

        public string Title
        {
            get => title;
            set
            {
                if (title == value) return;
                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public List<OutlookCalendarModelItem> OutlookCalendars
        {
            get => outlookCalendars;
            set
            {
                if (outlookCalendars == value) return;
                outlookCalendars = value;
                OnPropertyChanged(nameof(OutlookCalendars));
            }
        }
        public bool ConnectionStatusVisible
        {
            get => connectionStatusVisible;
            set
            {
                if (connectionStatusVisible == value) return;
                connectionStatusVisible = value;
                OnPropertyChanged(nameof(ConnectionStatusVisible));
            }
        }

        public Exception Error
        {
            get => error;
            set
            {
                if (error == value) return;
                error = value;
                OnPropertyChanged(nameof(Error));
            }
        }

        /// <summary>
        /// The OutlookCalendars setter does not raise a change for this computed value, so
        /// OnViewLoaded raises it once after filling the list.
        /// </summary>
        public bool MultipleCalendars => OutlookCalendars != null && OutlookCalendars.Count > 1;

        public bool UseCategories
        {
            get => useCategories;
            set
            {
                if (useCategories == value) return;
                useCategories = value;
                OnPropertyChanged(nameof(UseCategories));
            }
        }

        public AddOutlookCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory, ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
        {
            this.timelineFactory = timelineFactory;
            this.timelineEntityFactory = timelineEntityFactory;
            this.globalAppSettings = globalAppSettings;

            DisplayName = PluginResources.DefaultValue_Title;
            Title = PluginResources.DefaultValue_Title;
            UpdateInterval = PluginResources.DefaultValue_UpdateInterval;
            HtmlHelpTopic = WebTopics.HelpAddOutlookTimeline;
            // This default applies to new timelines. OnViewLoaded overwrites it from the edited
            // timeline.
            UseCategories = true;
        }

        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            var outlookCalendarFolders = OutlookCalendarImporter.GetAllCalendarFolders();
            var availableCalendars = outlookCalendarFolders.Select(x => new OutlookCalendarModelItem { Folder = x }).ToList();
            OutlookCalendars = availableCalendars;

            // A lone folder is preselected, so the user can save without ticking anything.
            if (OutlookCalendars.Count == 1)
            {
                OutlookCalendars[0].IsSelected = true;
            }

            // A non-null State.Timeline means an existing timeline is being edited. The casts here
            // and in IsInTimeline assume it is an OutlookCalendarTimeline.
            if (State.Timeline != null)
            {
                EnumerableHelper.Each(OutlookCalendars.Where(IsInTimeline), x => x.IsSelected = true);

                Title = string.IsNullOrEmpty(State.Timeline.Title) ? PluginResources.AllCalendars : State.Timeline.Title;
                // For example, 5 minutes becomes "5". A fractional value such as 2.5 minutes would
                // fail int.TryParse in ValidateAndSave and be reset to the default.
                UpdateInterval = State.Timeline.UpdateInterval.TotalMinutes.ToString();
                UseCategories = ((OutlookCalendarTimeline)State.Timeline).UseCategories;
            }

            OnPropertyChanged(nameof(MultipleCalendars));
        }

        public override Task<bool> CanMoveToNextPage()
        {
            // ValidateAndSave runs synchronously on the UI thread through Dispatcher.Invoke, and
            // the returned task completes with its bool result.
            return Task.Run(() => Application.Current.Dispatcher.Invoke(new Func<bool>(ValidateAndSave)));
        }

        /// <summary>
        /// An edited timeline keeps the stored color of a calendar whose id matches. Any other
        /// calendar gets RGB (0, 120, 215). Duplicate stored ids make SingleOrDefault throw, and
        /// SaveTimeline's catch records that exception in Error.
        /// </summary>
        private int GetCalendarColor(string calendarId)
        {
            if (State.Timeline == null)
            {
                return Tools.ColorToRgb(0, 120, 215);
            }

            var calendar = ((OutlookCalendarTimeline)State.Timeline).OutlookCalendars.SingleOrDefault(x => x.CalendarId == calendarId);
            if (calendar != null)
            {
                return calendar.Color;
            }

            return Tools.ColorToRgb(0, 120, 215);
        }

        private bool SaveTimeline()
        {
            try
            {
                var selectedTimelineCalendars = OutlookCalendars.Where(x => x.IsSelected).Select(CreateOutlookCalendar).ToList();

                // With nothing selected this returns false without setting Error, so only the
                // connection status becomes visible.
                if (!selectedTimelineCalendars.Any())
                {
                    return false;
                }

                OutlookCalendarTimeline timeline;
                if (State.Timeline == null)
                {
                    timeline = (OutlookCalendarTimeline)timelineFactory.CreateTimeline(nameof(OutlookCalendarLoaderPlugin), Title);
                    // For a new timeline the unique key is the title as entered at save time.
                    timeline.UniqueTimelineKey = Title;
                }
                else { timeline = (OutlookCalendarTimeline)State.Timeline; }

                timeline.ImageFile = string.IsNullOrEmpty(ImagePath) ? PluginResources.TimelineIcon : ImagePath;
                // An empty interval falls back to 5 minutes. By this point ValidateAndSave has
                // already replaced any non-integer text with the default.
                timeline.UpdateInterval = TimeSpan.FromMinutes(string.IsNullOrEmpty(UpdateInterval) ? 5 : Convert.ToDouble(UpdateInterval));

                timeline.OutlookCalendars = selectedTimelineCalendars;
                timeline.UseCategories = UseCategories;
                timeline.HistoricalEmailAddress = string.Empty;

                // Fetches events from now to one day ahead, offset to the home location's time
                // zone. Groups and activities are created through the entity factory for this
                // timeline. An exception thrown here skips adding the timeline to the state.
                OutlookCalendarImporter.GetEvents(
                    selectedTimelineCalendars,
                    UseCategories,
                    () => timelineEntityFactory.Create<Group>(timeline),
                    () => timelineEntityFactory.Create<Activity>(timeline),
                    Clock.Now().DateTime,
                    Clock.Now().AddDays(1).DateTime,
                    DateUtils.GetOffsetForTimeZone(globalAppSettings.GetHomeLocation(null, false)));

                // The state lists separate new timelines from edited ones.
                if (State.Timeline == null)
                {
                    State.NewTimelines.Add(timeline);
                }
                else
                {
                    State.ChangedTimelines.Add(timeline);
                }

                return true;
            }
            catch (Exception e)
            {
                // The exception is exposed for the view, and ValidateAndSave then shows the
                // connection status.
                Error = e;
                return false;
            }
        }

        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            return null;
        }

        /// <summary>
        /// This is the wizard's only page, so GetNextPage returns null.
        /// </summary>
        public override bool IsLastPage => true;

        /// <summary>
        /// Matches a folder to a stored calendar by comparing the folder Id with CalendarId.
        /// </summary>
        private bool IsInTimeline(OutlookCalendarModelItem item)
        {
            return ((OutlookCalendarTimeline)State.Timeline).OutlookCalendars.Any(x => x.CalendarId == item.Folder.Id);
        }

        private bool ValidateAndSave()
        {
            // Invalid or empty text is replaced rather than rejected, so validation never blocks
            // on the interval.
            if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out _))
            {
                UpdateInterval = PluginResources.DefaultValue_UpdateInterval;
            }

            if (SaveTimeline())
            {
                return true;
            }

            // This is reached when nothing is selected or saving threw, and the wizard stays on
            // this page.
            ConnectionStatusVisible = true;
            return false;
        }

        /// <summary>
        /// Only the folder name, the id and a color are stored per calendar. The color comes from
        /// GetCalendarColor, so edits keep existing colors.
        /// </summary>
        private OutlookCalendar CreateOutlookCalendar(OutlookCalendarModelItem viewItem)
        {
            OutlookCalendar calendar = new OutlookCalendar();
            calendar.Name = viewItem.Folder.Name;
            calendar.CalendarId = viewItem.Folder.Id;
            calendar.Color = GetCalendarColor(viewItem.Folder.Id);
            return calendar;
        }
    }
}
