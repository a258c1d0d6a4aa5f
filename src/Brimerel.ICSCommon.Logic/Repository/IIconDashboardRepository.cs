using Brimerel.ICSCommon.Model.Inst.ConsumedByThirdParty;

namespace Brimerel.ICSCommon.Logic.Repository
{
    /// <summary>
    /// Read-only info for Icon Dashboard v2).  (This is only for the new icon repo only!)
    /// </summary>
    public interface IIconDashboardRepository
    {
        MobileAppRealTimeChroDataSM GetRealtimeChro(string deviceId, float realTimeLastRt, string lastRawFileSeenByClient = null);
        /// <summary>
        /// Returns the same model type as GetRealtimeChro, so callers can switch between the two.
        /// </summary>
        MobileAppRealTimeChroDataSM GetRealtimeChrov2(string deviceId, float realTimeLastRt, string lastRawFileSeenByClient = null);
        InstrumentInfoForIcon GetInstrumentDetailForIconDashboard(string userId, string deviceId);
    }
}
