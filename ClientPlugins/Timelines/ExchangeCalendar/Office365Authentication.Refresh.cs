using System.Linq;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.Logging;
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public partial class Office365Authentication
    {
        /// <summary>
        /// Renews the access token from the stored token cache without a prompt. With no account in
        /// the cache nothing is renewed.
        /// </summary>
        private async Task ExerciseRefreshToken()
        {
            IPublicClientApplication publicClientApplication = PublicClientApplicationBuilder.Create(AuthenticationConstants.ClientId)
                    .WithRedirectUri("https://login.microsoftonline.com/common/oauth2/nativeclient")
                    .Build();

            publicClientApplication.UserTokenCache.SetBeforeAccess(OnBeforeAccessTokenCache);
            publicClientApplication.UserTokenCache.SetAfterAccess(OnAfterAccessTokenCache);

            var account = (await publicClientApplication.GetAccountsAsync().ConfigureAwait(false)).FirstOrDefault();
            if (account == null)
            {
                return;
            }

            string[] scopes = { "Calendars.Read" };

            // Forced, so the refresh token is used even while the cached access token is valid.
            var token = await publicClientApplication.AcquireTokenSilent(scopes, account)
                .WithForceRefresh(true)
                .ExecuteAsync().ConfigureAwait(false);

            AuthDataHelper.SaveAuthData(globalCredentials, token, data, Office365Credentials.LogSenderComponentName);
        }

        private static class AuthDataHelper
        {
            /// <summary>
            /// Keeps a sign-in result and the token cache bytes as the global credentials.
            /// </summary>
            public static void SaveAuthData(Office365Credentials credentials, AuthenticationResult result, byte[] tokenCache, string componentName)
            {
                credentials.SetGlobalCredentials(result, tokenCache, cacheIdentifier);
                Log.Info("{0}: signed in as {1}", componentName, result.Account.Username);
            }
        }
    }
}
