/*
 * Tests IInstrumentRepository, which stores agent state updates per device and turns them into
 * instrument info for clients. The tests cover status text and colour, data freshness,
 * disconnects, real-time plot points, instrument lists from ICON and DeviceConnect, pending agent
 * commands, configured instruments, the almanac flag and EULA acceptance. Each test works on a
 * fresh device id. Most call UpdateAlmanacState first, because a disabled almanac overrides every
 * other status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.Adapt.Logic.ServiceModels;
using Brimerel.ICSCommon.Logic.Repository;
using Brimerel.ICSCommon.Model.Inst;
using Brimerel.PlatformServicesSDK.DeviceConnectApi;
using Brimerel.PlatformServicesSDK.IconApi;
using MongoDB.Driver;
using Xunit;

namespace Brimerel.ICSCommon.Logic.Tests
{
    public class InstrumentRepositoryTests
    {
        private const string User = "ann@lab.com";
        private readonly IInstrumentRepository _repo = TestHost.Resolve<IInstrumentRepository>();

        /// <summary>
        /// Builds a state update for the given run summary. With no times there is no real-time
        /// update. With times, each becomes a plot point titled run1.raw, and FileEndTime is the
        /// last time as a float.
        /// </summary>
        private static UpdateInstrumentState State(RunStateSummary summary, params double[] times)
        {
            return new UpdateInstrumentState
            {
                ActiveUser = User,
                RunManagerStatus = new RunManagerStatus { StatusSummary = summary },
                RTUpdate = times.Length == 0 ? null : new RealTimeUpdate
                {
                    RealTimeChroData = new RealTimeChroData { ChroPlotData = new ChroPlotData { Title = "run1.raw" } },
                    RTAddPoints = new RealTimeAddPoints { AdditionalPoints = times.Select(t => new ChroPlotPoint { Time = t }).ToList(), FileEndTime = (float)times.Last() }
                }
            };
        }

        [Fact]
        public void GetInstrumentInfo_GivesDetailsStatusAndRealTimePointsAfterTheClientsLastRetentionTime()
        {
            var deviceId = TestHost.NewDeviceId();
            // With the almanac state left unset or false, the status would read DISABLED instead
            // of RUNNING.
            _repo.UpdateAlmanacState(deviceId, true);
            _repo.UpdateState(deviceId, State(RunStateSummary.Running, 0.1, 0.2, 0.3));

            // 0.15 is the client's last retention time. Only stored points after it, 0.2 and 0.3,
            // are expected back for the raw file run1.raw.
            var info = _repo.GetInstrumentInfo(User, deviceId, 0.15f, "run1.raw");

            Assert.Equal("ann@lab.com", info.Info.ActiveUser);
            Assert.Equal("RUNNING", info.Info.StatusSummaryDisplay);
            Assert.Equal("GREEN", info.Info.StatusSummaryColor);
            Assert.Equal(DataFreshness.Fresh, info.Info.DataFreshness);
            Assert.Equal(new[] { 0.2, 0.3 }, info.RealTimeChroData.Points.Select(m => m.Time));
            // A device that never sent state gives null rather than an empty result.
            Assert.Null(_repo.GetInstrumentInfo(User, TestHost.NewDeviceId(), 0f, null));
        }

        /// <summary>
        /// Rows read: run summary, a device error, an empty configured-instrument list, the almanac
        /// flag, then the expected text and colour. A device error turns Ready into ERROR, no
        /// configured instrument turns it into NO INSTRUMENT, and a disabled almanac overrides even
        /// Running.
        /// </summary>
        [Theory]
        [InlineData(RunStateSummary.Paused, false, false, true, "PAUSED", "YELLOW")]
        [InlineData(RunStateSummary.Error, false, false, true, "ERROR", "RED")]
        [InlineData(RunStateSummary.Ready, false, false, true, "READY", "BLUE")]
        [InlineData(RunStateSummary.Ready, true, false, true, "ERROR", "RED")]
        [InlineData(RunStateSummary.Ready, false, true, true, "NO INSTRUMENT", "GRAY")]
        [InlineData(RunStateSummary.Running, false, false, false, "DISABLED", "GRAY")]
        public void GetInstrumentInfo_StatusAndColour(RunStateSummary summary, bool deviceError, bool noInstrument, bool almanac, string display, string colour)
        {
            var deviceId = TestHost.NewDeviceId();
            _repo.UpdateAlmanacState(deviceId, almanac);
            if (noInstrument)
            {
                // An empty configured list is what the NO INSTRUMENT row relies on.
                _repo.UpdateConfiguredInstruments(deviceId, new UpdateInstConfiguredRequest { Configured = new List<InstConfigured>() });
            }

            var state = State(summary);
            state.DeviceStatuses = new List<DeviceStatusData> { new DeviceStatusData { IsError = deviceError } };
            _repo.UpdateState(deviceId, state);

            var info = _repo.GetInstrumentInfo(User, deviceId, 0f, null).Info;

            Assert.Equal(display, info.StatusSummaryDisplay);
            Assert.Equal(colour, info.StatusSummaryColor);
        }

        [Fact]
        public void UpdateStateOnDisconnect_ThenStale_IsOfflineWithoutRunStateOrRealTimeData()
        {
            var deviceId = TestHost.NewDeviceId();
            var lastUpdated = new DateTime(2025, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            _repo.UpdateAlmanacState(deviceId, true);
            _repo.UpdateState(deviceId, State(RunStateSummary.Running, 0.1));
            // After the disconnect, the last-updated time is pushed back to a fixed past date so
            // the stored data reads as very stale.
            _repo.UpdateStateOnDisconnect(deviceId);
            TestHost.Database.GetCollection<InstrumentInfo>("instrumentInfo").UpdateOne(m => m.DeviceId == deviceId, Builders<InstrumentInfo>.Update.Set(m => m.InstrumentStatusLastUpdated, lastUpdated));

            var info = _repo.GetInstrumentInfo(User, deviceId, 0f, null);

            Assert.Equal("OFFLINE", info.Info.StatusSummaryDisplay);
            Assert.Equal("GRAY", info.Info.StatusSummaryColor);
            Assert.Equal(DataFreshness.VeryStale, info.Info.DataFreshness);
            Assert.Null(info.Info.ActiveUser);
            Assert.Null(info.RealTimeChroData);
            // The reported time is the stored time plus five minutes: 2025-01-01 00:00 is expected
            // back as 00:05.
            Assert.Equal(lastUpdated.AddMinutes(5), info.Info.InstrumentStatusLastUpdated);
        }

        [Fact]
        public void GetInstrumentListFromIcon_GivesTheUsersNamedMassSpecsWithStoredInfo()
        {
            // The three instruments are a named mass spec, an unnamed mass spec and a named LC.
            // Only the first is expected in the user's list.
            var ids = new[] { TestHost.NewDeviceId(), TestHost.NewDeviceId(), TestHost.NewDeviceId() };
            var user = "icon" + ids[0] + "@lab.com";
            // Device ids from NewDeviceId parse as integers, which the ICON directory uses as
            // instrument ids.
            IconDirectory.AddInstrument(int.Parse(ids[0]), "MASS_SPEC", "Orbitrap");
            IconDirectory.AddInstrument(int.Parse(ids[1]), "MASS_SPEC", null);
            IconDirectory.AddInstrument(int.Parse(ids[2]), "LC", "Pump");
            foreach (var id in ids)
            {
                IconDirectory.AddUser(int.Parse(id), user, "USER");
                // Every device gets stored state, so the only thing that removes the other two
                // from the result is their ICON entry.
                _repo.UpdateState(id, State(RunStateSummary.Ready));
            }

            var list = _repo.GetInstrumentListFromIcon(user, "p-" + user);

            Assert.Equal(ids[0], Assert.Single(list.Instruments).Info.instrumentId);
        }

        [Fact]
        public void GetInstrumentListFromDc_GivesTheUsersNamedDevicesWithStoredInfo()
        {
            var ids = new[] { TestHost.NewDeviceId(), TestHost.NewDeviceId() };
            var user = "dc" + ids[0] + "@lab.com";
            DeviceDirectory.AddDevice(user, ids[0], "Orbitrap");
            // The second device has no name and is expected to be left out.
            DeviceDirectory.AddDevice(user, ids[1], null);
            _repo.UpdateState(ids[0], State(RunStateSummary.Ready));
            _repo.UpdateState(ids[1], State(RunStateSummary.Ready));

            var list = _repo.GetInstrumentListFromDc(user, "p-" + user);

            Assert.Equal(ids[0], Assert.Single(list.Instruments).Info.instrumentId);
        }

        [Fact]
        public void GetInstrumentLists_UnknownUser_GiveNull()
        {
            // An unknown user gives null, not an empty list, from both sources.
            Assert.Null(_repo.GetInstrumentListFromIcon("nobody@lab.com", "p-none"));
            Assert.Null(_repo.GetInstrumentListFromDc("nobody@lab.com", "p-none"));
        }

        [Fact]
        public void UpdateState_StoresStateAndReturnsTheAgentsUnseenCommands()
        {
            var deviceId = TestHost.NewDeviceId();
            var commands = TestHost.Resolve<IInstrumentCommandRepository>();
            // Two test commands are queued. The update reports the first as seen by the agent, so
            // only the second should come back in the response.
            var seen = commands.RequestTestCommand(deviceId, "ann@lab.com", "p-ann").NewCommandId;
            var unseen = commands.RequestTestCommand(deviceId, "ann@lab.com", "p-ann").NewCommandId;
            var state = State(RunStateSummary.Paused);
            state.LastCommandSeenByAgent = seen;

            var response = _repo.UpdateState(deviceId, state);

            Assert.Equal(unseen, Assert.Single(response.InstCommandMessages).Id.MessageId);
            Assert.Equal("ann@lab.com", _repo.GetInstrumentInfo(User, deviceId, 0f, null).Info.ActiveUser);
        }

        [Fact]
        public void UpdateState_AppendsPushedPointsToAPlotAndReplacesAWholePlot()
        {
            var deviceId = TestHost.NewDeviceId();
            _repo.UpdateState(deviceId, State(RunStateSummary.Running, 0.1, 0.2));
            // A second push of points is expected to append to the plot from the first push, not
            // replace it.
            _repo.UpdateState(deviceId, State(RunStateSummary.Running, 0.3));
            var pushed = _repo.GetInstrumentInfo(User, deviceId, 0f, null).RealTimeChroData;
            var whole = new RealTimeChroData { ChroPlotData = new ChroPlotData { Title = "run2.raw", Points = new List<ChroPlotPoint> { new ChroPlotPoint { Time = 0.5 } } } };
            // A RealTimeChroData with a complete plot replaces the stored points and sets
            // RawFileName from the plot title.
            _repo.UpdateState(deviceId, new UpdateInstrumentState { RTUpdate = new RealTimeUpdate { RealTimeChroData = whole } });
            var replaced = _repo.GetInstrumentInfo(User, deviceId, 0f, null).RealTimeChroData;

            Assert.Equal(new[] { 0.1, 0.2, 0.3 }, pushed.Points.Select(m => m.Time));
            // FileEndTime comes from the last push, which State sets to its last time, 0.3.
            Assert.Equal(0.3f, pushed.FileEndTime);
            Assert.Equal("run2.raw", replaced.RawFileName);
            Assert.Equal(0.5, Assert.Single(replaced.Points).Time);
        }

        [Theory]
        [InlineData("MS", "MS-9")]
        [InlineData("GC", null)]
        public void UpdateConfiguredInstruments_IsReadBackWithTheMassSpecSerialNumber(string type, string serial)
        {
            var deviceId = TestHost.NewDeviceId();
            // Both configured instruments are read back in order. A serial number is expected only
            // when the second entry's type is "MS".
            var configured = new List<InstConfigured> { new InstConfigured { InstrumentType = "LC", SerialNumber = "LC-7" }, new InstConfigured { InstrumentType = type, SerialNumber = "MS-9" } };

            _repo.UpdateConfiguredInstruments(deviceId, new UpdateInstConfiguredRequest { Configured = configured });

            Assert.Equal(new[] { "LC-7", "MS-9" }, _repo.GetConfiguredInstruments(deviceId).Instruments.Select(m => m.SerialNumber));
            Assert.Equal(serial, _repo.GetInsturmentSerialNumber(deviceId));
        }

        [Fact]
        public void AlmanacStateAndEulaAcceptance_AreStored()
        {
            var deviceId = TestHost.NewDeviceId();
            _repo.UpdateAlmanacState(deviceId, true);
            Assert.True(_repo.GetAlmanacState(deviceId));
            _repo.UpdateAlmanacState(deviceId, false);
            Assert.False(_repo.GetAlmanacState(deviceId));

            // The EULA acceptance is read back from the instrumentInfo document for this device.
            _repo.InsertEulaAcceptance(deviceId, "Ann", "ann@lab.com");

            var eula = TestHost.Database.GetCollection<InstrumentInfo>("instrumentInfo").Find(m => m.DeviceId == deviceId).Single().EulaAcceptance;
            Assert.Equal("ann@lab.com", eula.EmailId);
        }
    }
}
