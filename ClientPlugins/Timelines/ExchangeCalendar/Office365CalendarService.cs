/*
 * Fetches Office 365 calendar-view items for a time range over HTTP, after making sure the shared
 * credentials hold a token that will not expire within a minute. The authentication manager and
 * this class share the credentials object: the manager renews the token in it, and this class then
 * reads the new access token from it. When a token is renewed and a timeline was passed in, the
 * new token data is copied onto that timeline and sent through the timelines message client.
 */
using System;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// Calendar service for Office 365.
    /// </summary>
    public class Office365CalendarService
    {
        private readonly Office365Authentication authentication;
        private readonly Office365Credentials globCredentials;
        private readonly TimelinesMessageClient timelinesMessageClient;

        /// <summary>
        /// Creates new instance of calendar service for Office 365.
        /// </summary>
        /// <param name="globCredentials">Globals credentials.</param>
        /// <param name="authentication">Authentication manager.</param>
        /// <param name="timelinesMessageClient">Client for sending messages to ManicTime timelines.</param>
        public Office365CalendarService(Office365Credentials globCredentials, Office365Authentication authentication, TimelinesMessageClient timelinesMessageClient)
        {
            this.globCredentials = globCredentials;
            this.timelinesMessageClient = timelinesMessageClient;
            this.authentication = authentication;
        }

        /// <summary>
        /// The address of the calendar service, which the calendar view request is sent to.
        /// </summary>
        public string ServiceAddress { get; set; } = "https://outlook.office.com/api/v2.0";

        /// <summary>
        /// Gets calendar items from Office 365.
        /// </summary>
        /// <param name="from">Date from.</param>
        /// <param name="to">Date to.</param>
        /// <param name="timeline">Current timeline.</param>
        public async Task<Office365CalendarItem[]> GetCalendarItems(DateTime from, DateTime to, ExchangeCalendarTimeline timeline = null)
        {
            // This must run before the header on the next line is built, because renewal can
            // replace the access token read there.
            await EnsureAuthenticated(timeline).ConfigureAwait(false);

            var authorization = new AuthenticationHeaderValue("Bearer", this.globCredentials.AccessToken);
            string responseContent;
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Add("X-Placeholder-Header", "placeholder-value");
                client.DefaultRequestHeaders.Authorization = authorization;
                // The range bounds are inserted in DateTime's default string form, without URL
                // encoding.
                var response = await client.GetAsync($"{ServiceAddress}/me/calendarview?startDateTime={from}&endDateTime={to}").ConfigureAwait(false);
                responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // The body is read before the status check so that the error message can include
                // the server's reply.
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception($"Error: {response.StatusCode} {responseContent}");
                }
            }

            // The reply is a JSON object whose "value" property holds the item array, and only
            // that array is deserialized.
            var calendarItems = JsonConvert.DeserializeObject<Office365CalendarItem[]>(
                JObject.Parse(responseContent)["value"].ToString(),
                new JsonSerializerSettings());
            return calendarItems;
        }

        private async Task EnsureAuthenticated(ExchangeCalendarTimeline timeline)
        {
            // A token this close to expiry is renewed early. For example, a token 30 seconds from
            // expiry is renewed, while one 2 minutes from expiry is not.
            var refreshMargin = TimeSpan.FromMinutes(1);
            var expirationDate = this.globCredentials.ValidUntilUtc;
            if (expirationDate < DateTime.Now.Add(refreshMargin))
            {
                // Without a saved token cache there is nothing to refresh silently, so a full
                // authentication runs instead.
                if (this.globCredentials.SerializedTokenCache == null)
                {
                    await this.authentication.AuthenticateAsync().ConfigureAwait(false);
                }
                else
                {
                    await this.authentication.RefreshTokenSilentlyAsync(false).ConfigureAwait(false);
                }

                // The timeline is changed only when a renewal has just happened.
                if (timeline != null)
                {
                    UpdateTimeline(timeline);
                }
            }
        }

        private void UpdateTimeline(ExchangeCalendarTimeline timeline)
        {
            timeline.AccessToken = this.globCredentials.AccessToken;
            timeline.ValidUntilUtc = this.globCredentials.ValidUntilUtc.ToString();
            // Each cache byte is widened to an int, so the bytes 0x01 and 0xFF become 1 and 255.
            timeline.SerializedTokenCache = this.globCredentials.SerializedTokenCache.Select(b => (int)b).ToArray();
            timeline.UserName = this.globCredentials.Email;
            // This waits synchronously for the update, then copies the returned UpdateDate back so
            // the local timeline carries the value recorded on the timelines side.
            Timeline updatedTimeline = this.timelinesMessageClient.UpdateTimeline(timeline, CancellationToken.None).Result;
            timeline.UpdateDate = updatedTimeline.UpdateDate;
        }
    }
}
