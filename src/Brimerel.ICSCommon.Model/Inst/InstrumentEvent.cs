/*
 * Defines the shapes of instrument events: AddInstrumentEvent as an agent reports it,
 * InstrumentEvent as stored, InstrumentEventSM mirroring it, and wrappers for pages and
 * per-category counts. Each event carries an EventCategory and one property per kind of detail,
 * and any of these may be null. Timestamps are long values. The only logic builds short summary
 * strings and derives a sequence's processing time from its timestamps.
 */
using System;
using System.Collections.Generic;
using Brimerel.ICSCommon.Model.Basic;

namespace Brimerel.ICSCommon.Model.Inst
{
    /// <summary>
    /// Category of an instrument event; alias names share the value of the category they name.
    /// </summary>
    public enum EventCategory
    {
        /// <summary>
        /// None is 0, so an event whose category was never set reads as None, which is also
        /// NotSpecified.
        /// </summary>
        None = 0,
        NotSpecified = None,
        /// <summary>
        /// An alias is the same value, not a new category: Sequence and SequenceActivity compare
        /// equal, and Enum.ToString may print either name for that value.
        /// </summary>
        Sequence = 1,
        SequenceActivity = Sequence,
        RemoteCommand = 2,
        Error = 3,
        Calibration = 4,
        Maintenance = 5,
        Agent = 6,
        AgentActivity = Agent,
        /// <summary>
        /// Agent, AgentActivity and System are all 6, so counting or grouping by category merges
        /// them into one bucket.
        /// </summary>
        System = Agent,
        ShareWithService = 7,
        StackConfigurationChange = 8,
        InstConfiguration = StackConfigurationChange,
        SoftwareChanged = 9,
        PowerCycle = 10,
        InstPower = PowerCycle,
        CustomerNote = 11,
        /// <summary>
        /// A new category needs a value not yet used, since reusing one makes it an alias of an
        /// existing category.
        /// </summary>
        CustomerViewedLiveStream = 12
    }

    public enum AddSequenceEventType
    {
        Start,
        Pending,
        Running,
        Completed,
        Failed
    }

    public enum SequenceStatus
    {
        Created,
        Started,
        Completed
    }

    /// <summary>
    /// SucceededWithoutErrors is 0, the default, so a sequence that never completed still reads as
    /// succeeded unless Status is checked first.
    /// </summary>
    public enum SequenceCompletedStatus
    {
        SucceededWithoutErrors,
        Failed
    }

    public enum AgentActivityType
    {
        Installed,
        Startup,
        Upgraded
    }

    /// <summary>
    /// An event as the agent reports it.
    /// </summary>
    public class AddInstrumentEvent
    {
        public string LocalId { get; set; }
        public string EventValue { get; set; }
        public string Operator { get; set; }
        public string OperatorDisplayName { get; set; }
        public string OperatorPrincipalId { get; set; }
        /// <summary>
        /// Nothing here ties EventCategory to the Detail properties; any number of them may be set
        /// or null, whatever the category.
        /// </summary>
        public EventCategory EventCategory { get; set; }
        public long EventTimestamp { get; set; }
        /// <summary>
        /// Here the sequence detail is a SequenceEventDetail named DetailSequence, while
        /// InstrumentEvent holds a DetailSequenceActivityEvent named DetailSequenceActivity; the
        /// two types have different fields.
        /// </summary>
        public SequenceEventDetail DetailSequence { get; set; }
        public RemoteCommandDetail DetailRemoteCommand { get; set; }
        public DetailErrorEvent DetailError { get; set; }
        public CalibrationDetail DetailCalibration { get; set; }
        public MaintenanceDetail DetailMaintenance { get; set; }
        public DetailAgentActivity DetailAgentActivity { get; set; }
        public ShareWithServiceDetail DetailShareWithService { get; set; }
        public InstConfigurationDetail DetailInstConfiguration { get; set; }
        /// <summary>
        /// These two are named DetailSoftwareChange and DetailPowerCycle on InstrumentEvent, so
        /// copying by property name misses them.
        /// </summary>
        public SoftwareChangeDetail DetailSoftwareChangeEvent { get; set; }
        public PowerCycleDetail DetailPowerCycleEvent { get; set; }
    }

    /// <summary>
    /// An event as stored for an instrument.
    /// </summary>
    public class InstrumentEvent
    {
        public string Id { get; set; }
        public string DeviceId { get; set; }
        public string LocalId { get; set; }
        public EventCategory EventCategory { get; set; }
        public string EventValue { get; set; }
        public string EventSummary { get; set; }
        public long EventTimestamp { get; set; }
        public bool EventTimeIsEstimate { get; set; }
        public string EventDay { get; set; }
        public long LastUpdated { get; set; }
        public string Notes { get; set; }
        public List<string> Attachments { get; set; }
        public string OperatorDisplayName { get; set; }
        public string OperatorPrincipalId { get; set; }
        public DetailSequenceActivityEvent DetailSequenceActivity { get; set; }
        public RemoteCommandDetail DetailRemoteCommand { get; set; }
        public DetailErrorEvent DetailError { get; set; }
        public CalibrationDetail DetailCalibration { get; set; }
        public MaintenanceDetail DetailMaintenance { get; set; }
        public DetailAgentActivity DetailAgentActivity { get; set; }
        public ShareWithServiceDetail DetailShareWithService { get; set; }
        /// <summary>
        /// The customer note or image, custom, 1C and 1S details exist only on the stored shapes,
        /// not on AddInstrumentEvent.
        /// </summary>
        public CustomerNoteOrImageDetail DetailCustomerNoteOrImageEvent { get; set; }
        public InstConfigurationDetail DetailInstConfiguration { get; set; }
        public SoftwareChangeDetail DetailSoftwareChange { get; set; }
        public PowerCycleDetail DetailPowerCycle { get; set; }
        public CustomEventDetail DetailCustomEvent { get; set; }
        public OneCEventDetail Detail1CEvent { get; set; }
        public OneSEventDetail Detail1SEvent { get; set; }
    }

    /// <summary>
    /// Mirrors InstrumentEvent field for field, except that it drops LocalId and adds IsAutomatic;
    /// nothing in this file copies a new field from one to the other.
    /// </summary>
    public class InstrumentEventSM
    {
        public string Id { get; set; }
        public string DeviceId { get; set; }
        public EventCategory EventCategory { get; set; }
        public string EventValue { get; set; }
        public string EventSummary { get; set; }
        public long EventTimestamp { get; set; }
        public bool EventTimeIsEstimate { get; set; }
        public string EventDay { get; set; }
        public long LastUpdated { get; set; }
        public string Notes { get; set; }
        public List<string> Attachments { get; set; }
        public string OperatorDisplayName { get; set; }
        public string OperatorPrincipalId { get; set; }
        public bool IsAutomatic { get; set; }
        public DetailSequenceActivityEvent DetailSequenceActivity { get; set; }
        public RemoteCommandDetail DetailRemoteCommand { get; set; }
        public DetailErrorEvent DetailError { get; set; }
        public CalibrationDetail DetailCalibration { get; set; }
        public MaintenanceDetail DetailMaintenance { get; set; }
        public DetailAgentActivity DetailAgentActivity { get; set; }
        public ShareWithServiceDetail DetailShareWithService { get; set; }
        public CustomerNoteOrImageDetail DetailCustomerNoteOrImageEvent { get; set; }
        public InstConfigurationDetail DetailInstConfiguration { get; set; }
        public SoftwareChangeDetail DetailSoftwareChange { get; set; }
        public PowerCycleDetail DetailPowerCycle { get; set; }
        public CustomEventDetail DetailCustomEvent { get; set; }
        public OneCEventDetail Detail1CEvent { get; set; }
        public OneSEventDetail Detail1SEvent { get; set; }
    }

    /// <summary>
    /// eventsTotalCount and instrumentActivityDetails start lower-case, unlike the rest, so a
    /// serializer that writes property names as they stand keeps that casing.
    /// </summary>
    public class InstrumentEventsSM
    {
        public List<InstrumentEventSM> Events { get; set; }
        public InstrumentRecentActivity instrumentActivityDetails { get; set; }
        public long eventsTotalCount { get; set; }
        public double ElapsedEventsDbQuery { get; set; }
        public double ElapsedTimezoneFetch { get; set; }
        public InstTimeZoneInfo TimeZone { get; set; }
    }

    /// <summary>
    /// One page of a device's events.
    /// </summary>
    public class InstrumentEventsPage
    {
        public IEnumerable<InstrumentEvent> InstrumentEvents { get; set; }
        public InstrumentRecentActivity InstrumentRecentActivity { get; set; }
    }

    public class InstrumentRecentActivity
    {
    }

    /// <summary>
    /// The number of a device's events in each category.
    /// </summary>
    public class EventSearchSummary
    {
        /// <summary>
        /// Keyed by enum value, so aliases share one entry: counts for Agent, AgentActivity and
        /// System all land under 6.
        /// </summary>
        public Dictionary<EventCategory, long> CategoryCounts { get; set; }
    }

    public class SequenceEventDetail
    {
        public AddSequenceEventType AddSequenceEventType { get; set; }
        public string SequenceId { get; set; }
        public string SequenceName { get; set; }
        public int SampleCountTotal { get; set; }
        public int SampleCountCompleted { get; set; }

        /// <summary>
        /// For name QC with 3 of 10 samples done this gives "Sequence:QC, Samples:3/10"; a null
        /// name leaves an empty slot after "Sequence:".
        /// </summary>
        public string ToSummary()
        {
            return $"Sequence:{SequenceName}, Samples:{SampleCountCompleted}/{SampleCountTotal}";
        }
    }

    public class DetailSequenceActivityEvent
    {
        public string SequenceId { get; set; }
        public string SequenceName { get; set; }
        public string SubmittedBy { get; set; }
        public long SubmittedTime { get; set; }
        public long StartTime { get; set; }
        public long CompletedTime { get; set; }
        public SequenceStatus Status { get; set; }
        public SequenceCompletedStatus CompletedStatus { get; set; }
        public int SampleCountTotal { get; set; }
        public int SampleCountCompleted { get; set; }
        public List<DetailErrorEvent> RelatedErrors { get; set; }

        /// <summary>
        /// Seconds from the start until completion, or until now while the sequence runs.
        /// </summary>
        public int TotalProcessingTimeSeconds
        {
            get
            {
                // With no start time the result is 0 rather than a span measured from zero.
                if (StartTime == 0)
                {
                    return 0;
                }

                // While CompletedTime is 0 the sequence counts as still running, and the current
                // time stands in as the end.
                var end = CompletedTime != 0 ? CompletedTime : UnixTimeUtil.UnixTimeNow();
                // Dividing by 1000 turns the millisecond difference into whole seconds, truncated:
                // start 1,000 and completion 91,500 give 90. Math.Max turns an end earlier than
                // the start into 0.
                return (int)Math.Max(0, (end - StartTime) / 1000);
            }
        }
    }

    public class DetailErrorEvent
    {
        public string SequenceId { get; set; }
        public string SequenceName { get; set; }
        public string ErrorSummary { get; set; }
        public int CountOccured { get; set; }
        public long ErrorTimestamp { get; set; }

        /// <summary>
        /// Returns ErrorSummary as it is, null included; unlike the other summaries, it adds no
        /// prefix.
        /// </summary>
        public string ToSummary()
        {
            return ErrorSummary;
        }
    }

    public class DetailAgentActivity
    {
        public AgentActivityType ActivityType { get; set; }
        public string AgentVersion { get; set; }
    }

    public class RemoteCommandDetail
    {
        public string CommandName { get; set; }

        /// <summary>
        /// Concatenation treats a null CommandName as empty, giving "Remote command " with a
        /// trailing space.
        /// </summary>
        public string ToSummary()
        {
            return "Remote command " + CommandName;
        }
    }

    public class CalibrationDetail
    {
        public string Description { get; set; }

        public string ToSummary()
        {
            return "Calibration " + Description;
        }
    }

    public class MaintenanceDetail
    {
        public string Description { get; set; }

        public string ToSummary()
        {
            return "Maintenance " + Description;
        }
    }

    /// <summary>
    /// This and the empty detail types below carry no fields, so only whether the property is null
    /// or set says anything.
    /// </summary>
    public class ShareWithServiceDetail
    {
    }

    public class InstConfigurationDetail
    {
    }

    public class SoftwareChangeDetail
    {
    }

    public class PowerCycleDetail
    {
    }

    public class CustomerNoteOrImageDetail
    {
    }

    public class CustomEventDetail
    {
    }

    public class OneCEventDetail
    {
    }

    public class OneSEventDetail
    {
    }
}
