using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Microsoft.Identity.Client;
using Newtonsoft.Json;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
	/// <summary>
	/// Lists the timeline's calendar events as activities, ordered by start time.
	/// </summary>
	public class ExchangeCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly Office365Credentials credentials;
        private readonly Office365CalendarService office365CalenderService;
        private readonly IPE ipe;
        private readonly GlobalAppSettings globalAppSettings;

        public ExchangeCalendarActivityFetcher(
            ITimelineEntityFactory timelineEntityFactory,
            Office365Credentials credentials,
            Office365CalendarService office365CalenderService,
            IPE iIpe,
            GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.ipe = iIpe;
            this.globalAppSettings = globalAppSettings;
            this.credentials = credentials;
            this.office365CalenderService = office365CalenderService;
        }

        public IEnumerable<Activity> Enumerate(
            Timeline timeline,
            int startDate,
            int endDate,
            string query,
            bool matchAdditionalData)
        {
            // Null-conditionals cover a missing service or a null event list; either way the
            // result is an empty sequence, never null. Every event gets its own group and activity
            // from the factory. The events are those of the days from startDate to endDate, read with
            // the timeline's stored credentials; nothing is filtered by query.
            credentials.SetGlobalCredentialsFromTimelineOptions((ExchangeCalendarTimeline)timeline);
            var activities = office365CalenderService?.GetCalendarItems(
                    DateOnly.FromDayNumber(startDate).ToDateTime(TimeOnly.MinValue),
                    DateOnly.FromDayNumber(endDate + 1).ToDateTime(TimeOnly.MinValue),
                    (ExchangeCalendarTimeline)timeline).Result?
                .Select(o => new ExchangeCalendarActivity(
                    timelineEntityFactory.Create<Group>(timeline),
                    timelineEntityFactory.Create<Activity>(timeline),
                    o))
                .OrderBy(a => a.StartTime);
            
            // The events are fetched here; OrderBy is deferred, so the activities are built only
            // when the caller enumerates the result.
            return activities ?? Enumerable.Empty<Activity>();
        }
    }
}
