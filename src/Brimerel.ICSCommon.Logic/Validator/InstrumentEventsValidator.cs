/*
 * Validates a batch of incoming instrument events, checking each event and joining every failure
 * into one message; a null result means the whole batch passed. Each event goes through common
 * required-field checks, then a check that the detail object matching its category is present.
 */
using System.Collections.Generic;

using Brimerel.ICSCommon.Model.Inst;

namespace Brimerel.ICSCommon.Logic.Validator
{
    public static class InstrumentEventsValidator
    {
        public static string ValidateAddInstrumentEvents(List<AddInstrumentEvent> instEvents)
        {
            // Starts as null so that a clean batch returns null. Appending to a null string in C#
            // acts like appending to an empty one, so the combined text begins with a comma.
            string error = null;
            // The list itself must not be null, because foreach over null throws
            // NullReferenceException; null entries inside the list are allowed and reported.
            foreach (var addEvent in instEvents)
            {
                string addEventError = ValidateAddInstrumentEvent(addEvent);
                if (addEventError != null)
                {
                    // A null event has no timestamp, hence the shorter message. Example: two bad
                    // events give ",invalid event 'EventValue is required', timestamp:42,invalid
                    // event 'addInstrumentEvent is null'".
                    if (addEvent != null)
                    {
                        error += $",invalid event '{addEventError}', timestamp:{addEvent.EventTimestamp}";
                    }
                    else
                    {
                        error += $",invalid event '{addEventError}'";
                    }
                }
            }

            return error;
        }

        /// <summary>
        /// Returns only the first failed check, so an event missing several fields reports just the
        /// earliest one in this order.
        /// </summary>
        private static string ValidateAddInstrumentEvent(AddInstrumentEvent addEvent)
        {
            if (addEvent == null)
            {
                return "addInstrumentEvent is null";
            }

            if (addEvent.EventCategory == EventCategory.None)
            {
                return $"EventCategory is not specified";
            }

            if (string.IsNullOrWhiteSpace(addEvent.EventValue))
            {
                return "EventValue is required";
            }

            // The timestamp must be positive; zero counts as not supplied.
            if (addEvent.EventTimestamp <= 0)
            {
                return "EventTimestamp is required";
            }

            if (string.IsNullOrWhiteSpace(addEvent.LocalId))
            {
                return "LocalId is required";
            }

            // From here on, each check applies to a single category, so at most one of them can
            // fire for a given event. Categories with no check below need no detail object.
            if (addEvent.EventCategory == EventCategory.SequenceActivity && addEvent.DetailSequence == null)
            {
                return "EventCategory is SequenceActivity but SequenceEventDetail is null";
            }

            if (addEvent.EventCategory == EventCategory.RemoteCommand && addEvent.DetailRemoteCommand == null)
            {
                return $"EventCategory is {EventCategory.RemoteCommand} but RemoteCommandDetail is null";
            }

            if (addEvent.EventCategory == EventCategory.Error && addEvent.DetailError == null)
            {
                return $"EventCategory is {EventCategory.Error} but ErrorEventDetail is null";
            }

            if (addEvent.EventCategory == EventCategory.Calibration && addEvent.DetailCalibration == null)
            {
                return $"EventCategory is {EventCategory.Calibration} but CalibrationDetail is null";
            }

            if (addEvent.EventCategory == EventCategory.Maintenance && addEvent.DetailMaintenance == null)
            {
                return $"EventCategory is {EventCategory.Maintenance} but {nameof(addEvent.DetailMaintenance)} is null";
            }

            if (addEvent.EventCategory == EventCategory.System && addEvent.DetailAgentActivity == null)
            {
                return $"EventCategory is {EventCategory.System} but {nameof(addEvent.DetailAgentActivity)} is null";
            }

            if (addEvent.EventCategory == EventCategory.ShareWithService && addEvent.DetailShareWithService == null)
            {
                return $"EventCategory is {EventCategory.ShareWithService} but DetailShareWithService is null";
            }

            if (addEvent.EventCategory == EventCategory.InstConfiguration && addEvent.DetailInstConfiguration == null)
            {
                return $"EventCategory is {EventCategory.InstConfiguration} but DetailInstConfiguration is null";
            }

            if (addEvent.EventCategory == EventCategory.SoftwareChanged && addEvent.DetailSoftwareChangeEvent == null)
            {
                return $"EventCategory is {EventCategory.SoftwareChanged} but SoftwareChanged is null";
            }

            if (addEvent.EventCategory == EventCategory.InstPower && addEvent.DetailPowerCycleEvent == null)
            {
                return $"EventCategory is {EventCategory.InstPower} but PowerCycle is null";
            }

            return null;
        }
    }
}
