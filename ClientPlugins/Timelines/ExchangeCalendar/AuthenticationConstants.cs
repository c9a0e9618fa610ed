namespace ClientPlugins.Timelines.ExchangeCalendar
{
	public static class AuthenticationConstants
    {
        // You can register an application here: https://portal.azure.com/#home
        // Make sure to select Azure Active Directory using .Net SDK and set redirect uri as http://localhost
        public const string ClientId = "YOUR_CLIENT_ID"; // Add your client id inside double quotes
        /// <summary>
        /// Must exactly match a redirect URI registered for this client.
        /// </summary>
        public const string ReplyUri = "http://localhost";
        /// <summary>
        /// The ".default" scope requests every Graph permission already granted to the app
        /// registration, rather than listing individual scopes.
        /// </summary>
        public const string GraphResource = "https://graph.microsoft.com/.default";
	}
}
