/*
 * Reads a device's events with sorting, filtering, a day window and optional paging. It also
 * inserts batches of new events and summarizes events for search.
 */
using System.Collections.Generic;
using Brimerel.ICSCommon.Model.Inst;

namespace Brimerel.ICSCommon.Logic.Repository
{
    public interface IInstrumentEventsRepository
    {
        InstrumentEventsSM GetInstrumentEvents(string userId, string deviceId, string sort, string filter, int days, int? skip = null, int? limit = null);
        void InsertInstEvents(List<AddInstrumentEvent> instEvent, string deviceId);
        EventSearchSummary GetEventsSearchSummary(string deviceId);
    }
}
