using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Google.Apis.Util.Store;

namespace ClientPlugins.Timelines.GoogleCalendar
{
	/// <summary>
	/// Reads an account's calendars and their events through the calendar API, with the credential that
	/// the sign-in stored under a key in the plug-in's local data folder.
	/// </summary>
	public class GoogleCalendarService
	{
		private readonly PluginContext pluginContext;

		public GoogleCalendarService(PluginContext pluginContext)
		{
			this.pluginContext = pluginContext;
		}

		private FileDataStore CredentialStore => new FileDataStore(pluginContext.LocalDataFolder, true);

		/// <summary>
		/// Google's browser sign-in; the credential is stored under the key. The application's registered
		/// client is not part of these files.
		/// </summary>
		public Task<UserCredential> RefreshSignIn(string key, CancellationToken token) =>
			GoogleWebAuthorizationBroker.AuthorizeAsync(new ClientSecrets(), new[] { CalendarService.Scope.CalendarReadonly }, key, token, CredentialStore);

		public async Task<GoogleCalendarListItem[]> GetCalendars(string key)
		{
			var calendars = await Connect(key).CalendarList.List().ExecuteAsync();
			return calendars.Items.Select(c => new GoogleCalendarListItem { Id = c.Id, Title = c.Summary }).ToArray();
		}

		/// <summary>The calendars of those ids, each with its events that overlap the range.</summary>
		public CalendarGroup[] GetGroupsWithEvents(string key, DateTime from, DateTime to, string[] calendarIds)
		{
			var service = Connect(key);
			return service.CalendarList.List().Execute().Items.Where(c => calendarIds.Contains(c.Id)).Select(c =>
			{
				var request = service.Events.List(c.Id);
				request.TimeMinDateTimeOffset = from;
				request.TimeMaxDateTimeOffset = to;
				return new CalendarGroup { Id = c.Id, Title = c.Summary, Color = int.Parse(c.ColorId), CalendarEvents = request.Execute().Items.Select(CalendarEvent.FromGoogleEvent).ToArray() };
			}).ToArray();
		}

		/// <summary>The calendar API, signed in with the credential stored under the key.</summary>
		private CalendarService Connect(string key)
		{
			var flow = new GoogleAuthorizationCodeFlow(new GoogleAuthorizationCodeFlow.Initializer { ClientSecrets = new ClientSecrets(), DataStore = CredentialStore });
			return new CalendarService(new BaseClientService.Initializer { HttpClientInitializer = new UserCredential(flow, key, flow.LoadTokenAsync(key, CancellationToken.None).Result) });
		}
	}

	/// <summary>
	/// One calendar with its events, as shown on the timeline.
	/// </summary>
	public class CalendarGroup
	{
		/// <summary>
		/// id of the group, used when printing the results;
		/// </summary>
		public string Id { get; set; }
		/// <summary>
		/// Title of the group, used when printing results;
		/// </summary>
		public string Title { get; set; }
		/// <summary>
		/// Color number, used when printing results;
		/// </summary>
		public int Color { get; set; }
		/// <summary>
		/// An array of events for that particular google calendar group;
		/// </summary>
		public CalendarEvent[] CalendarEvents { get; set; }
	}

	public class CalendarEvent
	{
		/// <summary>
		/// Id of the event, used when loading calendar events;
		/// </summary>
		public string Id { get; set; }

		/// <summary>
		/// Start time of the event;
		/// </summary>
		public DateTime StartTime { get; set; }

		/// <summary>
		/// End time of the event;
		/// </summary>
		public DateTime EndTime { get; set; }

		/// <summary>
		/// Summary title of the event;
		/// </summary>
		public string Summary { get; set; }

		/// <summary>
		/// Long description of the event, optional;
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// Text of the event location, optional;
		/// </summary>
		public string Location { get; set; }

		/// <summary>
		/// Whether the event takes the entire day or not;
		/// </summary>
		public bool IsAllDay { get; set; }

		/// <summary>
		/// Builds the simple event model from a calendar API event; Start and End must be non-null,
		/// and a date-only value must parse or this throws.
		/// </summary>
		public static CalendarEvent FromGoogleEvent(Event googleEvent)
		{
			return new CalendarEvent
			{
				Id = googleEvent.Id,
				Description = googleEvent.Description,
				Summary = googleEvent.Summary,
				Location = googleEvent.Location,
				IsAllDay = googleEvent.Start.DateTimeDateTimeOffset == null && googleEvent.End.DateTimeDateTimeOffset == null,
				StartTime = (googleEvent.Start.DateTimeDateTimeOffset == null ? DateTime.Parse(googleEvent.Start.Date, null) : googleEvent.Start.DateTimeDateTimeOffset.Value.DateTime),
				EndTime = (googleEvent.End.DateTimeDateTimeOffset == null ? DateTime.Parse(googleEvent.End.Date, null).AddSeconds(-1) : googleEvent.End.DateTimeDateTimeOffset.Value.DateTime)

			};
		}

	}
}
