/*
 * Holds account sign-in state: token expiry in UTC, access token, account email, and a serialized
 * token cache with its format string. It is filled by the constructor, from an authentication
 * result, or from saved timeline options, and private setters keep outside code from changing
 * single values.
 */
using System;
using System.Linq;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
	public class Office365Credentials
	{
		internal const String LogSenderComponentName = "ExchangeCalendar";

		/// <summary>
		/// Does not set SerializedTokenCacheFormat, which stays null.
		/// </summary>
		public Office365Credentials(DateTimeOffset validUntilUtc, String accessToken, String email, Byte[] serializedTokenCache)
		{
			this.ValidUntilUtc = validUntilUtc;
			this.AccessToken = accessToken;
			this.Email = email;
			this.SerializedTokenCache = serializedTokenCache;
		}

		/// <summary>
		/// Leaves every property at its default, so ValidUntilUtc equals DateTimeOffset.MinValue
		/// and the strings and array are null.
		/// </summary>
		public Office365Credentials()
		{
		}

		internal DateTimeOffset ValidUntilUtc { get; private set; }

		internal String AccessToken { get; private set; }

		internal String Email { get; private set; }

		internal Byte[] SerializedTokenCache { get; private set; }

		internal String SerializedTokenCacheFormat { get; private set; }

		/// <summary>
		/// Converting ExpiresOn to UTC keeps the instant but zeroes the offset, e.g. 10:00 +02:00
		/// becomes 08:00 +00:00.
		/// </summary>
		public void SetGlobalCredentials(
			Microsoft.Identity.Client.AuthenticationResult authResult,
			Byte[] serializedTokenCache,
			String serializedTokenCacheFormat
		)
		{
			// Set global authentication data
			this.ValidUntilUtc = authResult.ExpiresOn.ToUniversalTime();
			this.AccessToken = authResult.AccessToken;
			this.Email = authResult.Account.Username;
			this.SerializedTokenCache = serializedTokenCache;
			this.SerializedTokenCacheFormat = serializedTokenCacheFormat;
		}

		/// <summary>
		/// Email is not assigned here and keeps whatever value it already had.
		/// </summary>
		public void SetGlobalCredentialsFromTimelineOptions(
			ExchangeCalendarTimeline timeline
		)
		{
			try
			{
				this.ValidUntilUtc = DateTimeOffset.Parse(
					timeline.ValidUntilUtc
				);
			}
			catch (FormatException)
			{
				// Set time to minimum, causing an authentication
				// refresh later on.

				this.ValidUntilUtc = DateTimeOffset.MinValue;
			}

			this.AccessToken = timeline.AccessToken;
			this.SerializedTokenCache = timeline.SerializedTokenCache
				.Select(value => (Byte)value)
				.ToArray();

			this.SerializedTokenCacheFormat = timeline.SerializedTokenCacheFormat;
		}
	}
}
