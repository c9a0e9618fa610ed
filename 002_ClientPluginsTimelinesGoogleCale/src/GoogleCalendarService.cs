using System;
using Oblatix.ManicTime.Client.Rpc;
using Oblatix.ManicTime.Common;
using Oblatix.ManicTime.Common.Http;
using Oblatix.ManicTime.Common.Logging;
using Oblatix.ManicTime.Rpc.Common;
using Oblatix.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;

namespace ClientPlugins.Timelines.GoogleCalendar
{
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
		/// Title of the grouop, used when printing results;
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
