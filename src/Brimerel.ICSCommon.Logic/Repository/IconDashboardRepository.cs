/*
 * Builds what an instrument dashboard shows: real-time chromatogram snapshots and a per-device
 * summary card. ToInfoForIcon fills the card from an InstrumentInfo in a fixed order, and a
 * staleness check decides whether the operator, queue and time-remaining fields carry live values.
 * The status text comes from CalculateInstStatusDisplay, and CalculateInstStatusColor then derives
 * its colour from that text, so the two switches rely on the same constants. The chromatogram
 * methods time only the database fetch and copy that duration onto the mapped result.
 */
using System;
using System.Linq;
using Brimerel.ICSCommon.Dal.MongoDal;
using Brimerel.ICSCommon.Logic.Mapper;
using Brimerel.ICSCommon.Model.Basic;
using Brimerel.ICSCommon.Model.Inst;
using Brimerel.ICSCommon.Model.Inst.ConsumedByThirdParty;

namespace Brimerel.ICSCommon.Logic.Repository
{
    public class IconDashboardRepository : IIconDashboardRepository
    {
        readonly IInstrumentInfoDal _infoDal;
        readonly IRealtimeChroDal _realTimeChroDal;

        const string _unspecifiedState = "UNSPECIFIED";
        const string _no_instrumentState = "NO INSTRUMENT";
        const string _errorState = "ERROR";

        public IconDashboardRepository(
            IInstrumentInfoDal infoDal, 
            IRealtimeChroDal realTimeChroDal)
        {
            _infoDal = infoDal;
            _realTimeChroDal = realTimeChroDal;
        }

        /// <summary>
        /// Loads the full chromatogram record, then narrows its ChroPlotData in place using the
        /// client's last retention time and last raw file before mapping, so that work falls
        /// outside the measured fetch time. Returns null when the device has no record.
        /// </summary>
        public MobileAppRealTimeChroDataSM GetRealtimeChro(string deviceId, float realTimeLastRt, string lastRawFileSeenByClient = null)
        {
            RealTimeChroData data = null;
            double elapsedFetch = 0d;

            MeasureUtil.Measure(() =>
            {
                data = _realTimeChroDal.GetByDeviceId(deviceId);
            }, (el) =>
            {
                elapsedFetch = el;
            });

            if (data == null) return null;

            InstrumentRepository.FilterAndSizeLimitRealtimeChroplot(data.ChroPlotData, realTimeLastRt, lastRawFileSeenByClient);
            MobileAppRealTimeChroDataSM ret = RealTimeChroDataMapper.ToRealTimeChroDataSM(data);
            ret.ElapsedFetch = elapsedFetch;
            return ret;
        }

        /// <summary>
        /// Unlike GetRealtimeChro, the client's last retention time and raw file go to the DAL
        /// query itself, so the flat record is mapped with no separate filter step here.
        /// </summary>
        public MobileAppRealTimeChroDataSM GetRealtimeChrov2(string deviceId, float realTimeLastRt, string lastRawFileSeenByClient = null)
        {
            RealTimeChroDataFlat data = null;
            double elapsedFetch = 0d;

            MeasureUtil.Measure(() =>
            {
                data = _realTimeChroDal.GetByDeviceId(deviceId, realTimeLastRt, lastRawFileSeenByClient);
            }, (el) =>
            {
                elapsedFetch = el;
            });

            if (data == null) return null;

            var ret = RealTimeChroDataMapper.ToRealTimeChroDataSMv2(data);
            ret.ElapsedFetch = elapsedFetch;
            return ret;
        }

        public InstrumentInfoForIcon GetInstrumentDetailForIconDashboard(string userId, string deviceId)
        {
            var info = _infoDal.GetByDeviceId(deviceId);
            if (info == null) return null;
            return ToInfoForIcon(info);
        }

        public static InstrumentInfoForIcon ToInfoForIcon(InstrumentInfo info)
        {
            var ret = new InstrumentInfoForIcon();

            ret.instrumentId = info.DeviceId;
            ret.instrumentName = info.AcquisitionStationName;
            ret.description = null;

            bool isStale;
            // May be null when nothing is configured. In that case firmware and serial stay unset
            // and the configuration falls back to "-". When an instrument is present, the values
            // read as Description + " : " + value.
            InstConfigured sm = InstConfigured.FirstMassSpecOrFirst(info.InstrumentsConfigured);
            if (sm != null)
            {
                if (!string.IsNullOrEmpty(sm.FirmwareVersion)) ret.firmwareVersion = sm.Description + " : " + sm.FirmwareVersion;
                if (!string.IsNullOrEmpty(sm.SerialNumber)) ret.serialNumber = sm.Description + " : " + sm.SerialNumber;
            }

            isStale = InstrumentInfoMapper.IsStale(info);

            ret.IsStale = isStale;

            // A stale instrument shows how long ago it last reported instead of a user. For
            // example, a status 90 minutes old gives "2 hours ago".
            ret.currentOperator = isStale 
                ? LastUpdatedFriendly(info.InstrumentStatusLastUpdated) + " ago"
                : info.ActiveUser;

            // queue iterations
            if (!isStale
                && info.AcqQueue != null
                && info.AcqQueue.AllSamples().Any() 
                )
            {
                // Completed counts are shown plus one so the card names the item in progress: with
                // 4 of 10 samples completed it displays "5/10".
                ret.currentSampleQueue = (info.AcqQueue.Queue_SamplesCompleted + 1).ToString() + "/" + info.AcqQueue.Queue_SamplesTotal.ToString();
                ret.currentSequenceQueue = (info.AcqQueue.Queue_SequencesCompleted + 1).ToString() + "/" + info.AcqQueue.Queue_SequencesTotal.ToString();
            }

            // TIME REMAINING
            if (!isStale)
            {
                // Must run after the queue strings are set, because it appends suffixes to
                // currentSequenceQueue. If no queue string was set, the suffix becomes the whole
                // value.
                CalculateTimeRemaining(info, ret);
            }

            ret.processStatus = CalculateInstStatusDisplay(info);
            ret.processStatusColor = CalculateInstStatusColor(ret.processStatus);

            ret.lastStatusUpdateTimestamp = UnixTimeUtil.DateTimeToUnixTimeStamp(info.InstrumentStatusLastUpdated);

            ret.instrumentConfiguration = sm?.Description ?? "-";

            return ret;
        }

        public static string LastUpdatedFriendly(DateTime lastUpdated)
        {
            // The default DateTime means no status was ever reported. Otherwise the age is
            // measured against DateTime.UtcNow, so the stored value is treated as UTC.
            if (lastUpdated == default(DateTime)) return "never";
            TimeSpan ts = DateTime.UtcNow - lastUpdated;

            string ret;

            // Uses the largest unit whose total is strictly above one, so exactly 60 minutes reads
            // "60 minutes". A future timestamp gives a negative span, which falls through to the
            // seconds branch and is clamped to "0 seconds".
            if (ts.TotalDays > 1)
                ret = Format(ts.TotalDays, "day");
            else if (ts.TotalHours > 1)
                ret = Format(ts.TotalHours, "hour");
            else if (ts.TotalMinutes > 1)
                ret = Format(ts.TotalMinutes, "minute");
            else
                ret = Format(Math.Max(ts.TotalSeconds, 0), "second");

            return ret;
        }

        static string Format(double number, string unit)
        {
            // Math.Round rounds halves to even, so 1.5 becomes 2 and 2.5 also becomes 2. The unit
            // is pluralised for every rounded value except 1, including 0.
            number = Math.Round(number);
            var ret = string.Format("{0} {1}", number, unit);
            if (Convert.ToInt32(number) != 1) ret += "s";
            return ret;
        }

        static void CalculateTimeRemaining(InstrumentInfo info, InstrumentInfoForIcon ret)
        {
            // Without an estimate nothing is set. Confidence only matters while the run manager
            // reports Running or Paused: NoDuration appends a note and leaves both time fields
            // unset, and Approximate appends a marker but still fills them.
            if (info.RuntimeEstimate == null) return;

            if (info.RunManagerStatus?.StatusSummary == RunStateSummary.Running || info.RunManagerStatus?.StatusSummary == RunStateSummary.Paused)
            {
                if (info.RuntimeEstimate.Confidence == RunTimeEstimateConfidence.NoDuration)
                {
                    ret.currentSequenceQueue += "(no remaining estimate)";
                    return;
                }

                if (info.RuntimeEstimate.Confidence == RunTimeEstimateConfidence.Approximate)
                {
                    ret.currentSequenceQueue += " ~remaining";
                }
            }

            // Both durations are multiplied by 60 and passed to Convert.ToInt64, which rounds to
            // the nearest integer: 2.505 becomes 150.3, then 150.
            ret.processTimeRemaining = Convert.ToInt64(info.RuntimeEstimate.RemainingExpectedDuration * 60);
            ret.processTotalTime = Convert.ToInt64(info.RuntimeEstimate.ExpectedDuration * 60);

        }

        public static string CalculateInstStatusDisplay(InstrumentInfo info)
        {
            // The checks run in priority order: no instrument, then stale with no run manager
            // status (OFFLINE), then any device error, then a missing run manager status, and only
            // then the run summary. A stale instrument that still has a run manager status
            // therefore shows its last run state.
            if (info.NoInstrumentConfigured) return _no_instrumentState;

            if (InstrumentInfoMapper.IsStale(info) && info.RunManagerStatus == null) return IconInstrumentStatus.OFFLINE;

            if (info.DeviceStatuses?.Any(m => m.IsError) == true) return _errorState;

            if (info.RunManagerStatus == null) return _unspecifiedState;


            if (info.RunManagerStatus != null)
            {
                var ss = info.RunManagerStatus.StatusSummary;
                switch (ss)
                {
                    case RunStateSummary.Error:
                        return _errorState;
                    case RunStateSummary.Paused:
                        return IconInstrumentStatus.PAUSED;
                    case RunStateSummary.Running:
                        return IconInstrumentStatus.RUNNING;
                    case RunStateSummary.Ready:
                        return IconInstrumentStatus.READY;
                    default:
                        // Summaries not listed above appear as their enum name in upper case.
                        // CalculateInstStatusColor has no case for these, so they come out gray.
                        return info.RunManagerStatus.StatusSummary.ToString().ToUpper();
                }
            }

            return _unspecifiedState;
        }

        public static string CalculateInstStatusColor(string statusSummaryDisplay)
        {
            switch (statusSummaryDisplay)
            {
                case _errorState:
                    return "RED";

                case IconInstrumentStatus.PAUSED:
                    return "YELLOW";

                case IconInstrumentStatus.RUNNING:
                    return "GREEN";

                case IconInstrumentStatus.READY:
                    return "BLUE";

                case IconInstrumentStatus.OFFLINE:
                case _unspecifiedState:
                case _no_instrumentState:
                case "":
                    return "GRAY";
                default:
                    return "GRAY";
            }
        }

    }

    /// <summary>
    /// These texts are constants so they can serve as case labels in CalculateInstStatusColor as
    /// well as being display values.
    /// </summary>
    public class IconInstrumentStatus
    {
        public const string OFFLINE = "OFFLINE";
        public const string READY = "READY";
        public const string RUNNING = "RUNNING";
        public const string PAUSED = "PAUSED";
        public const string FATAL_ERROR = "FATAL_ERROR";
    }
}
