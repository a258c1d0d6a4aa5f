/*
 * Describes an instrument PC and the status it reports. InstrumentInfo is the stored record,
 * UpdateInstrumentState is what an agent sends, and UpdateInstrumentStateResponse carries a
 * message and commands back. Nested types hold the run manager state, the acquisition queue,
 * per-device status, a runtime estimate and the real-time chromatogram, which comes either whole
 * or as points to append. Several SM types repeat a model field for field. The only logic picks
 * the mass spectrometer from a configured stack and flattens the queue's sample names.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimerel.ICSCommon.Model.Inst
{
    /// <summary>
    /// An instrument PC as the cloud service stores it, keyed by DeviceId.
    /// </summary>
    public class InstrumentInfo
    {
        public string DeviceId { get; set; }
        public string UserId { get; set; }
        public string ActiveUser { get; set; }
        public string ActiveUserPrincipalId { get; set; }
        public string MachineName { get; set; }
        public string AgentVersion { get; set; }
        public string Location { get; set; }
        public string ImageName { get; set; }
        public string AcquisitionStationName { get; set; }
        /// <summary>
        /// Dates here are DateTime, while event timestamps are long values, so the two must be
        /// converted to one form before they are compared.
        /// </summary>
        public DateTime RegistrationDate { get; set; }
        public DateTime InstrumentStatusLastUpdated { get; set; }
        public DateTime LastErrorEventDate { get; set; }
        public string LastErrorEventValue { get; set; }
        /// <summary>
        /// A separate flag from InstrumentsConfigured; nothing here keeps the two consistent.
        /// </summary>
        public bool NoInstrumentConfigured { get; set; }
        public List<InstConfigured> InstrumentsConfigured { get; set; }
        /// <summary>
        /// These members have the same types as their namesakes in UpdateInstrumentState, so a
        /// reported state can be assigned to the stored record member by member.
        /// </summary>
        public RunManagerStatus RunManagerStatus { get; set; }
        public AcqQueue AcqQueue { get; set; }
        public List<DeviceStatusData> DeviceStatuses { get; set; }
        public RuntimeEstimate RuntimeEstimate { get; set; }
        public InstTimeZoneInfo InstTimeZoneInfo { get; set; }
        public ServiceBundleExecutionStatus ServiceBundleExecutionStatus { get; set; }
        public bool IsAlmanacEnabled { get; set; }
        public EulaAcceptance EulaAcceptance { get; set; }
    }

    public class EulaAcceptance
    {
        public string UserName { get; set; }
        public string EmailId { get; set; }
        public DateTime AcceptedDate { get; set; }
    }

    public class InstTimeZoneInfo
    {
        public string Id { get; set; }
        public string StandardAbbreviation { get; set; }
    }

    public class InstConfigured
    {
        public string Id { get; set; }
        public string InstrumentType { get; set; }
        public string Description { get; set; }
        public string FirmwareVersion { get; set; }
        public string SerialNumber { get; set; }

        /// <summary>
        /// The mass spectrometer of the stack, else its first instrument.
        /// </summary>
        public static InstConfigured FirstMassSpecOrFirst(List<InstConfigured> configured)
        {
            // The match is exact and case-sensitive on "MS". For [LC, MS] it returns the MS entry,
            // for [LC, UV] the LC entry, and an empty or null list gives null. With no match the
            // list is scanned twice.
            return configured?.FirstOrDefault(m => m.InstrumentType == Constants.InstrumentType.InstrumentMS) ?? configured?.FirstOrDefault();
        }
    }

    public static class InstConfiguredExtensions
    {
        /// <summary>
        /// As an extension method it can be called on a null list, which then returns null instead
        /// of throwing.
        /// </summary>
        public static InstConfigured FirstMassSpecOrFirst(this List<InstConfigured> configured)
        {
            return InstConfigured.FirstMassSpecOrFirst(configured);
        }
    }

    public static class Constants
    {
        public static class InstrumentType
        {
            /// <summary>
            /// Compared with ==, so "ms" in any other casing does not count as a mass spectrometer.
            /// </summary>
            public const string InstrumentMS = "MS";
        }
    }

    /// <summary>
    /// Ready is 0, so a status whose summary was never set reads as Ready.
    /// </summary>
    public enum RunStateSummary
    {
        Ready,
        Running,
        Paused,
        Error,
        RunDisabled
    }

    public class RunManagerStatus
    {
        public string Status { get; set; }
        public string RunStateDisplay { get; set; }
        public RunStateSummary StatusSummary { get; set; }
    }

    public class AcqQueue
    {
        /// <summary>
        /// These counts are stored as reported; nothing here derives them from Sequences.
        /// </summary>
        public int Queue_SamplesCompleted { get; set; }
        public int Queue_SamplesTotal { get; set; }
        public int Queue_SequencesCompleted { get; set; }
        public int Queue_SequencesTotal { get; set; }
        public List<AcqQueueSequence> Sequences { get; set; }

        /// <summary>
        /// Flattens the sample names of every sequence, in queue order. A null Sequences or Samples
        /// list counts as empty, so sequences holding [a, b] and null yield a, b. The result is
        /// lazy, and each Samples list is read only during enumeration.
        /// </summary>
        public IEnumerable<string> AllSamples()
        {
            return (Sequences ?? new List<AcqQueueSequence>()).SelectMany(m => m.Samples ?? new List<string>());
        }
    }

    public class AcqQueueSequence
    {
        public string SequenceName { get; set; }
        public List<string> Samples { get; set; }
    }

    public class DeviceStatusData
    {
        public string FoundationDeviceName { get; set; }
        public string FoundationDeviceNameDisplay { get; set; }
        public string Status { get; set; }
        public string StatusDisplay { get; set; }
        public bool IsError { get; set; }
        public bool IsDetached { get; set; }
    }

    /// <summary>
    /// Repeats DeviceStatusData field for field; a field added to one has to be added to the other
    /// by hand.
    /// </summary>
    public class DeviceStatusDataSM
    {
        public string FoundationDeviceName { get; set; }
        public string FoundationDeviceNameDisplay { get; set; }
        public string Status { get; set; }
        public string StatusDisplay { get; set; }
        public bool IsError { get; set; }
        public bool IsDetached { get; set; }
    }

    /// <summary>
    /// NoDuration is 0, the value Confidence has when it is not set.
    /// </summary>
    public enum RunTimeEstimateConfidence
    {
        NoDuration,
        Approximate
    }

    /// <summary>
    /// Durations in minutes.
    /// </summary>
    public class RuntimeEstimate
    {
        public DateTime AcquisitionStartedDate { get; set; }
        public DateTime ExpectedCurrentSampleFinish { get; set; }
        public double MeasuredElaspedDuration { get; set; }
        public double RemainingExpectedDuration { get; set; }
        public double ExpectedDuration { get; set; }
        public RunTimeEstimateConfidence Confidence { get; set; }
        public string ConfidenceMessage { get; set; }
    }

    public class RuntimeEstimateSM
    {
        public DateTime AcquisitionStartedDate { get; set; }
        public DateTime ExpectedCurrentSampleFinish { get; set; }
        public double MeasuredElaspedDuration { get; set; }
        public double RemainingExpectedDuration { get; set; }
        public double ExpectedDuration { get; set; }
        public RunTimeEstimateConfidence Confidence { get; set; }
        public string ConfidenceMessage { get; set; }
    }

    public class RealTimeChroData
    {
        public string DeviceID { get; set; }
        public string State { get; set; }
        public int LastReadScan { get; set; }
        public ChroPlotData ChroPlotData { get; set; }
    }

    public class ChroPlotData
    {
        public string Title { get; set; }
        public string ScanFilter { get; set; }
        /// <summary>
        /// File times are float while ChroPlotPoint.Time is double, so comparing them mixes
        /// precisions.
        /// </summary>
        public float FileStartTime { get; set; }
        public float FileEndTime { get; set; }
        public double MaxIntensity { get; set; }
        public List<ChroPlotPoint> Points { get; set; }
    }

    public class ChroPlotPoint
    {
        public double Time { get; set; }
        public double Intensity { get; set; }
    }

    /// <summary>
    /// The same chromatogram flattened: scan filter, file times and points sit at the top level,
    /// RawFileName is added, and Title, MaxIntensity and LastReadScan are left out.
    /// </summary>
    public class RealTimeChroDataFlat
    {
        public string DeviceID { get; set; }
        public string State { get; set; }
        public string RawFileName { get; set; }
        public string ScanFilter { get; set; }
        public float FileStartTime { get; set; }
        public float FileEndTime { get; set; }
        public List<ChroPlotPoint> Points { get; set; }
    }

    /// <summary>
    /// The state an agent reports.
    /// </summary>
    public class UpdateInstrumentState
    {
        /// <summary>
        /// These members match the like-named members of InstrumentInfo in name and type.
        /// </summary>
        public string ActiveUser { get; set; }
        public string ActiveUserPrincipalId { get; set; }
        public RunManagerStatus RunManagerStatus { get; set; }
        public AcqQueue AcqQueue { get; set; }
        public List<DeviceStatusData> DeviceStatuses { get; set; }
        public RuntimeEstimate RuntimeEstimate { get; set; }
        public RealTimeUpdate RTUpdate { get; set; }
        public long LastCommandSeenByAgent { get; set; }
    }

    /// <summary>
    /// Real-time chromatogram: either the whole plot, or points to add to it.
    /// </summary>
    public class RealTimeUpdate
    {
        public RealTimeChroData RealTimeChroData { get; set; }
        public RealTimeAddPoints RTAddPoints { get; set; }
    }

    /// <summary>
    /// LastReadScan, FileEndTime and MaxIntensity match members of RealTimeChroData and
    /// ChroPlotData, so each batch of added points comes with the values that go with it.
    /// </summary>
    public class RealTimeAddPoints
    {
        public List<ChroPlotPoint> AdditionalPoints { get; set; }
        public int LastReadScan { get; set; }
        public float FileEndTime { get; set; }
        public double MaxIntensity { get; set; }
    }

    public class UpdateInstrumentStateResponse
    {
        public string Message { get; set; }
        public List<InstCommand> InstCommandMessages { get; set; }
    }

    public class ConfiguredInstrumentsSM
    {
        public string MSSerialNumber { get; set; }
        public IEnumerable<InstConfigured> Instruments { get; set; }
    }

    public class UpdateInstConfiguredRequest
    {
        public IEnumerable<InstConfigured> Configured { get; set; }
    }

    public class UpdateInstConfiguredResult
    {
        public double ElaspedDbInsert { get; set; }
        public DateTime ServerDateTimeUTC { get; set; }
    }

    public class LsmsDashboardInstruments
    {
        public double ElapsedIcon { get; set; }
        public double ElapsedDcApiCall { get; set; }
        public double ElapsedSMCalc { get; set; }
        public List<InstrumentInfoForLsmsDashboard> Instruments { get; set; }
    }

    public class InstrumentInfoForLsmsDashboard
    {
        public ConsumedByThirdParty.InstrumentInfoForIcon Info { get; set; }
    }
}
