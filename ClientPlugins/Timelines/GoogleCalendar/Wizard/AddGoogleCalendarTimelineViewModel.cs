/*
 * A wizard page that connects a Google account, lists its calendars and records the checked ones
 * on a new or edited calendar timeline in the wizard state. For a new timeline, AuthorizeCommand
 * runs a sign-in under a key generated for this instance and then loads the calendars with that
 * key. For an existing timeline, OnViewLoaded loads the calendars with the timeline's stored key
 * and disables authorization. CanMoveToNextPage runs UpdateTimeline on the UI dispatcher, which
 * writes the checked calendar ids and adds the timeline to NewTimelines or ChangedTimelines.
 * _credentials, _cts and CalendarList carry state between these steps.
 */
using ClientPlugins.Timelines.GoogleCalendar;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Shared.Helpers;
using Google.Apis.Auth.OAuth2;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    public class AddGoogleCalendarTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        /// <summary>
        /// A new key is made for each instance; the sign-in and the first calendar load use it, and
        /// a new timeline stores it as its CredentialKey, so later edits of that timeline load with
        /// the same key.
        /// </summary>
        readonly string _credentialKey = Guid.NewGuid().ToString();

        private readonly ITimelineFactory _timelineFactory;
        private readonly GoogleCalendarService _service;
        private DelegateCommand _authorizeCommand;
        private string _title;
        private bool _connectionStatusVisible;
        private Exception _error;
        private GoogleCalendarListItem[] _calendarList;
        private bool _calendarListVisible;
        private UserCredential _credentials;
        /// <summary>
        /// Set only while OnAuthorize awaits the sign-in; OnCancel reads it, and null means there
        /// is nothing to cancel.
        /// </summary>
        private CancellationTokenSource _cts;

        public DelegateCommand AuthorizeCommand
        {
            get { return _authorizeCommand; }
            private set { _authorizeCommand = value; }
        }
        public string Title
        {
            get { return _title; }
            set
            {
                if (_title == value) return;
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public bool ConnectionStatusVisible
        {
            get { return _connectionStatusVisible; }
            set
            {
                if (_connectionStatusVisible == value) return;
                _connectionStatusVisible = value;
                OnPropertyChanged(nameof(ConnectionStatusVisible));
                // AuthorizeVisible is raised along with this property, so bindings to that name
                // re-read whenever the status panel shows or hides.
                OnPropertyChanged("AuthorizeVisible");
            }
        }

        public Exception Error
        {
            get { return _error; }
            set
            {
                if (_error == value) return;
                _error = value;

                // The error is shown before the change notification; assigning the same exception
                // again shows nothing because the equality check returns first.
                ErrorPresenter.Show(_error);
                OnPropertyChanged(nameof(Error));
            }
        }

        public GoogleCalendarListItem[] CalendarList
        {
            get { return _calendarList; }
            set
            {
                if (_calendarList == value) return;
                _calendarList = value;
                OnPropertyChanged(nameof(CalendarList));
            }
        }

        public bool CalendarListVisible
        {
            get { return _calendarListVisible; }
            set
            {
                if (_calendarListVisible == value) return;
                _calendarListVisible = value;
                OnPropertyChanged(nameof(CalendarListVisible));
            }
        }

        public bool ConnectionSuccessful
        {
            get
            {
                // An existing timeline counts as connected without credentials from this page,
                // while a new one needs them; any stored Error makes this false.
                return (State.Timeline != null || _credentials != null) && Error == null;
            }
        }

        public AddGoogleCalendarTimelineViewModel(ITimelineFactory timelineFactory, GoogleCalendarService googleCalendarService)
        {
            this._timelineFactory = timelineFactory;
            this._service = googleCalendarService;
            DisplayName = Resources.AddGoogleTimelinePage_NewGoogleCalendarTimeline;
            Title = Resources.AddGoogleTimelinePage_NewGoogleCalendarTimeline;
            HtmlHelpTopic = WebTopics.HelpAddGoogleTimeline;
            AuthorizeCommand = new DelegateCommand(OnAuthorize);
        }

        public async override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            // When editing, an empty title falls back to a resource string, the calendars load at
            // once, and authorization stays disabled because the timeline keeps its stored key.
            bool isNewTimeline = State.Timeline == null;
            if (!isNewTimeline)
            {
                Title = String.IsNullOrEmpty(State.Timeline.Title)
                    ? Resources.ResourceManager.GetString(StringResources.GetString(18361))
                    : State.Timeline.Title;
                try
                {
                    await LoadCalendarList();
                }
                catch (Exception exception)
                {
                    this.Error = exception;
                }
            }

            AuthorizeCommand.IsEnabled = isNewTimeline;
        }

        private async void OnAuthorize()
        {
            try
            {
                IsBusy = true;
                // A new source is made for each attempt, and the finally block clears it, so a
                // cancel after the attempt ends does nothing.
                this._cts = new CancellationTokenSource();
                ConnectionStatusVisible = true;
                await RetrieveCredential(this._cts.Token);
            }
            catch (OperationCanceledException)
            {

            }
            catch (Exception exception)
            {
                // A failed sign-in drops any earlier credential, so the page counts as
                // unauthorized; a cancellation is swallowed without setting Error.
                this._credentials = null;
                Error = exception;
            }
            finally
            {
                ConnectionStatusVisible = false;
                IsBusy = false;
                this._cts = null;
            }

            try
            {
                // The calendars load after every attempt, including a canceled one; a failure here
                // goes to Error instead of escaping the async void handler.
                await LoadCalendarList();
            }
            catch (Exception exception)
            {
                this.Error = exception;
            }

            OnPropertyChanged("AuthorizeVisible");
            // Finished is set whatever the outcome; UpdateTimeline resets it and sets it again
            // only on its no-calendar path.
            Finished = true;
        }

        async Task<bool> RetrieveCredential(CancellationToken token)
        {
           // The result is stored on the field, and ConnectionSuccessful and UpdateTimeline both
           // read it.
           this._credentials = await this._service.RefreshSignIn(this._credentialKey, token);
           return this._credentials != null;
        }

        public override async Task<bool> CanMoveToNextPage()
        {
            // UpdateTimeline changes bound properties and wizard state, so it is invoked on the
            // application dispatcher; StartNew makes that Invoke call from a worker thread.
            return await Task.Factory.StartNew(() => Application.Current.Dispatcher.Invoke(() => UpdateTimeline()));
        }

        private bool UpdateTimeline()
        {
            Finished = false;

            GoogleCalendarTimeline timeline;
            if (State.Timeline == null)
            {
                // A new timeline without credentials returns false without setting Error.
                if (this._credentials == null) return false;

                timeline = (GoogleCalendarTimeline)_timelineFactory.CreateTimeline(GoogleCalendarLoaderPlugin.TimelineTypeName, StringResources.GetString(18303));
                timeline.Username = "";
                timeline.TypeName = GoogleCalendarLoaderPlugin.TimelineTypeName;
                timeline.CredentialKey = this._credentialKey;
            }
            else
            {
                timeline = (GoogleCalendarTimeline)State.Timeline;
            }

            timeline.Title = String.IsNullOrEmpty(Title) ? Resources.AddGoogleTimelinePage_NewGoogleCalendarTimeline : Title;
            // The interval in minutes comes from an embedded data entry, not from anything entered
            // on this page.
            timeline.UpdateInterval = TimeSpan.FromMinutes(EmbeddedData.GetDouble(0));
            // Only checked items count; for example, three calendars with two checked give two
            // ids.
            GoogleCalendarListItem[] calendarList = this.CalendarList.Where(c => c.Checked).ToArray();

            // With nothing checked, it sets Error, sets Finished again so the user can retry, and
            // returns false before touching the state lists.
            if (!calendarList.Any())
            {
                Error = new CalendarSelectedException("");
                Finished = true;
                return false;
            }

            timeline.SetCalendarIds(calendarList.Select(c => c.Id).ToArray());

            // The same null test picks the list: a new timeline goes to NewTimelines, an edited
            // one to ChangedTimelines.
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

        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            // There is no further page; with IsLastPage true, this page ends the wizard.
            return null;
        }

        public override bool IsLastPage
        {
            get
            {
                return true;
            }
        }

        protected override void OnCancel()
        {
            // Reading the field once means the null check and Cancel use the same instance.
            var cts = this._cts;
            if (cts != null)
            {
                cts.Cancel();
                // The cancel message is sent only while a sign-in is in progress.
                SendCancelMessage(MessageButtons.Cancel);
            }
        }

        async Task LoadCalendarList()
        {
            // A null State.Timeline casts to null, so the new-timeline branch loads with this
            // page's own key.
            GoogleCalendarTimeline timeline = (GoogleCalendarTimeline)State.Timeline;

            if (timeline == null)
            {
                CalendarList = await this._service.GetCalendars(this._credentialKey);
            }
            else
            {
                CalendarList = await this._service.GetCalendars(timeline.CredentialKey);

                // Stored ids pre-check matching items; stored ids missing from the returned list
                // are ignored.
                if (GoogleCalendarTimeline.GetCalendarIds(timeline) != null)
                {
                    CalendarList.Each(t =>
                    {
                        if (GoogleCalendarTimeline.GetCalendarIds(timeline).Contains(t.Id))
                            t.Checked = true;
                    });
                }
            }

            // This line runs only when the load succeeds; if GetCalendars throws, the list stays
            // hidden.
            CalendarListVisible = true;
        }
    }
}
