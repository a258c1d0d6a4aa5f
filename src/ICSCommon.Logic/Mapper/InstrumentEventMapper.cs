/*
 * Converts instrument events between their stored, service-model and incoming forms. ToSm copies a
 * stored InstrumentEvent field for field into an InstrumentEventSM and derives IsAutomatic from
 * the category through CalculateIsAutomatic. ToInstEvent builds a stored event from an incoming
 * AddInstrumentEvent, filling EventSummary through CalcSummary and EventDay through
 * UnixTimeStampToDayString, which needs the instrument's time zone.
 */
using Brimerel.ICSCommon.Logic.Util;
using Brimerel.ICSCommon.Model.Basic;
using Brimerel.ICSCommon.Model.Inst;

namespace Brimerel.ICSCommon.Logic.Mapper {
    public static class InstrumentEventMapper {
        /// <summary>
        /// IsAutomatic is not read from the source event; it is recomputed from EventCategory on
        /// every mapping.
        /// </summary>
        public static InstrumentEventSM ToSm(this InstrumentEvent instEvent) {
            var result = new InstrumentEventSM {
                Id = instEvent.Id,
                DeviceId = instEvent.DeviceId,
                EventCategory = instEvent.EventCategory,
                EventValue = instEvent.EventValue,
                EventSummary = instEvent.EventSummary,
                EventTimestamp = instEvent.EventTimestamp,
                EventTimeIsEstimate = instEvent.EventTimeIsEstimate,
                EventDay = instEvent.EventDay,
                LastUpdated = instEvent.LastUpdated,
                Notes = instEvent.Notes,
                Attachments = instEvent.Attachments,

                OperatorDisplayName = instEvent.OperatorDisplayName,
                OperatorPrincipalId = instEvent.OperatorPrincipalId,

                DetailSequenceActivity = instEvent.DetailSequenceActivity,
                DetailRemoteCommand = instEvent.DetailRemoteCommand,
                DetailError = instEvent.DetailError,
                DetailCalibration = instEvent.DetailCalibration,
                DetailMaintenance = instEvent.DetailMaintenance,
                DetailAgentActivity = instEvent.DetailAgentActivity,
                DetailShareWithService = instEvent.DetailShareWithService,
                DetailCustomerNoteOrImageEvent = instEvent.DetailCustomerNoteOrImageEvent,
                DetailInstConfiguration = instEvent.DetailInstConfiguration,
                DetailSoftwareChange = instEvent.DetailSoftwareChange,
                DetailPowerCycle = instEvent.DetailPowerCycle,
                DetailCustomEvent = instEvent.DetailCustomEvent,
                Detail1CEvent = instEvent.Detail1CEvent,
                Detail1SEvent = instEvent.Detail1SEvent,
                IsAutomatic = CalculateIsAutomatic(instEvent.EventCategory)
            };
            return result;
        }

        /// <summary>
        /// Only Maintenance, CustomerNote and CustomerViewedLiveStream give false; every other
        /// category, including NotSpecified and any value the switch does not list, gives true. For
        /// example, EventCategory.Error gives true and EventCategory.Maintenance gives false.
        /// </summary>
        public static bool CalculateIsAutomatic(EventCategory eventCategory) {
            switch (eventCategory) {
                case EventCategory.Maintenance:
                case EventCategory.CustomerNote:
                case EventCategory.CustomerViewedLiveStream:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The device id and time zone come from the caller, not the incoming event.
        /// EventTimeIsEstimate is fixed to false, and the stored sequence-activity and maintenance
        /// details are set to null here, while CalcSummary still reads the incoming maintenance and
        /// sequence details to build the summary.
        /// </summary>
        public static InstrumentEvent ToInstEvent(this AddInstrumentEvent addEvent, string deviceId, string instrumentTimezoneId, ITimeZoneUtilitiy timezoneUtility = null) {

            var result = new InstrumentEvent {
                DeviceId = deviceId,
                LocalId = addEvent.LocalId,
                EventCategory = addEvent.EventCategory,
                EventValue = addEvent.EventValue,
                EventTimestamp = addEvent.EventTimestamp,
                EventTimeIsEstimate = false,
                OperatorPrincipalId = addEvent.OperatorPrincipalId,
                OperatorDisplayName = addEvent.OperatorDisplayName,
                DetailSequenceActivity = null,
                DetailRemoteCommand = addEvent.DetailRemoteCommand,
                DetailError = addEvent.DetailError,
                DetailCalibration = addEvent.DetailCalibration,
                DetailMaintenance = null,
                DetailAgentActivity = addEvent.DetailAgentActivity,
                DetailShareWithService = addEvent.DetailShareWithService,
                DetailInstConfiguration = addEvent.DetailInstConfiguration,
                DetailSoftwareChange = addEvent.DetailSoftwareChangeEvent,
                DetailPowerCycle = addEvent.DetailPowerCycleEvent,
                EventSummary = CalcSummary(addEvent)
            };

            // EventDay is set after construction because it is derived from the EventTimestamp
            // already copied into result; it stays null when instrumentTimezoneId is null.
            result.EventDay = UnixTimeStampToDayString(result.EventTimestamp, instrumentTimezoneId, timezoneUtility);

        return result;
        }

        /// <summary>
        /// Converts the timestamp to a DateTime through UnixTimeUtil, then asks the time zone
        /// utility for the local date string in that zone. A non-null timezoneId needs a non-null
        /// timezoneUtility, because the utility is dereferenced without a check and the optional
        /// parameter defaults to null.
        /// </summary>
        private static string UnixTimeStampToDayString(long unixTimeStamp, string timezoneId, ITimeZoneUtilitiy timezoneUtility) {
            var dT = UnixTimeUtil.UnixTimeStampToDateTime(unixTimeStamp);

            if (timezoneId != null)
                return timezoneUtility.ConvertToLocalDate(timezoneId, dT);

            return null;
        }

        /// <summary>
        /// Builds a short text from the category: fixed texts for some categories, "Agent " plus
        /// EventValue for AgentActivity (an EventValue of "Started" gives "Agent Started"), and the
        /// matching detail's ToSummary for calibration, error, maintenance, remote command and
        /// sequence events.
        /// </summary>
        private static string CalcSummary(AddInstrumentEvent addEvent) {
            switch (addEvent.EventCategory) {
                case EventCategory.AgentActivity:
                    return "Agent " + addEvent.EventValue;
                case EventCategory.Calibration:
                    return addEvent.DetailCalibration.ToSummary();
                case EventCategory.Error:
                    return addEvent.DetailError.ToSummary();
                case EventCategory.Maintenance:
                    return addEvent.DetailMaintenance.ToSummary();
                case EventCategory.NotSpecified:
                    return "EventCategory.NotSpecified";
                case EventCategory.RemoteCommand:
                    return addEvent.DetailRemoteCommand.ToSummary();
                case EventCategory.Sequence:
                    return addEvent.DetailSequence.ToSummary();
                case EventCategory.CustomerNote:
                    return "customer note";
                case EventCategory.SoftwareChanged:
                    return "SoftwareChanged";
                case EventCategory.PowerCycle:
                    return "PowerCycle";
                case EventCategory.StackConfigurationChange:
                    return "instrument stack configuration change";
                case EventCategory.ShareWithService:
                    return "Share with service";
                default:
                    // Categories without a case land here; CustomerViewedLiveStream, for instance,
                    // yields "EventCatgory 'CustomerViewedLiveStream' not recognized".
                    return string.Format("EventCatgory '{0}' not recognized", addEvent.EventCategory);
            }
        }
    }
}
