/*
 * Plain data carriers that move instrument state out of the logic layer. The only behaviour is one
 * derived flag. InstrumentInfoSM is the full instrument record, and InstrumentInfoWithRTChro wraps
 * one together with RealTimeChroDataFlat data and two elapsed timings. InstrumentInfoSMv2 holds a
 * smaller set of fields with an integer device id, and it uses the model-layer
 * ServiceBundleExecutionStatus instead of ServiceBundleExecutionStatusSM. The two test-email
 * requests differ in the same way: one is keyed by an int device id, the other by string device
 * and user ids.
 */
namespace Brimerel.Adapt.Logic.ServiceModels
{
    using System;
    using System.Collections.Generic;

    using Brimerel.ICSCommon.Model.Inst;

    // Lots of Instrument Details
    // Used in both Dashboard View and Instrument Details View
    public class InstrumentInfoSM
    {
        /// <summary>
        /// Kept as a string here, while InstrumentInfoSMv2 and SendTestEmailSM use an int, so any
        /// mapping between these models has to convert the id.
        /// </summary>
        public string DeviceId { get; set; }
        public string UserId { get; set; }
        public string ActiveUser { get; set; }
        public string ActiveUserPrincipalId { get; set; }
        public string MachineName { get; set; }
        public DateTime RegistrationDate { get; set; }
        public string AgentVersion { get; set; }
        public string Location { get; set; }
        public DateTime InstrumentStatusLastUpdated { get; set; }
        public DataFreshness DataFreshness { get; set; }
        public string DetectorType { get; set; }        
        public bool NoInstrumentConfigured { get; set; }
        /// <summary>
        /// NoInstrumentConfigured and this list are independent properties, and nothing in this
        /// class keeps them in agreement, so neither should be inferred from the other.
        /// </summary>
        public List<InstConfigured> InstrumentsConfigured { get; set; }
        public string ImageName { get; set; }        
        public List<string> NotifyEmails { get; set; }
        public bool NotifyInstrumentErrors { get; set; }
        public bool NotifySequenceComplete { get; set; }
        public RunManagerStatus RunManagerStatus { get; set; }
        public string StatusSummaryDisplay { get; set; }
        public string StatusSummaryColor { get; set; }
        public RuntimeEstimateSM RuntimeEstimate { get; set; }
        public AcqQueue AcqQueue { get; set; }        
        public DeviceStatusDataSM[] DeviceStatuses { get; set; }        
        public string AcquisitionStationName { get; set; }
        public InstTimeZoneInfo InstTimeZoneInfo { get; set; }
        public DateTime LastErrorEventDate { get; set; }
        public string LastErrorEventValue { get; set; }
        /// <summary>
        /// Uses the service-model status type with its derived IsSuccess flag, whereas the v2 class
        /// carries the model-layer status type.
        /// </summary>
        public ServiceBundleExecutionStatusSM ServiceBundleStatus { get; set; }
    }

    public class InstrumentInfoSMv2
    {
        /// <summary>
        /// Integer id, unlike the string DeviceId of InstrumentInfoSM.
        /// </summary>
        public int DeviceId { get; set; }

        /// <summary>
        /// Registered by this user
        /// </summary>
        public string RegisteringUserName { get; set; }

        /// <summary>
        /// current logged in user in agent
        /// </summary>
        public string ActiveUserName { get; set; }
        public string ActiveUserPrincipalId { get; set; }

        /// <summary>
        /// Hostname of machine agent is running on
        /// </summary>
        public string MachineName { get; set; }

        public DateTime InstrumentStatusLastUpdated { get; set; }
        public DataFreshness DataFreshness { get; set; }
        public string DetectorType { get; set; }
        public bool NoInstrumentConfigured { get; set; }

        public string ImageName { get; set; }
        public RunManagerStatus RunManagerStatus { get; set; }

        /// <summary>
        /// Displayed on Instrument Details
        /// </summary>
        public string StatusSummaryDisplay { get; set; }

        /// <summary>
        /// Displayed on Instrument Details
        /// </summary>
        public string StatusSummaryColor { get; set; }

        /// <summary>
        /// Current Run Estimate
        /// </summary>
        public RuntimeEstimateSM RuntimeEstimate { get; set; }

        /// <summary>
        /// Info about sample queue
        /// </summary>
        public AcqQueue AcqQueue { get; set; }

        /// <summary>
        /// Realtime Err/Warning/Ready/Status Messages
        /// </summary>
        public DeviceStatusDataSM[] DeviceStatuses { get; set; }

        public string AcquisitionStationName { get; set; }

        public DateTime LastErrorEventDate { get; set; }
        public string LastErrorEventValue { get; set; }
        public ServiceBundleExecutionStatus ServiceBundleExecutionStatus { get; set; }
    }


    /// <summary>
    /// For Building Performance Improvement
    /// </summary>
    public class InstrumentInfoWithRTChro
    {
        /// <summary>
        /// Timings for the realtime fetch and the database query that together produced Info and
        /// RealTimeChroData, so one response can report both costs.
        /// </summary>
        public double ElapsedRealtimeFetch { get; set; }
        public double ElapsedInstInfoDbQuery { get; set; }
        public InstrumentInfoSM Info { get; set; }
        public RealTimeChroDataFlat RealTimeChroData { get; set; }
    }

    public class SendTestEmailSM
    {
        public int DeviceId { get; set; }
    }

    public class SendTestEmailNewSM
    {
        public string DeviceId { get; set; }
        public string UserId { get; set; }
    }

    /// <summary>
    /// Marked serializable so the status can pass through serializers that require this attribute.
    /// </summary>
    [Serializable()]
    public class ServiceBundleExecutionStatusSM
    {
        public ServiceBundleState State { get; set; }
        public string StepDetail { get; set; }
        public int? UploadPercent { get; set; }
        public string Error { get; set; }
        public ShareWithServiceType ShareWithServiceType { get; set; }
        /// <summary>
        /// Derived rather than stored: true exactly when Error is null. An empty-string Error
        /// therefore still counts as a failure, and Warnings never affect the result.
        /// </summary>
        public bool IsSuccess
        {
            get
            {
                return Error == null;
            }
        }

        /// <summary>
        /// LastUpdatedMinutesAgo and IsStale below are settable properties, not computed from this
        /// value, so whoever fills the object must keep the three consistent.
        /// </summary>
        public long LastUpdated { get; set; }

        public double LastUpdatedMinutesAgo { get; set; }
        public bool IsStale { get; set; }

        /// <summary>
        /// Kept apart from Error, so a status can be successful and still carry warnings.
        /// </summary>
        public List<string> Warnings { get; set; }

    }
}
