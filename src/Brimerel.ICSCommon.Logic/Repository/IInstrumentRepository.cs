using Brimerel.Adapt.Logic.ServiceModels;
using Brimerel.ICSCommon.Model.Inst;

namespace Brimerel.ICSCommon.Logic.Repository
{
    public interface IInstrumentRepository
    {
        /// <summary>
        /// Takes the same client-position pair as the dashboard chromatogram calls.
        /// </summary>
        InstrumentInfoWithRTChro GetInstrumentInfo(string userId, string deviceId, float realTimeLastRt, string lastRawFileSeenByClient);
        /// <summary>
        /// Has the same signature and result type as GetInstrumentListFromDc, so either source can
        /// serve the list.
        /// </summary>
        LsmsDashboardInstruments GetInstrumentListFromIcon(string userName, string principalId);
        ConfiguredInstrumentsSM GetConfiguredInstruments(string deviceId);
        bool GetAlmanacState(string deviceId);
        UpdateInstrumentStateResponse UpdateState(string deviceId, UpdateInstrumentState data);
        UpdateInstConfiguredResult UpdateConfiguredInstruments(string deviceId, UpdateInstConfiguredRequest data);
        /// <summary>
        /// Keeps the member name as it is spelled here.
        /// </summary>
        string GetInsturmentSerialNumber(string deviceId);
        bool UpdateStateOnDisconnect(string deviceId);
        LsmsDashboardInstruments GetInstrumentListFromDc(string userName, string principalId);

        /// <summary>
        /// Updates flag to let service agent know it needs to update ICON almanac state.
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="isAlmanacEnabled"></param>
        /// <returns>True if almanac was updated, false if no change</returns>
        bool UpdateAlmanacState(string deviceId, bool isAlmanacEnabled);
        bool InsertEulaAcceptance(string deviceId, string userName, string emailId);
    }
}
