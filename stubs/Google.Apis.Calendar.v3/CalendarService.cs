// Stands in for the calendar API client library (not served): only the members that part 002's
// GoogleCalendarService calls. It answers from a local file of the account's calendars, each with its
// events, instead of the online service: the calendar list, and a calendar's events that overlap the
// requested range. Each request asks the service's credential for its access token, as a real request does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Newtonsoft.Json;

namespace Google.Apis.Calendar.v3
{
    public class CalendarService
    {
        /// <summary>A JSON array of calendars (id, summary, colorId), each with its events (id, summary, description, location, start, end).</summary>
        public static string AccountFile { get; set; }

        private readonly ITokenAccess credential;

        public CalendarService(BaseClientService.Initializer initializer)
        {
            credential = (ITokenAccess)initializer.HttpClientInitializer;
            CalendarList = new CalendarListResource(this);
            Events = new EventsResource(this);
        }

        public CalendarListResource CalendarList { get; }

        public EventsResource Events { get; }

        public static class Scope
        {
            public const string CalendarReadonly = "https://www.googleapis.com/auth/calendar.readonly";
        }

        /// <summary>The account's calendars; without a stored credential, asking for the token fails.</summary>
        internal StoredCalendar[] ReadAccount()
        {
            credential.GetAccessTokenForRequestAsync().Wait();
            return JsonConvert.DeserializeObject<StoredCalendar[]>(File.ReadAllText(AccountFile));
        }

        internal class StoredCalendar : CalendarListEntry
        {
            public List<Event> Events { get; set; }
        }
    }

    public class CalendarListResource(CalendarService service)
    {
        public ListRequest List() => new ListRequest(service);

        public class ListRequest(CalendarService service)
        {
            public Data.CalendarList Execute() => new Data.CalendarList { Items = service.ReadAccount() };

            public Task<Data.CalendarList> ExecuteAsync() => Task.FromResult(Execute());
        }
    }

    public class EventsResource(CalendarService service)
    {
        public ListRequest List(string calendarId) => new ListRequest(service, calendarId);

        public class ListRequest(CalendarService service, string calendarId)
        {
            /// <summary>Leaves out the events that end at or before it.</summary>
            public DateTimeOffset? TimeMinDateTimeOffset { get; set; }

            /// <summary>Leaves out the events that start at or after it.</summary>
            public DateTimeOffset? TimeMaxDateTimeOffset { get; set; }

            public Data.Events Execute() => new Data.Events
            {
                Items = service.ReadAccount().Single(c => c.Id == calendarId).Events
                    .Where(e => !(At(e.End) <= TimeMinDateTimeOffset) && !(At(e.Start) >= TimeMaxDateTimeOffset)).ToList()
            };

            /// <summary>A date without a time (an all-day event's) is the start of that day here.</summary>
            private static DateTimeOffset At(EventDateTime time) => time.DateTimeDateTimeOffset ?? DateTime.Parse(time.Date);
        }
    }
}

namespace Google.Apis.Calendar.v3.Data
{
    public class CalendarList
    {
        public IList<CalendarListEntry> Items { get; set; }
    }

    public class CalendarListEntry
    {
        public string Id { get; set; }

        public string Summary { get; set; }

        public string ColorId { get; set; }
    }

    public class Events
    {
        public IList<Event> Items { get; set; }
    }

    public class Event
    {
        public string Id { get; set; }

        public string Summary { get; set; }

        public string Description { get; set; }

        public string Location { get; set; }

        public EventDateTime Start { get; set; }

        public EventDateTime End { get; set; }
    }

    public class EventDateTime
    {
        /// <summary>The day of an all-day event, as yyyy-MM-dd.</summary>
        public string Date { get; set; }

        [JsonProperty("dateTime")]
        public DateTimeOffset? DateTimeDateTimeOffset { get; set; }
    }
}
