/*
 * Holds instrument state for dashboards and for the agent running on each instrument. Reads
 * combine the stored instrument info with real-time chromatogram data and the almanac flag, or
 * join instrument lists from the Icon or Device Connect services with the stored info by device
 * id. Agent writes go through UpdateState, which saves status, appends to or replaces the
 * real-time chromatogram, and returns command messages the agent has not yet seen. Most steps are
 * timed with MeasureUtil, and each elapsed value is written onto the returned model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.Adapt.BaseModel;
using Brimerel.Adapt.Logic.ServiceModels;
using Brimerel.ICSCommon.ApiClient;
using Brimerel.ICSCommon.Dal.MongoDal;
using Brimerel.ICSCommon.Logic.Mapper;
using Brimerel.ICSCommon.Model.Basic;
using Brimerel.ICSCommon.Model.Inst;
using Brimerel.ICSCommon.Util.Logging;
using Brimerel.PlatformServicesSDK.DeviceConnectApi;
using Brimerel.PlatformServicesSDK.IconApi;

namespace Brimerel.ICSCommon.Logic.Repository
{
    [ExpectedCodeCoverage(CoverageLevel.None)]
    public class InstrumentRepository : IInstrumentRepository
    {
        private readonly IInstrumentInfoDal _infoDal;
        private readonly IRealtimeChroDal _realTimeChroDal;
        private readonly IIconUserClient _iconUserClient;
        private readonly IAppLogger _appLogger;
        private readonly IInstCommandDal _instCommandDal;
        private readonly IInstSecurityAdaptDal _instSecurityAdaptDal;
        private readonly IDeviceConnectClient _deviceConnectClient;
        public InstrumentRepository(IIconUserClient iconUserClient, IInstrumentInfoDal infoDal, IRealtimeChroDal realTimeChroDal, IAppLogger appLogger, IInstCommandDal instCommandDal, IInstSecurityAdaptDal instSecurityAdaptDal, IDeviceConnectClient deviceConnectClient)
        {
            _iconUserClient = iconUserClient;
            _infoDal = infoDal;
            _realTimeChroDal = realTimeChroDal;
            _appLogger = appLogger;
            _instCommandDal = instCommandDal;
            _instSecurityAdaptDal = instSecurityAdaptDal;
            _deviceConnectClient = deviceConnectClient;
        }

        public InstrumentInfoWithRTChro GetInstrumentInfo(string userId, string deviceId, float realTimeLastRt, string lastRawFileSeenByClient)
        {
            var sm = new InstrumentInfoWithRTChro();
            InstrumentInfo info = null;
            // MeasureUtil runs the first lambda and passes its elapsed time to the second. info is
            // assigned inside the closure, so it is checked only after Measure returns.
            MeasureUtil.Measure(() => info = _infoDal.GetByDeviceId(deviceId), el => sm.ElapsedInstInfoDbQuery= el);
            if (info == null)
            {
                return null;
            }
            sm.Info = InstrumentInfoMapper.ToInstrumentInfoSM(info);
            // if we said we were online and now we are disconnected we'll show disconnected for at least 5 minutes
            if (sm.Info.StatusSummaryDisplay.Equals(IconInstrumentStatus.OFFLINE) && (DateTime.UtcNow - info.InstrumentStatusLastUpdated) >= TimeSpan.FromMinutes(5))
            {
                // When the status shows OFFLINE and the last update is at least 5 minutes old, the
                // displayed timestamp is moved 5 minutes later. For example, a last update at
                // 10:00 read at 10:07 is shown as 10:05. The stored info is not changed.
                sm.Info.InstrumentStatusLastUpdated = sm.Info.InstrumentStatusLastUpdated.AddMinutes(5);
            }

            MeasureUtil.Measure(
                () =>
                {
                    // A VeryStale instrument skips the chromatogram query entirely and leaves
                    // RealTimeChroData unset.
                    if (sm.Info.DataFreshness != DataFreshness.VeryStale)
                    {
                        sm.RealTimeChroData = _realTimeChroDal.GetByDeviceId(deviceId, realTimeLastRt, lastRawFileSeenByClient);
                    }
                }
                , el => sm.ElapsedRealtimeFetch = el);
            // The almanac check runs after the mapping and overrides the run-manager status and
            // the display fields, whatever the freshness or online state.
            if (!GetAlmanacState(deviceId))
            {
                sm.Info.RunManagerStatus = new RunManagerStatus { Status = "Disabled", RunStateDisplay = "Disabled", StatusSummary = RunStateSummary.RunDisabled };
                sm.Info.StatusSummaryDisplay = "DISABLED";
                sm.Info.StatusSummaryColor = "GRAY";
            }

            return sm;
        }

        /// <summary>
        /// Changes the passed object in place and returns nothing; a null plot is ignored.
        /// </summary>
        public static void FilterAndSizeLimitRealtimeChroplot(ChroPlotData chroPlotData, float realTimeLastRt, string lastRawFileSeenByClient)
        {
            if (chroPlotData is null)
            {
                return;
            }

            // for the client they have a flag to go back to zero so they send up their rawfilename and in the event that they do
            // we want to not filter points out since when we clear the server cache the times can conflict
            // we'll return max 10000
            if (lastRawFileSeenByClient is null || (chroPlotData.Title == lastRawFileSeenByClient))
            {
                // A realTimeLastRt of 0 or below keeps every point. For example, 12.5 keeps only
                // points with Time above 12.5, so a point at exactly 12.5 is dropped.
                if (realTimeLastRt > 0f)
                {
                    chroPlotData.Points = chroPlotData.Points.Where(m => m.Time > realTimeLastRt).ToList();
                }
            }
            
            if (chroPlotData.Points.Count > 10000)
            {
                // Keeps the last 10000 points by list position. With 12000 points, the first 2000
                // are skipped.
                chroPlotData.Points = chroPlotData.Points.Skip((chroPlotData.Points.Count - 10000)).Take(10000).ToList();
            }
        }

        public LsmsDashboardInstruments GetInstrumentListFromIcon(string userName, string principalId)
        {
            var ret = new LsmsDashboardInstruments();
            BaseResult<List<PlatformServicesSDK.Model.Icon.IconInstrumentInfo>> iconInstruments = null;
            // The query asks only for "MASS_SPEC" instruments. A failed call returns null instead
            // of a partial list.
            MeasureUtil.Measure(() => iconInstruments = _iconUserClient.GetInstrumentsByType(userName, principalId, "MASS_SPEC"), el => ret.ElapsedIcon = el);
            if (!iconInstruments.IsSuccess)
            {
                return null;
            }
            MeasureUtil.Measure(() =>
            {
                // Icon entries without an instrument name are skipped. The dashboard list is built
                // from whatever GetByDeviceIds returns, one entry per stored record.
                var deviceIds = iconInstruments.Result.Where(m => m.instrumentName != null).Select(m => m.instrumentRegistrationId.ToString()).ToList();
                ret.Instruments = _infoDal.GetByDeviceIds(deviceIds).Select(m => new InstrumentInfoForLsmsDashboard
                {
                    Info = IconDashboardRepository.ToInfoForIcon(m)
                }).ToList();
            }
            , el => ret.ElapsedSMCalc = el);
            return ret;
        }

        /// <summary>
        /// Mirrors GetInstrumentListFromIcon, but the device list comes from Device Connect; it
        /// uses the same ToInfoForIcon mapping.
        /// </summary>
        public LsmsDashboardInstruments GetInstrumentListFromDc(string userName, string principalId)
        {
            var ret = new LsmsDashboardInstruments();
            BaseResult<List<PlatformServicesSDK.Model.DeviceConnect.DcInstrumentInfo>> dcInstruments = null;
            MeasureUtil.Measure(() => dcInstruments = _deviceConnectClient.GetDeviceList(userName, principalId), el => ret.ElapsedDcApiCall = el);
            if (!dcInstruments.IsSuccess)
            {
                return null;
            }
            MeasureUtil.Measure(() =>
            {
                // Devices without a name are skipped, and the device ids are matched as strings
                // against the stored instrument info.
                var deviceIds = dcInstruments.Result.Where(m => m.deviceName != null).Select(m => m.deviceId.ToString()).ToList();
                ret.Instruments = _infoDal.GetByDeviceIds(deviceIds).Select(m => new InstrumentInfoForLsmsDashboard
                {
                    Info = IconDashboardRepository.ToInfoForIcon(m)
                }).ToList();
            }
            , el => ret.ElapsedSMCalc = el);
            return ret;
        }

        public ConfiguredInstrumentsSM GetConfiguredInstruments(string deviceId)
        {
            return _infoDal.GetConfiguredInstruments(deviceId);
        }

        public UpdateInstConfiguredResult UpdateConfiguredInstruments(string deviceId, UpdateInstConfiguredRequest data)
        {
            var ret = new UpdateInstConfiguredResult();
            // ServerDateTimeUTC is read after the write completes, so it is never earlier than the
            // database update.
            MeasureUtil.Measure(() => _infoDal.UpdateInstrumentsConfigured(deviceId, data), e => ret.ElaspedDbInsert = e);
            ret.ServerDateTimeUTC = DateTime.UtcNow;
            return ret;
        }

        /// <summary>
        /// Always returns true once the DAL call returns; any failure can reach the caller only as
        /// an exception.
        /// </summary>
        public bool UpdateStateOnDisconnect(string deviceId)
        {
            _infoDal.UpdateStateOnDisconnect(deviceId);
            return true;
        }

        public bool UpdateAlmanacState(string deviceId, bool isAlmanacEnabled)
        {
            _infoDal.UpdateAlmanacState(deviceId, isAlmanacEnabled);
            return true;
        }

        public bool GetAlmanacState(string deviceId)
        {
            return _infoDal.GetAlmanacState(deviceId);
        }

        public UpdateInstrumentStateResponse UpdateState(string deviceId, UpdateInstrumentState data)
        {
            // Status is saved first, so a later chromatogram failure does not undo it and is only
            // reported in Message.
            _infoDal.UpdateState(deviceId, data);
            UpdateInstrumentStateResponse resultsm = new UpdateInstrumentStateResponse();
            // insertDone true means the whole real-time chromatogram document is replaced below;
            // false means the points were appended or the push failed.
            bool insertDone = true;
            // check if we need to insert the latest realtime and chroplot data
            if (data.RTUpdate != null) {
                if (data.RTUpdate.RTAddPoints != null)
                {
                    // check for existing points
                    try
                    {
                        // A count with a value means a stored document with points exists, so the
                        // new points are appended and the full replace is skipped.
                        if (_realTimeChroDal.GetChroPointsCount(deviceId).HasValue) {
                            _realTimeChroDal.PushChroPoints(deviceId, data.RTUpdate.RTAddPoints);
                            insertDone = false;
                        }
                        // if no points currently, just insert the entire object - we want to move to this behavior for chroplots all the time
                        else {
                            // With no stored points, the incremental fields are copied into the
                            // full object so the replace below stores them as the starting
                            // document.
                            data.RTUpdate.RealTimeChroData.ChroPlotData.Points = data.RTUpdate.RTAddPoints.AdditionalPoints;
                            data.RTUpdate.RealTimeChroData.LastReadScan = data.RTUpdate.RTAddPoints.LastReadScan;
                            data.RTUpdate.RealTimeChroData.ChroPlotData.FileEndTime = data.RTUpdate.RTAddPoints.FileEndTime;
                            data.RTUpdate.RealTimeChroData.ChroPlotData.MaxIntensity = data.RTUpdate.RTAddPoints.MaxIntensity;
                        }
                    }
                    catch (Exception ex)
                    {
                        // On failure neither append nor replace happens, and the response reports
                        // a partial success.
                        insertDone = false;
                        resultsm.Message = "State updated successfully, but unable to push points for real-time chro. Error message: " + ex.Message;
                    }
                }

                // Reached when no incremental points were sent or none were stored yet. DeviceID
                // is set from the route so the replaced document belongs to this device.
                if (insertDone) {
                    data.RTUpdate.RealTimeChroData.DeviceID = deviceId;
                    _realTimeChroDal.Replace(data.RTUpdate.RealTimeChroData);
                }
            }

            // Unseen commands after LastCommandSeenByAgent are returned on every call, even when
            // the chromatogram push failed.
            resultsm.InstCommandMessages = _instCommandDal.GetUnseenCommandMessages(deviceId, data.LastCommandSeenByAgent);
            return resultsm;
        }

        public string GetInsturmentSerialNumber(string deviceId)
        {
            string SerialNumber = string.Empty;

            ConfiguredInstrumentsSM configInst = _infoDal.GetConfiguredInstruments(deviceId);
            // A non-empty MSSerialNumber wins. Otherwise the serial of the first instrument whose
            // type is InstrumentMS is used, and the result is null when the configuration or that
            // instrument is missing.
            if (!string.IsNullOrEmpty(configInst?.MSSerialNumber)) {
                SerialNumber = configInst?.MSSerialNumber;
            }
            else {
                SerialNumber = configInst?.Instruments?.Where(r => r?.InstrumentType == Constants.InstrumentType.InstrumentMS)?.Select(x => x?.SerialNumber)?.FirstOrDefault();
            }
            return SerialNumber;
        }

        public bool InsertEulaAcceptance(string deviceId, string userName, string emailId)
        {
            // Returns true once the insert returns; failures surface only as exceptions.
            _infoDal.InsertEulaAcceptance(deviceId, userName, emailId);
            return true;
        }
    }
}
