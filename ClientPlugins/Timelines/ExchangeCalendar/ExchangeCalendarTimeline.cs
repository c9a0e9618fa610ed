namespace ClientPlugins.Timelines.ExchangeCalendar;
using Finkit.ManicTime.Plugins.Timelines;
using System;

/// <summary>
/// Implements the Exchange Calendar Timeline.
/// </summary>
public class ExchangeCalendarTimeline : Timeline
{
    /// <summary>
    /// Gets the time line default color.
    /// </summary>
    public int Color
    {
        // Values are kept in the timeline's property bag, so the key strings must stay stable.
        get { return this.GetPropertyValueOrDefault<int>("ManicTime.Timeline.Color"); }
        set { this.SetProperty("ManicTime.Timeline.Color", value); }
    }

    /// <summary>
    /// Gets the access token.
    /// </summary>
    public string AccessToken
    {
        // A null token means the token path in the importer is not taken.
        get { return this.GetPropertyValueOrDefault<string>("ExchangeCalendar.AccessToken"); }
        set { this.SetProperty("ExchangeCalendar.AccessToken", value); }
    }

    /// <summary>
    /// Gets the serialized token cache.
    /// </summary>
    public int[] SerializedTokenCache
    {
        // Stored as int[] under a fixed property key; its contents are meaningful only together
        // with SerializedTokenCacheFormat.
        get { return this.GetPropertyValueOrDefault<int[]>("ExchangeCalendar.SerializedTokenCache"); }
        set { this.SetProperty("ExchangeCalendar.SerializedTokenCache", value); }
    }

    /// <summary>
    /// Valid until UTC. Used for refresh token only
    /// </summary>
    public string ValidUntilUtc
    {
        // Kept as a string, so any parsing has to agree with whatever format wrote it.
        get { return this.GetPropertyValueOrDefault<string>("ExchangeCalendar.ValidUntilUtc"); }
        set { this.SetProperty("ExchangeCalendar.ValidUntilUtc", value); }
    }

    /// <summary>
    /// Gets the serialized token cache format.
    /// </summary>
    public string SerializedTokenCacheFormat
    {
        get { return this.GetPropertyValueOrDefault<string>("ExchangeCalendar.SerializedTokenCacheFormat"); }
        set { this.SetProperty("ExchangeCalendar.SerializedTokenCacheFormat", value); }
    }

    /// <summary>
    /// The user name of the signed-in account.
    /// </summary>
    public string UserName
    {
        get => this.GetPropertyValueOrDefault<string>("ExchangeCalendar.UserName");
        set => this.SetProperty("ExchangeCalendar.UserName", value);
    }

    /// <summary>
    /// The Id of the Exchange Calendar
    /// </summary>
    public string ExchangeCalendarId
    {
        get => this.GetPropertyValueOrDefault<string>("ExchangeCalendar.ExchangeCalendarId");
        set => this.SetProperty("ExchangeCalendar.ExchangeCalendarId", value);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ExchangeCalendarTimeline" /> class.
    /// </summary>
    /// <param name="timelineType">The timeline type.</param>
    /// <param name="typeName">Name of the type.</param>
    /// <param name="genericTypeName">Name of the generic type.</param>
    /// <param name="getDefaultDisplayName">Delegate to get a default display value.</param>
    public ExchangeCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
        : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
    { }
}
