/*
 * Gets and renews Microsoft identity tokens for reading calendars through MSAL, and keeps the
 * serialized token cache in the shared credentials object. AuthenticateAsync signs in
 * interactively. RefreshTokenSilentlyAsync first loads the saved cache bytes into data, then
 * either calls ExerciseRefreshToken or acquires a token silently for the first cached account. Two
 * cache callbacks move bytes between data and MSAL, and AuthDataHelper.SaveAuthData then stores
 * the result together with data.
 */
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using System.Linq;
using System;
using System.IO;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Shared.Logging;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public partial class Office365Authentication
    {
        private readonly Office365Credentials globalCredentials;
        /// <summary>
        /// Serialized cache bytes shared by both callbacks and SaveAuthData; loaded from the
        /// credentials before a silent refresh and replaced after any cache change.
        /// </summary>
        private byte[] data;
        private const string cacheIdentifier = "MsalV3";

        public Office365Authentication(Office365Credentials globalCredentials)
        {
            this.globalCredentials = globalCredentials;
        }

        public async Task AuthenticateAsync()
        {
            IPublicClientApplication publicClientApplication = PublicClientApplicationBuilder.Create(AuthenticationConstants.ClientId)
                    .WithRedirectUri("https://login.microsoftonline.com/common/oauth2/nativeclient")
                    .Build();

            // Only the after-access hook is set, so no saved cache is loaded here, and whatever
            // MSAL writes during sign-in reaches data before SaveAuthData reads it.
            publicClientApplication.UserTokenCache.SetAfterAccess(OnAfterAccessTokenCache);

            string[] scopes = { "Calendars.Read" };

            var result = await publicClientApplication.AcquireTokenInteractive(scopes).ExecuteAsync();

            AuthDataHelper.SaveAuthData(globalCredentials, result, data, Office365Credentials.LogSenderComponentName);
        }

        public async Task RefreshTokenSilentlyAsync(bool shouldAuthenticate)
        {
            try
            {
                // Has to happen before any cache access so OnBeforeAccessTokenCache has bytes to
                // load.
                data = globalCredentials.SerializedTokenCache;

                if (shouldAuthenticate)
                {
                    await ExerciseRefreshToken().ConfigureAwait(false);
                }
                else
                {
                    var publicClientApplication = PublicClientApplicationBuilder.Create(AuthenticationConstants.ClientId)
                    .WithRedirectUri("https://login.microsoftonline.com/common/oauth2/nativeclient")
                    .Build();

                    string[] scopes = { "Calendars.Read" };

                    // Registered before GetAccountsAsync so the account lookup sees the saved
                    // accounts.
                    publicClientApplication.UserTokenCache.SetBeforeAccess(OnBeforeAccessTokenCache);
                    var allAccounts = await publicClientApplication.GetAccountsAsync().ConfigureAwait(false);

                    // Added after the lookup, so only cache access from the silent acquisition
                    // below updates data.
                    publicClientApplication.UserTokenCache.SetAfterAccess(OnAfterAccessTokenCache);

                    // With no cached account, FirstOrDefault passes null and MSAL raises
                    // MsalUiRequiredException, handled below.
                    var token = await publicClientApplication.AcquireTokenSilent(scopes, allAccounts.FirstOrDefault()).ExecuteAsync();

                    AuthDataHelper.SaveAuthData(globalCredentials, token, data, Office365Credentials.LogSenderComponentName);
                }
            }
            catch (Exception exception)
            {
                // UI-required errors fall back to ExerciseRefreshToken; any other failure is
                // logged and swallowed.
                if (exception is MsalUiRequiredException)
                {
                    await ExerciseRefreshToken().ConfigureAwait(false);
                }
                else
                {
                    Log.Error(exception);
                }
            }
        }

        private void OnBeforeAccessTokenCache(TokenCacheNotificationArgs args)
        {
            if (data != null)
            {
                try
                {
                    // Reads the MSAL v3 format first and retries as ADAL v3; if both fail, only
                    // debug logs record it.
                    args.TokenCache.DeserializeMsalV3(data, false);
                }
                catch (Exception exception)
                {
                    Log.Debug(exception);

                    try
                    {
                        args.TokenCache.DeserializeAdalV3(data);
                    }
                    catch (Exception clearException)
                    {
                        Log.Debug(clearException);
                    }
                }
            }
        }

        private void OnAfterAccessTokenCache(TokenCacheNotificationArgs args)
        {
            // Unchanged accesses are skipped so reads leave data as it is.
            if (args.HasStateChanged)
            {
                data = args.TokenCache.SerializeMsalV3();
            }
        }
    }
}
