/*
 * Holds one real-time chromatogram document per device in realtimeChro, matched by DeviceID.
 * Replace writes the whole document and inserts it when missing. PushChroPoints appends points and
 * sets the last read scan, file end time and max intensity. The flattened read passes the loaded
 * plot to InstrumentRepository.FilterAndSizeLimitRealtimeChroplot and then copies the plot's
 * fields into a flat result.
 */
using Brimerel.ICSCommon.Logic.Repository;
using Brimerel.ICSCommon.Model.Inst;
using MongoDB.Driver;

namespace Brimerel.ICSCommon.Dal.MongoDal
{
    public interface IRealtimeChroDal
    {
        RealTimeChroData GetByDeviceId(string deviceId);
        RealTimeChroDataFlat GetByDeviceId(string deviceId, float realTimeLastRt, string lastRawFileSeenByClient);
        long? GetChroPointsCount(string deviceId);
        void PushChroPoints(string deviceId, RealTimeAddPoints addPoints);
        void Replace(RealTimeChroData data);
    }

    /// <summary>
    /// The real-time chromatogram of each device, one document per device.
    /// </summary>
    public class RealtimeChroDal : MongoDalBase<RealTimeChroData>, IRealtimeChroDal
    {
        public RealtimeChroDal() : base("realtimeChro")
        {
        }

        public RealTimeChroData GetByDeviceId(string deviceId)
        {
            return Collection.Find(m => m.DeviceID == deviceId).FirstOrDefault();
        }

        /// <summary>
        /// The points after the client's last retention time (unless the client shows another file), at most the last 10000.
        /// </summary>
        public RealTimeChroDataFlat GetByDeviceId(string deviceId, float realTimeLastRt, string lastRawFileSeenByClient)
        {
            var data = GetByDeviceId(deviceId);
            if (data == null)
            {
                return null;
            }

            // The return value is ignored and the points are read from data.ChroPlotData
            // afterwards, so the call acts on that loaded object; nothing is written back to the
            // store.
            InstrumentRepository.FilterAndSizeLimitRealtimeChroplot(data.ChroPlotData, realTimeLastRt, lastRawFileSeenByClient);
            return new RealTimeChroDataFlat
            {
                DeviceID = data.DeviceID,
                State = data.State,
                RawFileName = data.ChroPlotData?.Title,
                ScanFilter = data.ChroPlotData?.ScanFilter,
                FileStartTime = data.ChroPlotData?.FileStartTime ?? 0,
                FileEndTime = data.ChroPlotData?.FileEndTime ?? 0,
                Points = data.ChroPlotData?.Points
            };
        }

        /// <summary>
        /// The number of stored points, or null when the device has no chromatogram.
        /// </summary>
        public long? GetChroPointsCount(string deviceId)
        {
            var data = GetByDeviceId(deviceId);
            if (data == null)
            {
                return null;
            }

            // Null means the device has no document; 0 means a document without a plot or points.
            // For example, after two pushed points it gives 2.
            return data.ChroPlotData?.Points?.Count ?? 0;
        }

        public void PushChroPoints(string deviceId, RealTimeAddPoints addPoints)
        {
            var update = Builders<RealTimeChroData>.Update
                .PushEach(m => m.ChroPlotData.Points, addPoints.AdditionalPoints)
                .Set(m => m.LastReadScan, addPoints.LastReadScan)
                .Set(m => m.ChroPlotData.FileEndTime, addPoints.FileEndTime)
                .Set(m => m.ChroPlotData.MaxIntensity, addPoints.MaxIntensity);
            // There is no upsert here, so pushes for a device without a document match nothing and
            // the points are not stored; Replace must have created the document first.
            Collection.UpdateOne(m => m.DeviceID == deviceId, update);
        }

        public void Replace(RealTimeChroData data)
        {
            // Replaces the device's document whole, dropping earlier points, or inserts it when
            // none exists.
            Collection.ReplaceOne(m => m.DeviceID == data.DeviceID, data, new ReplaceOptions { IsUpsert = true });
        }
    }
}
