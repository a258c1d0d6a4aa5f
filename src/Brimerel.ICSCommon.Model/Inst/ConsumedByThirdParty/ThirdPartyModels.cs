/*
 * Flat output shapes for outside consumers. The instrument details use lower-case property names,
 * except IsStale in Pascal case, and put status, queues and times in a single object. The mobile
 * chromatogram gives the points as two separate lists, times and intensities, with nullable file
 * start and end times.
 */
using System.Collections.Generic;

namespace Brimerel.ICSCommon.Model.Inst.ConsumedByThirdParty
{
    /// <summary>
    /// Instrument details for the ICON dashboard.
    /// </summary>
    public class InstrumentInfoForIcon
    {
        public string instrumentId { get; set; }
        public string instrumentName { get; set; }
        public string description { get; set; }
        public string firmwareVersion { get; set; }
        public string serialNumber { get; set; }
        public string currentOperator { get; set; }
        public string currentSampleQueue { get; set; }
        public string currentSequenceQueue { get; set; }
        public string processStatus { get; set; }
        public string processStatusColor { get; set; }
        public string instrumentConfiguration { get; set; }
        /// <summary>
        /// The only Pascal-case member of this class, so its serialized name differs in style from
        /// the others.
        /// </summary>
        public bool IsStale { get; set; }
        public long lastStatusUpdateTimestamp { get; set; }
        public long processTimeRemaining { get; set; }
        public long processTotalTime { get; set; }
    }

    public class MobileAppRealTimeChroDataSM
    {
        public string DeviceID { get; set; }
        public string State { get; set; }
        public string RawFileTitle { get; set; }
        public string ScanFilter { get; set; }
        public float? FileStartTime { get; set; }
        public float? FileEndTime { get; set; }
        /// <summary>
        /// The times and intensities are carried as two plain float lists rather than as point
        /// objects.
        /// </summary>
        public List<float> Times { get; set; }
        public List<float> Intensities { get; set; }
        public double ElapsedFetch { get; set; }
    }
}
