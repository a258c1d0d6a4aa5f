/*
 * Tests the instrument events repository end to end through the test host. Each test builds
 * AddInstrumentEvent values with the Step, Error and Other helpers. It writes them with
 * InsertInstEvents and reads them back through GetInstrumentEvents. Sequence steps that share one
 * sequence id are expected to fold into a single stored event whose summary follows its latest
 * step. Error events attach to that sequence by id. Tests that check mail call Subscribe before
 * inserting, then poll the notification outbox with Mail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Brimerel.ICSCommon.Logic.Repository;
using Brimerel.ICSCommon.Model.Basic;
using Brimerel.ICSCommon.Model.Inst;
using TFC.SDK.AMP;
using TFC.SDK.NM;
using Xunit;
using static Brimerel.ICSCommon.Model.Inst.AddSequenceEventType;

namespace Brimerel.ICSCommon.Logic.Tests
{
    public class InstrumentEventsRepositoryTests
    {
        /// <summary>
        /// xUnit builds a new class instance for every test, so each test gets its own device id
        /// and clock reading and does not see another test's events in the shared database.
        /// </summary>
        private readonly IInstrumentEventsRepository _events = TestHost.Resolve<IInstrumentEventsRepository>();
        /// <summary>
        /// Event timestamps are in milliseconds: Step subtracts secondsAgo * 1000 from this value.
        /// </summary>
        private readonly long _now = UnixTimeUtil.UnixTimeNow();
        private readonly string _deviceId = TestHost.NewDeviceId();

        [Fact]
        public void CompletedSequenceIsOneEventAndMailsRecipients()
        {
            var principalId = Subscribe();

            // The steps run 60 s ago, 50 s ago and now. The expected Runtime of 00:00:50 runs from
            // the Pending step to completion, not from Start. Samples reads 2/2 because Step sets
            // both counts to 2 only for Completed.
            Insert(Step(Start, 60), Step(Pending, 50), Step(Completed, 0));

            var stored = All().Single();
            Assert.Equal("Sequence:Batch 7, Samples:2/2, Status:Completed, Runtime:00:00:50, Id:5e1f", stored.EventSummary);
            Assert.Equal("525cb14a-966f-4760-8909-1a0fa7b39714", Mail(principalId).TemplateId);
        }

        /// <summary>
        /// Each row pairs the final step with the expected tail of the summary plus
        /// CompletedStatus. The Running row uses \d because its active runtime keeps growing while
        /// the test runs. The Failed row still shows Status:Completed, with Failed only in
        /// CompletedStatus.
        /// </summary>
        [Theory]
        [InlineData(Start, @"Status:Created, Id:5e1f SucceededWithoutErrors")]
        [InlineData(Running, @"Status:Started, Runtime:00:00:5\d \(active\), Id:5e1f SucceededWithoutErrors")]
        [InlineData(Failed, @"Status:Completed, Runtime:00:00:50, Id:5e1f Failed")]
        public void SequenceSummaryFollowsItsLastStep(AddSequenceEventType last, string expected)
        {
            Insert(Step(Start, 60));
            // For the Start row only the Start step is stored, so the sequence stays at Created
            // with no runtime.
            if (last != Start)
            {
                Insert(Step(Pending, 50), Step(last, 0));
            }

            var stored = All().Single();
            // Appending "$" makes the pattern match the end of the combined string rather than any
            // substring.
            Assert.Matches(expected + "$", stored.EventSummary + " " + stored.DetailSequenceActivity.CompletedStatus);
        }

        [Fact]
        public void ErrorIsCountedOnItsSequenceAndMailedOnce()
        {
            var principalId = Subscribe();

            // Two errors name the stored sequence and one names an unknown sequence id. The
            // listing still holds one event, and its single related error is expected to count 2
            // occurrences.
            Insert(Step(Start, 60), Error("5e1f-batch"), Error("5e1f-batch"), Error("no-such-seq"));

            Assert.Equal(2, All().Single().DetailSequenceActivity.RelatedErrors.Single().CountOccured);
            var mail = Mail(principalId);
            Assert.Equal("e3e02368-fe36-49e1-8086-65bd78b41b38", mail.TemplateId);
            Assert.Equal("Pump pressure low", mail.MessageParameters["ErrorSummary"]);
            // EventTime is expected in the DateTime.ToString form of the error timestamp.
            Assert.Equal(UnixTimeUtil.UnixTimeStampToDateTime(_now).ToString(), mail.MessageParameters["EventTime"]);
            // The pause gives any second mail time to reach the outbox, so the single-message
            // check can catch a duplicate that Mail, which returns on the first match, would miss.
            Thread.Sleep(200);
            Assert.Single(NotificationOutbox.Sent(), m => m.PrincipalIds.Contains(principalId));
        }

        [Theory]
        [InlineData(EventCategory.Agent, "Agent Cleaned")]
        [InlineData(EventCategory.Calibration, "Calibration Cleaned")]
        public void OtherEventIsStoredWithItsSummary(EventCategory category, string summary)
        {
            // The expected summary is the category name followed by the event value, for example
            // Agent plus Cleaned giving "Agent Cleaned".
            Insert(Other(category, _now, "Cleaned"));

            Assert.Equal(summary, All().Single().EventSummary);
        }

        [Fact]
        public void AgentStartupUpdatesAgentVersion()
        {
            var e = Other(EventCategory.Agent, _now, "Startup");
            e.DetailAgentActivity = new DetailAgentActivity { ActivityType = AgentActivityType.Startup, AgentVersion = "3.2.1" };

            Insert(e);

            // The Startup activity is expected to write its AgentVersion onto the instrument info
            // that IInstrumentRepository returns.
            Assert.Equal("3.2.1", TestHost.Resolve<IInstrumentRepository>().GetInstrumentInfo("ann", _deviceId, 0f, null).Info.AgentVersion);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void OperatorDisplayNameComesFromAmpElseOperatorName(bool known)
        {
            var e = Other(EventCategory.Calibration, _now, "Cleaned");
            // Appending the device id keeps this AMP user apart from the same name registered by
            // other tests.
            e.Operator = "olga" + _deviceId;
            if (known)
            {
                AmpDirectory.AddUser(e.Operator, "p-" + e.Operator, "Olga");
            }

            Insert(e);

            // With no AMP entry, the operator name itself is expected as the display name.
            Assert.Equal(known ? "Olga" : e.Operator, All().Single().OperatorDisplayName);
        }

        [Theory]
        [InlineData("asc", "", null, null, "1,2,3", 3)]
        [InlineData("desc", "", null, null, "3,2,1", 3)]
        [InlineData("desc", "calibration", null, null, "3,1", 2)]
        [InlineData("asc", "", 1, 1, "2", 3)]
        public void EventsAreSortedFilteredPagedAndCounted(string sort, string filter, int? skip, int? limit, string expected, long total)
        {
            // Values 1, 2 and 3 are 3 s, 2 s and 1 s old, so ascending timestamp order reads
            // 1,2,3. The lower-case "calibration" filter keeps 3 and 1. Skip 1 with limit 1 leaves
            // only 2.
            Insert(Other(EventCategory.Calibration, _now - 3000, "1"), Other(EventCategory.Maintenance, _now - 2000, "2"), Other(EventCategory.Calibration, _now - 1000, "3"));

            var page = _events.GetInstrumentEvents("ann", _deviceId, sort, filter, 7, skip, limit);

            Assert.Equal(expected, string.Join(",", page.Events.Select(m => m.EventValue)));
            // The total is counted after filtering but before skip and limit. The paged row still
            // expects 3, while the filtered row expects 2.
            Assert.Equal(total, page.eventsTotalCount);
        }

        [Fact]
        public void EventsCarryTheInstrumentTimeZoneAndAreCountedPerCategory()
        {
            // The instrument info is written straight to the collection so the query can pick up
            // its time zone.
            TestHost.Database.GetCollection<InstrumentInfo>("instrumentInfo").InsertOne(new InstrumentInfo { DeviceId = _deviceId, InstTimeZoneInfo = new InstTimeZoneInfo { Id = "Pacific Standard Time", StandardAbbreviation = "PST" } });

            // 2024-01-01 02:00 UTC is 2023-12-31 18:00 in Pacific Standard Time (UTC−8), so the
            // event day is expected to fall on the previous date.
            Insert(Step(Start, 60), Other(EventCategory.Calibration, new DateTimeOffset(2024, 1, 1, 2, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds(), "1"));

            var page = _events.GetInstrumentEvents("ann", _deviceId, "desc", "calibration", 7);
            Assert.Equal("PST", page.TimeZone.StandardAbbreviation);
            Assert.Equal("20231231", page.Events.Single().EventDay);
            var counts = _events.GetEventsSearchSummary(_deviceId).CategoryCounts;
            // Category counts ignore the query's filter: the sequence still counts once alongside
            // the calibration event.
            Assert.Equal(new[] { 1L, 1L }, new[] { counts[EventCategory.Sequence], counts[EventCategory.Calibration] });
        }

        private void Insert(params AddInstrumentEvent[] events)
        {
            _events.InsertInstEvents(events.ToList(), _deviceId);
        }

        private List<InstrumentEventSM> All()
        {
            // Reads every event for this device in ascending order with an empty filter and no
            // skip or limit.
            return _events.GetInstrumentEvents("ann", _deviceId, "asc", "", 7).Events;
        }

        /// <summary>
        /// Registers an AMP user with principal "p-" plus the user name, enables the almanac state
        /// and adds notify settings. Passing false leaves out the test mail that AddNotifySettings
        /// sends for true, which the single-mail assertion in
        /// ErrorIsCountedOnItsSequenceAndMailedOnce relies on.
        /// </summary>
        private string Subscribe()
        {
            var user = "ev" + _deviceId;
            AmpDirectory.AddUser(user, "p-" + user, "Eve");
            TestHost.Resolve<IInstrumentRepository>().UpdateAlmanacState(_deviceId, true);
            TestHost.Resolve<INotifyRepository>().AddNotifySettings(_deviceId, user, false);
            return "p-" + user;
        }

        private static SentNotification Mail(string principalId)
        {
            // The assert fails the test as soon as WaitFor gives up, instead of throwing later
            // from First.
            Assert.True(TestHost.WaitFor(() => NotificationOutbox.Sent().Any(m => m.PrincipalIds.Contains(principalId))));
            return NotificationOutbox.Sent().First(m => m.PrincipalIds.Contains(principalId));
        }

        private AddInstrumentEvent Step(AddSequenceEventType type, int secondsAgo)
        {
            var step = Other(EventCategory.Sequence, _now - secondsAgo * 1000, "Sequence");
            // Every step uses sequence id "5e1f-batch", so steps from one test fold into one
            // sequence event. Only Completed reports completed samples.
            step.DetailSequence = new SequenceEventDetail { AddSequenceEventType = type, SequenceId = "5e1f-batch", SequenceName = "Batch 7", SampleCountTotal = 2, SampleCountCompleted = type == Completed ? 2 : 0 };
            return step;
        }

        private AddInstrumentEvent Error(string sequenceId)
        {
            var error = Other(EventCategory.Error, _now, "Error");
            error.DetailError = new DetailErrorEvent { SequenceId = sequenceId, SequenceName = "Batch 7", ErrorSummary = "Pump pressure low", ErrorTimestamp = _now };
            return error;
        }

        /// <summary>
        /// Fills both the calibration and maintenance details with the value, so one factory serves
        /// any category.
        /// </summary>
        private static AddInstrumentEvent Other(EventCategory category, long timestamp, string value)
        {
            return new AddInstrumentEvent
            {
                EventValue = value, Operator = "ann", EventCategory = category, EventTimestamp = timestamp,
                DetailCalibration = new CalibrationDetail { Description = value },
                DetailMaintenance = new MaintenanceDetail { Description = value }
            };
        }
    }
}
