/*
 * Fetches calendar items for one account and date range through a SOAP Exchange web service
 * client. It signs in with a user name and password over HTTPS and caps how many entries come
 * back.
 */
using Exchange365WS;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace ClientPlugins.Timelines.ExchangeCalendar.LegacyApi
{
  public class ExchangeCalendarService
  {
    public static IEnumerable<CalendarItemType> GetCalendarItems(
      string username,
      string password,
      DateTime from,
      DateTime to)
    {
      BasicHttpBinding basicHttpBinding = new BasicHttpBinding();
      // Transport mode means HTTPS, carrying Basic credentials; the endpoint URL is read from the
      // string table.
      basicHttpBinding.Security.Mode = BasicHttpSecurityMode.Transport;
      basicHttpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;
      using ExchangeServicePortTypeClient portTypeClient = new ExchangeServicePortTypeClient((Binding) basicHttpBinding, new EndpointAddress(new Uri(StringResources.GetString(12088))));
      portTypeClient.ClientCredentials.UserName.UserName = username;
      portTypeClient.ClientCredentials.UserName.Password = password;
      CalendarViewType request = new CalendarViewType();
      request.StartDate = from;
      request.EndDate = to;
      request.MaxEntriesReturned = EmbeddedArrayLoader.ReadInt(16);
      // Without this flag the serializer leaves MaxEntriesReturned out, and the cap read just
      // above is never sent.
      request.MaxEntriesReturnedSpecified = true;
      return portTypeClient.GetCalendarItems(request);
    }
  }
}
