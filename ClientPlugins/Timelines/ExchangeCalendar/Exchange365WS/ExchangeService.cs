// The legacy calendar web service's client, over System.ServiceModel: the contract, the client and the
// types that the legacy service and the importer use, with only the members that they use.
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Exchange365WS
{
    [ServiceContract]
    public interface ExchangeServicePortType
    {
        [OperationContract]
        CalendarItemType[] GetCalendarItems(CalendarViewType request);
    }

    public class ExchangeServicePortTypeClient : ClientBase<ExchangeServicePortType>, ExchangeServicePortType
    {
        public ExchangeServicePortTypeClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public CalendarItemType[] GetCalendarItems(CalendarViewType request) => Channel.GetCalendarItems(request);
    }

    public class CalendarViewType
    {
        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public int MaxEntriesReturned { get; set; }

        public bool MaxEntriesReturnedSpecified { get; set; }
    }

    public class ItemIdType
    {
        public string Id { get; set; }
    }

    public class CalendarItemType
    {
        public ItemIdType ItemId { get; set; }

        public string Subject { get; set; }

        public string Location { get; set; }

        public string[] Categories { get; set; }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public bool IsAllDayEvent { get; set; }
    }
}
