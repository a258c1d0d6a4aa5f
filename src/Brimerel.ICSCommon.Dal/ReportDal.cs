/*
 * Reads and upserts per-device daily cloud connectivity history in instConnectivityHistory, where
 * DeviceId and Date together identify one record.
 */
using System;
using Brimerel.ICSCommon.Model;
using MongoDB.Driver;

namespace Brimerel.ICSCommon.Dal.MongoDal
{
    public interface IReportDal
    {
        InstConnectivityHistory GetByDeviceIdAndDate(string deviceId, DateTime date);
        void InsertOrUpdateCloudConnHistory(InstConnectivityHistory history);
    }

    public class ReportDal : MongoDalBase<InstConnectivityHistory>, IReportDal
    {
        public ReportDal() : base("instConnectivityHistory")
        {
        }

        public InstConnectivityHistory GetByDeviceIdAndDate(string deviceId, DateTime date)
        {
            // Date is compared with exact equality, so a record stored at 00:00 is not found with
            // 00:00:01; the caller must pass the same value that was stored.
            return Collection.Find(m => m.DeviceId == deviceId && m.Date == date).FirstOrDefault();
        }

        public void InsertOrUpdateCloudConnHistory(InstConnectivityHistory history)
        {
            // Replaces the record for this device and Date whole, or inserts it when none exists.
            Collection.ReplaceOne(m => m.DeviceId == history.DeviceId && m.Date == history.Date, history, new ReplaceOptions { IsUpsert = true });
        }
    }
}
