using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Brimerel.ICSCommon.Dal.MongoDal;
using Brimerel.ICSCommon.Logic.Repository;
using Brimerel.ICSCommon.Logic.Startup;
using Brimerel.ICSCommon.Model.Basic;
using Brimerel.ICSCommon.Model.Inst;
using Brimerel.ICSCommon.Util.Utility;
using MongoDB.Driver;
using MongoStandIn;
using TFC.SDK.AMP;
using TFC.SDK.NM;

// The host's part: the store, the users, the container and the start-up check; then one round
// of an agent's reports and a dashboard's reads.
var settings = AppConfigValues.Instance;
// The port comes from the same connection string the DALs use, so their collections land in this
// server; the using statement stops it when the program ends.
using var mongo = MongoStandInServer.Start(new MongoUrl(settings.MongoConnectionString).Server.Port);
// AppSettingsDynamicDal.Get returns the first document of this collection, so this single document
// supplies the system account's principal id and user name.
new MongoClient(settings.MongoConnectionString).GetDatabase(settings.MongoDatabaseName).GetCollection<AppSettingsDynamic>("appSettings")
    .InsertOne(new AppSettingsDynamic { ServiceBundle = new ServiceBundleSettings { SystemAccountPrincipalId = "p-system", SystemAccountUserName = "system@brimerel.com" } });
// The system user's principal id matches the one seeded in the settings above; the second user is
// the operator and subscriber used below.
AmpDirectory.AddUser("system@brimerel.com", "p-system", "Service Bundle Account");
AmpDirectory.AddUser("ann@lab.com", "p-ann", "Ann Analyst");

var builder = new ContainerBuilder();
LogicContainerHelper.Register(builder);
using var container = builder.Build();
// Runs after Build, so the check resolves its services from the finished container through the
// Microsoft DI abstraction.
SproxChecker.WarnIfUnableToReachTfcSproxR(new AutofacServiceProvider(container));

const string deviceId = "42";
var instruments = container.Resolve<IInstrumentRepository>();
var events = container.Resolve<IInstrumentEventsRepository>();
instruments.UpdateAlmanacState(deviceId, true);
container.Resolve<INotifyRepository>().AddNotifySettings(deviceId, "ann@lab.com", false);
instruments.UpdateState(deviceId, new UpdateInstrumentState
{
    ActiveUser = "ann@lab.com",
    ActiveUserPrincipalId = "p-ann",
    RunManagerStatus = new RunManagerStatus { Status = "Running", RunStateDisplay = "Running", StatusSummary = RunStateSummary.Running },
    RTUpdate = new RealTimeUpdate
    {
        RealTimeChroData = new RealTimeChroData { State = "Acquiring", ChroPlotData = new ChroPlotData { Title = "run1.raw" } },
        RTAddPoints = new RealTimeAddPoints { AdditionalPoints = new List<ChroPlotPoint> { new ChroPlotPoint { Time = 0.1, Intensity = 500 }, new ChroPlotPoint { Time = 0.2, Intensity = 900 } }, FileEndTime = 0.2f, MaxIntensity = 900 }
    }
});

var now = UnixTimeUtil.UnixTimeNow();
// Builds one sequence event per type; LocalId differs per type, and SampleCountCompleted is 2 only
// for Completed, so the batch reads 2 of 2 done only at the end.
AddInstrumentEvent Sequence(AddSequenceEventType type, long timestamp) => new AddInstrumentEvent
{
    LocalId = "seq-" + type, EventValue = "Sequence " + type, Operator = "ann@lab.com", EventCategory = EventCategory.Sequence, EventTimestamp = timestamp,
    DetailSequence = new SequenceEventDetail { AddSequenceEventType = type, SequenceId = "5e1f-batch", SequenceName = "Batch 7", SampleCountTotal = 2, SampleCountCompleted = type == AddSequenceEventType.Completed ? 2 : 0 }
};
// The timestamps are spaced at now−60000, now−50000 and now, so their order by EventTimestamp is
// fixed: Start, Pending, Completed.
events.InsertInstEvents(new List<AddInstrumentEvent> { Sequence(AddSequenceEventType.Start, now - 60000), Sequence(AddSequenceEventType.Pending, now - 50000), Sequence(AddSequenceEventType.Completed, now) }, deviceId);

// 0f and null act as the client's last retention time and last raw file, meaning the client has
// seen no points yet.
var info = instruments.GetInstrumentInfo("ann@lab.com", deviceId, 0f, null);
Console.WriteLine($"Instrument {info.Info.DeviceId}: {info.Info.StatusSummaryDisplay} ({info.Info.StatusSummaryColor}), operator {info.Info.ActiveUser}, {info.RealTimeChroData.Points.Count} real-time points of {info.RealTimeChroData.RawFileName}");
// An empty filter matches every event category, and "desc" lists the newest first.
foreach (var e in events.GetInstrumentEvents("ann@lab.com", deviceId, "desc", "", 7).Events)
{
    Console.WriteLine($"Event {e.EventCategory}: {e.EventSummary} by {e.OperatorDisplayName}");
}

// Waits at most 100 × 50 ms, about 5 seconds, and stops as soon as the outbox holds a sent
// message.
for (var i = 0; i < 100 && !NotificationOutbox.Sent().Any(); i++)
{
    Thread.Sleep(50);
}

var mail = NotificationOutbox.Sent().FirstOrDefault();
Console.WriteLine(mail == null ? "No notification was sent" : $"Sequence e-mail to {string.Join(", ", mail.PrincipalIds)}: {mail.MessageParameters["SequenceName"]} {mail.MessageParameters["Status"]}");
Thread.Sleep(200);
