/*
 * Stores and queries instrument events in instrumentEvents. Both writes first go through Stamp,
 * which assigns an id when missing and refreshes LastUpdated. Paging and counting share one filter
 * made of the device plus an optional category list, so a count matches the pages it describes.
 * The category summary groups the device's events in memory.
 */
using System;
using System.Linq;
using Brimerel.ICSCommon.Model.Basic;
using Brimerel.ICSCommon.Model.Inst;
using MongoDB.Bson;
using MongoDB.Driver;

namespace Brimerel.ICSCommon.Dal.MongoDal
{
    public interface IInstrumentEventsDal
    {
        InstrumentEventsPage GetByDeviceIdPaged(string deviceId, string sort, string filter, int? skip, int? limit);
        long GetEventsFilteredCount(string deviceId, string filter);
        void InsertEvent(InstrumentEvent instEvent);
        void InsertOrUpdate(InstrumentEvent instEvent);
        EventSearchSummary GetEventsSearchSummary(string deviceId);
        InstrumentEvent GetBySequenceId(string deviceId, string sequenceId);
    }

    /// <summary>
    /// The instruments' events. A filter is empty for all events, else EventCategory names separated by commas.
    /// </summary>
    public class InstrumentEventsDal : MongoDalBase<InstrumentEvent>, IInstrumentEventsDal
    {
        public InstrumentEventsDal() : base("instrumentEvents")
        {
        }

        /// <summary>
        /// Sort "asc" gives the oldest first, anything else the newest first.
        /// </summary>
        public InstrumentEventsPage GetByDeviceIdPaged(string deviceId, string sort, string filter, int? skip, int? limit)
        {
            var sortBy = sort == "asc"
                ? Builders<InstrumentEvent>.Sort.Ascending(m => m.EventTimestamp)
                : Builders<InstrumentEvent>.Sort.Descending(m => m.EventTimestamp);
            // A null skip or limit leaves that step unset, so with both null every matching event
            // is returned.
            var events = Collection.Find(Filter(deviceId, filter)).Sort(sortBy).Skip(skip).Limit(limit).ToList();
            return new InstrumentEventsPage { InstrumentEvents = events };
        }

        public long GetEventsFilteredCount(string deviceId, string filter)
        {
            return Collection.CountDocuments(Filter(deviceId, filter));
        }

        public void InsertEvent(InstrumentEvent instEvent)
        {
            Stamp(instEvent);
            Collection.InsertOne(instEvent);
        }

        public void InsertOrUpdate(InstrumentEvent instEvent)
        {
            Stamp(instEvent);
            // Replaces the document whose Id matches, or inserts it; an event without an Id gets a
            // new one in Stamp and is therefore always inserted.
            Collection.ReplaceOne(m => m.Id == instEvent.Id, instEvent, new ReplaceOptions { IsUpsert = true });
        }

        public EventSearchSummary GetEventsSearchSummary(string deviceId)
        {
            // Loads every event of the device and counts them per category in memory; categories
            // without events are absent from the dictionary, not counted as 0.
            var events = Collection.Find(m => m.DeviceId == deviceId).ToList();
            return new EventSearchSummary
            {
                CategoryCounts = events.GroupBy(m => m.EventCategory).ToDictionary(m => m.Key, m => (long)m.Count())
            };
        }

        public InstrumentEvent GetBySequenceId(string deviceId, string sequenceId)
        {
            // Matches on DetailSequenceActivity.SequenceId and returns the first match, or null.
            return Collection.Find(m => m.DeviceId == deviceId && m.DetailSequenceActivity.SequenceId == sequenceId).FirstOrDefault();
        }

        private static FilterDefinition<InstrumentEvent> Filter(string deviceId, string filter)
        {
            var byDevice = Builders<InstrumentEvent>.Filter.Eq(m => m.DeviceId, deviceId);
            if (string.IsNullOrWhiteSpace(filter))
            {
                return byDevice;
            }

            // Names are trimmed and matched without regard to case, so " sequence" parses to
            // Sequence; a name that is not a category makes Enum.Parse throw ArgumentException.
            var categories = filter.Split(',').Select(m => Enum.Parse<EventCategory>(m.Trim(), true));
            return byDevice & Builders<InstrumentEvent>.Filter.In(m => m.EventCategory, categories);
        }

        private static void Stamp(InstrumentEvent instEvent)
        {
            // An existing Id is kept, so InsertOrUpdate replaces the same document; LastUpdated is
            // reset on every write.
            instEvent.Id = instEvent.Id ?? ObjectId.GenerateNewId().ToString();
            instEvent.LastUpdated = UnixTimeUtil.UnixTimeNow();
        }
    }
}
