using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.ICSCommon.Logic.Repository;
using Brimerel.ICSCommon.Model.Inst;
using MongoDB.Driver;
using Xunit;

namespace Brimerel.ICSCommon.Logic.Tests
{
    public class IconDashboardRepositoryTests
    {
        private readonly IIconDashboardRepository _dashboard = TestHost.Resolve<IIconDashboardRepository>();

        /// <summary>
        /// The given times become the chromatogram point times, in the given order.
        /// </summary>
        private static string Report(RuntimeEstimate estimate, params double[] times)
        {
            var deviceId = TestHost.NewDeviceId();
            TestHost.Resolve<IInstrumentRepository>().UpdateState(deviceId, new UpdateInstrumentState
            {
                ActiveUser = "bob@lab.com",
                RunManagerStatus = new RunManagerStatus { StatusSummary = RunStateSummary.Running },
                AcqQueue = new AcqQueue { Queue_SamplesCompleted = 1, Queue_SamplesTotal = 3, Queue_SequencesTotal = 1, Sequences = new List<AcqQueueSequence> { new AcqQueueSequence { Samples = new List<string> { "s1", "s2", "s3" } } } },
                RuntimeEstimate = estimate,
                RTUpdate = new RealTimeUpdate { RealTimeChroData = new RealTimeChroData { ChroPlotData = new ChroPlotData { Title = "run1.raw", Points = times.Select(t => new ChroPlotPoint { Time = t }).ToList() } } }
            });
            return deviceId;
        }

        [Fact]
        public void GetInstrumentDetailForIconDashboard_GivesQueueOperatorAndStatus()
        {
            // One completed sample of three is expected to read "2/3", the sample now running,
            // while the single sequence reads "1/1"; a Running summary maps to RUNNING in GREEN.
            var info = _dashboard.GetInstrumentDetailForIconDashboard("bob@lab.com", Report(null));

            Assert.Equal("2/3", info.currentSampleQueue);
            Assert.Equal("1/1", info.currentSequenceQueue);
            Assert.Equal("bob@lab.com", info.currentOperator);
            Assert.Equal("RUNNING", info.processStatus);
            Assert.Equal("GREEN", info.processStatusColor);
        }

        /// <summary>
        /// RemainingExpectedDuration 2.5 times 60 gives the expected 150. Approximate appends "
        /// ~remaining" to the sequence queue, while NoDuration gives 0 and a queue text saying
        /// there is no estimate.
        /// </summary>
        [Theory]
        [InlineData(RunTimeEstimateConfidence.Approximate, "1/1 ~remaining", 150L)]
        [InlineData(RunTimeEstimateConfidence.NoDuration, "1/1(no remaining estimate)", 0L)]
        public void GetInstrumentDetailForIconDashboard_TimeRemaining(RunTimeEstimateConfidence confidence, string sequenceQueue, long remaining)
        {
            var deviceId = Report(new RuntimeEstimate { Confidence = confidence, RemainingExpectedDuration = 2.5, ExpectedDuration = 10 });

            var info = _dashboard.GetInstrumentDetailForIconDashboard("bob@lab.com", deviceId);

            Assert.Equal(sequenceQueue, info.currentSequenceQueue);
            Assert.Equal(remaining, info.processTimeRemaining);
        }

        [Fact]
        public void GetInstrumentDetailForIconDashboard_TimeRemainingWithoutRunState()
        {
            // Only a runtime estimate is written here: there is no run status, queue or operator,
            // and Confidence is left at its default.
            var deviceId = TestHost.NewDeviceId();
            TestHost.Resolve<IInstrumentRepository>().UpdateState(deviceId, new UpdateInstrumentState { RuntimeEstimate = new RuntimeEstimate { RemainingExpectedDuration = 2.5, ExpectedDuration = 10 } });

            var info = _dashboard.GetInstrumentDetailForIconDashboard("bob@lab.com", deviceId);

            // The remaining time is still worked out without a run state, while the status falls
            // back to UNSPECIFIED.
            Assert.Equal(150L, info.processTimeRemaining);
            Assert.Equal("UNSPECIFIED", info.processStatus);
        }

        [Fact]
        public void GetInstrumentDetailForIconDashboard_Stale_ShowsHowLongAgoInsteadOfOperatorAndQueue()
        {
            var deviceId = Report(null);
            // UpdateOne has no upsert here, so it only works because Report() already created the
            // instrumentInfo document; moving the last-update time three hours back makes the
            // device stale.
            TestHost.Database.GetCollection<InstrumentInfo>("instrumentInfo").UpdateOne(m => m.DeviceId == deviceId, Builders<InstrumentInfo>.Update.Set(m => m.InstrumentStatusLastUpdated, DateTime.UtcNow.AddHours(-3)));

            var info = _dashboard.GetInstrumentDetailForIconDashboard("bob@lab.com", deviceId);

            Assert.True(info.IsStale);
            // A stale device shows the age of its last update where the operator would be, and no
            // sample queue.
            Assert.Equal("3 hours ago", info.currentOperator);
            Assert.Null(info.currentSampleQueue);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void GetRealtimeChro_GivesThePointsAfterTheClientsLastRetentionTime(bool v2)
        {
            // With times 0.1, 0.2 and 0.3 and a client last retention time of 0.15, only 0.2 and
            // 0.3 are expected back, as floats, from both the first call and the v2 call.
            var deviceId = Report(null, 0.1, 0.2, 0.3);

            var chro = v2 ? _dashboard.GetRealtimeChrov2(deviceId, 0.15f, "run1.raw") : _dashboard.GetRealtimeChro(deviceId, 0.15f, "run1.raw");

            Assert.Equal("run1.raw", chro.RawFileTitle);
            Assert.Equal(new[] { 0.2f, 0.3f }, chro.Times);
        }

        [Theory]
        [InlineData(null, 2)]
        [InlineData("other.raw", 3)]
        public void GetRealtimeChro_FiltersUnlessTheClientShowsAnotherFile(string lastRawFile, int count)
        {
            // A null last file still filters, giving 2 of 3 points; a file name other than
            // run1.raw means the client shows another file, so all 3 come back.
            var chro = _dashboard.GetRealtimeChro(Report(null, 0.1, 0.2, 0.3), 0.15f, lastRawFile);

            Assert.Equal(count, chro.Times.Count);
        }

        [Fact]
        public void GetRealtimeChro_KeepsTheLast10000Points()
        {
            // Times run from 0 to 10004 with retention 0: whether or not time 0 passes the filter,
            // keeping the last 10000 leaves 5 as the first time.
            var deviceId = Report(null, Enumerable.Range(0, 10005).Select(i => (double)i).ToArray());

            var chro = _dashboard.GetRealtimeChro(deviceId, 0f);

            Assert.Equal(10000, chro.Times.Count);
            Assert.Equal(5f, chro.Times[0]);
        }
    }
}
