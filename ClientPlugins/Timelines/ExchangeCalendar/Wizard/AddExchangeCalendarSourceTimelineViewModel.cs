/*
 * Backs the only page of a wizard for adding or editing an Exchange calendar timeline. The
 * constructor sets defaults, and OnViewLoaded copies an existing timeline's title, interval and
 * credentials into the page. TestConnection refreshes the Office 365 token and probes the calendar
 * service. CanMoveToNextPage lets the wizard finish only after a successful test.
 */
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Logging;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
	public class AddExchangeCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
	{
		private readonly ITimelineFactory _timelineFactory;

		private readonly ITimelineEntityFactory _timelineEntityFactory;

		private readonly Office365Authentication _authentication;

		private readonly Office365Credentials _credentials;

		private readonly Office365CalendarService _calendarService;

		private readonly IPE _ipe;

		private readonly GlobalAppSettings _globalAppSettings;

		/// <summary>
		/// Set only by OnViewLoaded when a timeline exists; TestConnection passes its negation to
		/// the token refresh, so the argument is true for a new timeline and false when editing.
		/// </summary>
		private bool _isEditing;

		private DelegateCommand _testConnectionCommand;

		private string _updateInterval;

		private string _title;

		private bool _connectionStatusVisible;

		private bool _isAuthSuccess;

		private Exception _error;

		public DelegateCommand TestConnectionCommand
		{
			get { return _testConnectionCommand; }
			set { _testConnectionCommand = value; }
		}

		public string UpdateInterval
		{
			get { return _updateInterval; }
			set
			{
				// The setters here return early when the value is unchanged, so bindings see a
				// notification only on a real change; each property name is fetched from the
				// string table.
				if (string.Equals(_updateInterval, value))
					return;

				_updateInterval = value;
				OnPropertyChanged(StringResources.GetString(10706));
			}
		}

		public string Title
		{
			get { return _title; }
			set
			{
				if (string.Equals(_title, value))
					return;

				_title = value;
				OnPropertyChanged(StringResources.GetString(10610));
			}
		}

		public bool ConnectionStatusVisible
		{
			get { return _connectionStatusVisible; }
			set
			{
				if (_connectionStatusVisible == value)
					return;

				_connectionStatusVisible = value;
				OnPropertyChanged(StringResources.GetString(10589));
			}
		}

		public bool IsAuthSuccess
		{
			get { return _isAuthSuccess; }
			set
			{
				if (_isAuthSuccess == value)
					return;
				_isAuthSuccess = value;
				OnPropertyChanged(StringResources.GetString(10563));
			}
		}

		public Exception Error
		{
			get { return _error; }
			set
			{
				if (ReferenceEquals(_error, value))
					return;

				_error = value;
				OnPropertyChanged(StringResources.GetString(11935));
			}
		}

		public AddExchangeCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory, ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials, Office365Authentication authentication, Office365CalendarService office365CalenderService, IPE iIpe, GlobalAppSettings globalAppSettings)
		{
			_timelineFactory = timelineFactory;
			_timelineEntityFactory = timelineEntityFactory;
			_credentials = credentials;
			_authentication = authentication;
			_calendarService = office365CalenderService;
			_ipe = iIpe;
			_globalAppSettings = globalAppSettings;
			DisplayName = Properties.Resources.ResourceManager.GetString(StringResources.GetString(12001));
			Title = Properties.Resources.ResourceManager.GetString(StringResources.GetString(12001));
			UpdateInterval = StringResources.GetString(11821);
			HtmlHelpTopic = WebTopics.HelpAddExchangeTimeline;
			IsAuthSuccess = false;
			TestConnectionCommand = new DelegateCommand(TestConnection) { IsEnabled = true };
		}

		public override void OnViewLoaded(bool isReloaded)
		{
			base.OnViewLoaded(isReloaded);
			// Without an existing timeline the constructor defaults stay and _isEditing remains
			// false.
			if (State.Timeline == null)
				return;

			Title = string.IsNullOrEmpty(State.Timeline.Title)
				? Properties.Resources.ResourceManager.GetString(StringResources.GetString(11810))
				: State.Timeline.Title;
			// Direct cast: a timeline of another type throws InvalidCastException here, after
			// Title is already set.
			ExchangeCalendarTimeline timeline = (ExchangeCalendarTimeline)State.Timeline;
			// Minutes are formatted as culture-dependent text, e.g. 30 minutes gives "30" but 90
			// seconds gives "1.5", which ValidatePage later rejects and resets.
			UpdateInterval = State.Timeline.UpdateInterval.TotalMinutes.ToString();
			if (timeline.UserName != null)
				_credentials.SetGlobalCredentialsFromTimelineOptions(timeline);
			_isEditing = true;
			Refresh();
		}

		private async void TestConnection()
		{
			Error = null;
			ConnectionStatusVisible = false;
			try
			{
				await _authentication.RefreshTokenSilentlyAsync(!_isEditing).ConfigureAwait(false);
				// Start and end are both the current time, so the call checks that the service
				// accepts the token without requesting a real range.
				await _calendarService.GetCalendarItems(Clock.Now().DateTime, Clock.Now().DateTime, null);
				IsAuthSuccess = true;
			}
			catch (Exception ex)
			{
				// A failure in either the token refresh or the calendar call is shown and logged,
				// and it leaves validation blocked.
				Error = ex;
				Log.Error(ex);
				ConnectionStatusVisible = true;
				IsAuthSuccess = false;
			}
		}

		public override Task<bool> CanMoveToNextPage()
		{
			// The pool thread immediately marshals back to the UI thread, so the task completes
			// once ValidatePage has run there.
			return Task.Run((Func<bool>)CheckCanMoveNextPage);
		}

		public override WizardModel<TimelineEditorWizardState> GetNextPage()
		{
			return null;
		}

		public override bool IsLastPage => true;

		private bool CheckCanMoveNextPage()
		{
			return Application.Current.Dispatcher.Invoke(new Func<bool>(ValidatePage));
		}

		private bool ValidatePage()
		{
			// An empty or non-integer interval such as "abc" is reset to a default from the string
			// table; it never blocks moving on.
			if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out _))
				UpdateInterval = StringResources.GetString(12153);

			// IsAuthSuccess starts false and only TestConnection sets it true, so the wizard
			// cannot finish until a test has succeeded.
			if (IsAuthSuccess)
				return true;

			ConnectionStatusVisible = true;
			return false;
		}
	}
}
