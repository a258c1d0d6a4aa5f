/*
 * Stores instrument events that arrive in batches and serves them back in pages. InsertInstEvents
 * routes each event by category. Sequence events merge into one record per sequence id, and error
 * events attach to that sequence record, with repeats counted by summary. All other events are
 * inserted as standalone records, and agent lifecycle events also update the stored agent version.
 * Notices for completed sequences and first-seen errors go out on background tasks that do not
 * block ingestion, while GetInstrumentEvents returns one page plus a separately timed total count
 * and time-zone lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Brimerel.ICSCommon.ApiClient;
using Brimerel.ICSCommon.Dal.MongoDal;
using Brimerel.ICSCommon.Logic.Mapper;
using Brimerel.ICSCommon.Model.Basic;
using Brimerel.ICSCommon.Model.Inst;
using Brimerel.ICSCommon.Util.Logging;
using Brimerel.ICSCommon.Logic.Util;

namespace Brimerel.ICSCommon.Logic.Repository
{
    [ExpectedCodeCoverage(CoverageLevel.InternalImplementationIrrelevant)]
    public class InstrumentEventsRepository : IInstrumentEventsRepository
    {
        readonly IInstrumentInfoDal _infoDal;
        readonly IEmailHelper _emailHelper;
        readonly IInstrumentEventsDal _eventsDal;
        readonly INotifySettingsDal _notifySettingsDal;
        readonly INotifyRepository _notifyRepo;
        readonly IAppLogger _appLogger;
        readonly ITFCSDKFactory _tfcSdkClient;
        readonly ITimeZoneUtilitiy _timeZoneUtilitiy;

        public InstrumentEventsRepository(IEmailHelper emailHelper, IInstrumentInfoDal infoDal, 
            IInstrumentEventsDal eventsDal, INotifySettingsDal notifySettingsDal, 
            INotifyRepository notifyRepo, IAppLogger appLogger
            , ITFCSDKFactory tfcSdkClient, ITimeZoneUtilitiy timeZoneUtility)
        {
            _emailHelper = emailHelper;
            _infoDal = infoDal;
            _eventsDal = eventsDal;
            _notifySettingsDal = notifySettingsDal;
            _notifyRepo = notifyRepo;
            _appLogger = appLogger;
            _tfcSdkClient = tfcSdkClient;
            _timeZoneUtilitiy = timeZoneUtility;
        }

        /// <summary>
        /// The total count uses the filter alone, not skip or limit, so it reflects every matching
        /// event for paging. The count and time-zone lookups are each timed into the result.
        /// </summary>
        public InstrumentEventsSM GetInstrumentEvents(string userId, string deviceId, string sort, string filter, int days, int? skip = null, int? limit = null)
        {
            InstrumentEventsSM ret = new InstrumentEventsSM();

            var rawEvents = _eventsDal.GetByDeviceIdPaged(deviceId, sort, filter, skip, limit);

            ret.Events = rawEvents.InstrumentEvents.Select(m => InstrumentEventMapper.ToSm(m)).ToList();

            ret.instrumentActivityDetails = rawEvents.InstrumentRecentActivity;

            MeasureUtil.Measure(() =>
            {
                ret.eventsTotalCount = _eventsDal.GetEventsFilteredCount(deviceId, filter);
            }, (el) =>
            {
                ret.ElapsedEventsDbQuery = el;
            });

            MeasureUtil.Measure(() =>
            {
                var tz = _infoDal.GetTimezoneByDeviceId(deviceId);
                ret.TimeZone = tz;
            }, (el) =>
            {
                ret.ElapsedTimezoneFetch = el;
            });

            return ret;
        }

        public void InsertInstEvents(List<AddInstrumentEvent> instEvents, string deviceId)
        {
            // Loaded once for the whole batch. Its time-zone id, or null when the device has no
            // record, is used when mapping every event.
            var inst = _infoDal.GetByDeviceId(deviceId);

            foreach (var addEvent in instEvents)
            {
                try {
                    // A failed name lookup is logged and the raw username is used instead, so one
                    // bad lookup does not stop the batch. The name is set before mapping so that
                    // it is stored with the event.
                    addEvent.OperatorDisplayName = _tfcSdkClient.GetUserFullName(addEvent.Operator);
                }
                catch (Exception exc)
                {
                    _appLogger.Warning(addEvent.Operator, $"Unable to lookup TFC user display name for username {addEvent.Operator}", exc);
                    addEvent.OperatorDisplayName = addEvent.Operator;
                }

                if(addEvent.EventCategory == EventCategory.Sequence)
                {
                    var seqEvent = AddOrUpdateSequenceActivity(deviceId, addEvent, inst?.InstTimeZoneInfo?.Id);
                    // Only a Completed sequence triggers the completion notice; Failed does not.
                    if(addEvent.DetailSequence.AddSequenceEventType == AddSequenceEventType.Completed)
                    {
                        SendNotification(seqEvent, NotificationType.SequenceComplete);
                    }
                } else if (addEvent.EventCategory == EventCategory.Error)
                {
                    AppendErrorToSequence(deviceId, addEvent);
                }
                else
                {                    
                    var instEvent = InstrumentEventMapper.ToInstEvent(addEvent, deviceId, inst?.InstTimeZoneInfo?.Id, _timeZoneUtilitiy);
                    _eventsDal.InsertEvent(instEvent);
                }

                // This check is separate from the category chain above, so an agent event is both
                // inserted as a standalone event and applied to the instrument record.
                if(addEvent.EventCategory == EventCategory.Agent && addEvent.DetailAgentActivity != null)
                {
                    HandleAgentEvents(deviceId, addEvent.DetailAgentActivity);
                }
            }
        }

        /// <summary>
        /// Only Installed, Startup and Upgraded activities update the stored agent version. Other
        /// types fall through the switch with no effect.
        /// </summary>
        private void HandleAgentEvents(string deviceId, DetailAgentActivity detailAgentActivity)
        {
            // Make changes to local db as a result of the received agent activity
            switch (detailAgentActivity.ActivityType)
            {
                case AgentActivityType.Installed:
                case AgentActivityType.Startup:
                case AgentActivityType.Upgraded:
                    _infoDal.UpdateAgentVersion(deviceId, detailAgentActivity.AgentVersion);
                    break;
            }
        }

        public EventSearchSummary GetEventsSearchSummary(string deviceId)
        {
            return _eventsDal.GetEventsSearchSummary(deviceId);
        }

        /// <summary>
        /// Each sequence id maps to one stored event, which every later report for that sequence
        /// updates in place. Start sets the status to Created, Pending and Running set it to
        /// Started, and Completed and Failed set it to Completed along with a completion time and
        /// outcome. An unknown type throws, and InsertInstEvents does not catch it, so the
        /// remaining events in the batch are not processed.
        /// </summary>
        private InstrumentEvent AddOrUpdateSequenceActivity(string deviceId, AddInstrumentEvent addEvent, string timezoneId)
        {
            //1. Find sequence with same seqid, if found its an updates
            var instEvent = _eventsDal.GetBySequenceId(deviceId, addEvent.DetailSequence.SequenceId);            

            //2. Create new event with this activity if not found
            if (instEvent == null)
            {
                instEvent = InstrumentEventMapper.ToInstEvent(addEvent, deviceId, timezoneId, _timeZoneUtilitiy);
            }

            //3. Set time deltas and step type and status
            if(instEvent.DetailSequenceActivity == null)
            {
                instEvent.DetailSequenceActivity = new DetailSequenceActivityEvent
                {
                    SequenceId = addEvent.DetailSequence.SequenceId,
                    SequenceName = addEvent.DetailSequence.SequenceName
                };
            }
            

            SequenceStatus sequenceStatus;

            switch (addEvent.DetailSequence.AddSequenceEventType)
            {
                case AddSequenceEventType.Start:
                    
                    SetSequenceStartDate(instEvent, addEvent);

                    sequenceStatus = SequenceStatus.Created;

                    break;
                case AddSequenceEventType.Pending:

                    SetSequenceStartDate(instEvent, addEvent);

                    // Unlike the submit fields, StartTime is overwritten by every Pending report,
                    // so the latest one wins.
                    instEvent.DetailSequenceActivity.StartTime = addEvent.EventTimestamp;
                    
                    sequenceStatus = SequenceStatus.Started;

                    break;
                case AddSequenceEventType.Running:

                    sequenceStatus = SequenceStatus.Started;

                    break;
                case AddSequenceEventType.Completed:

                    instEvent.DetailSequenceActivity.CompletedTime = addEvent.EventTimestamp;

                    sequenceStatus = SequenceStatus.Completed;

                    instEvent.DetailSequenceActivity.CompletedStatus = SequenceCompletedStatus.SucceededWithoutErrors;
                    break;

                case AddSequenceEventType.Failed:

                    instEvent.DetailSequenceActivity.CompletedTime = addEvent.EventTimestamp;

                    sequenceStatus = SequenceStatus.Completed;

                    instEvent.DetailSequenceActivity.CompletedStatus = SequenceCompletedStatus.Failed;

                    break;
                default:
                    throw new Exception($"addEvent.SequenceEventDetail.AddSequenceEventType '{addEvent.DetailSequence.AddSequenceEventType}' not recognized");                    

            }

            instEvent.DetailSequenceActivity.Status = sequenceStatus;
            // Sample counts are replaced on every report, so the record holds the latest counts
            // received.
            instEvent.DetailSequenceActivity.SampleCountTotal = addEvent.DetailSequence.SampleCountTotal;
            instEvent.DetailSequenceActivity.SampleCountCompleted = addEvent.DetailSequence.SampleCountCompleted;

            //4. Set event summary
            string runTimeDescription = null;
            int secondsTotal = instEvent.DetailSequenceActivity.TotalProcessingTimeSeconds;
            if (secondsTotal > 0)
            {
                // Hours come from TotalHours so runs longer than a day do not wrap: 93784 seconds
                // is 1 day 2:03:04 and prints as "Runtime:26:03:04". " (active)" is added while no
                // completion time is set.
                TimeSpan timeSpan = new TimeSpan(0, 0, 0, secondsTotal);
                runTimeDescription = $", Runtime:{(int)timeSpan.TotalHours:00}:{timeSpan.Minutes:00}:{timeSpan.Seconds:00}" + 
                    (instEvent.DetailSequenceActivity.CompletedTime==0? " (active)" : "");
            }
            // The summary ends with only the first four characters of the sequence id.
            instEvent.EventSummary = addEvent.DetailSequence.ToSummary() +
                $", Status:{sequenceStatus}{runTimeDescription}, Id:{addEvent.DetailSequence.SequenceId.Substring(0,4)}";


            //5. Save this sample activity                                    
            _eventsDal.InsertOrUpdate(instEvent);

            return instEvent;
        }

        /// <summary>
        /// Each field is filled only while it still holds its unset value (0 or null). The first
        /// Start or Pending report therefore fixes the submit time, submitter and event timestamp,
        /// and later reports leave them unchanged.
        /// </summary>
        private void SetSequenceStartDate(InstrumentEvent instEvent, AddInstrumentEvent addEvent)
        {
            if (instEvent.DetailSequenceActivity.SubmittedTime == 0)
            {
                instEvent.DetailSequenceActivity.SubmittedTime = addEvent.EventTimestamp;
            }
            if (instEvent.DetailSequenceActivity.SubmittedBy == null)
            {
                instEvent.DetailSequenceActivity.SubmittedBy = addEvent.Operator;
            }
            if(instEvent.EventTimestamp == 0)
            {
                instEvent.EventTimestamp = addEvent.EventTimestamp;
            }
        }
        
        private void AppendErrorToSequence(string deviceId, AddInstrumentEvent addEvent)
        {
            // *** NOTE *** We are not appending separate summary times for individual related error events;
            // repeated errors with the same summary are only counted on the existing entry.

            var instEvent = _eventsDal.GetBySequenceId(deviceId, addEvent.DetailError.SequenceId);
            // An error whose sequence is not stored is logged and discarded; it is not saved as a
            // standalone event.
            if(instEvent == null)
            {
                _appLogger.Warning(addEvent.Operator, "Unable to append instrument Error event to sequence because sequence not found for seqid " + addEvent.DetailError.SequenceId + 
                    ", deviceId:" + deviceId);
                return;
            }

            if(instEvent.DetailSequenceActivity.RelatedErrors == null)
            {
                instEvent.DetailSequenceActivity.RelatedErrors = new List<DetailErrorEvent>();
            }

            // Repeats are matched by summary text. On a match, the stored entry's count goes up
            // and the incoming error object is not kept, so only the first occurrence of a summary
            // triggers a notification.
            var existingError = instEvent.DetailSequenceActivity.RelatedErrors.FirstOrDefault(m => m.ErrorSummary == addEvent.DetailError.ToSummary());
            if(existingError != null)
            {
                existingError.CountOccured++;
            }
            else
            {
                addEvent.DetailError.CountOccured = 1; // New Error
                addEvent.DetailError.ErrorSummary = addEvent.DetailError.ToSummary();
                instEvent.DetailSequenceActivity.RelatedErrors.Add(addEvent.DetailError);

                SendNotification(instEvent, NotificationType.Error, addEvent.DetailError);
            }

            // Saved in both cases so that the raised count or the new entry persists.
            _eventsDal.InsertOrUpdate(instEvent);
        }

        /// <summary>
        /// Runs on the thread pool and is not awaited, so it may finish after the event is saved.
        /// Recipients are resolved from the type, the sequence submitter and the device. With no
        /// recipients there is no instrument lookup and no email, and any exception is logged
        /// rather than thrown.
        /// </summary>
        private void SendNotification(InstrumentEvent ievent, NotificationType notificationType, DetailErrorEvent detailErrorEvent = null)
        {       
            Task.Run(() =>
            {
                try
                {
                    var emailRecipientsForNotificationType = _notifyRepo.GetEmailRecipientsForNotificationType(notificationType, ievent.DetailSequenceActivity.SubmittedBy
                        , ievent.DeviceId);

                    _appLogger.Info(ievent.DetailSequenceActivity.SubmittedBy, $"email receipients count:{emailRecipientsForNotificationType.Count}, type:{notificationType}");

                    if(emailRecipientsForNotificationType.Count == 0){
                        return;
                    }

                    var inst = _infoDal.GetByDeviceId(ievent.DeviceId);

                    _emailHelper.SendEventsNotification(inst, notificationType, ievent, emailRecipientsForNotificationType, detailErrorEvent);
                }
                catch(Exception exc)
                {
                    _appLogger.Error(ievent.OperatorDisplayName, "Error while sending event email for device " + ievent.DeviceId, exc);
                }
            });
        }
    }
}
