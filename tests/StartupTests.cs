/*
 * Checks the startup wiring: every service registered in the TestHost container resolves, the
 * startup check logs a single line per outcome, the settings manager caches its one read and
 * throws when nothing is stored, AsyncUtil runs work off the calling thread and logs its failure,
 * a Hangfire fire-and-forget job runs, and the job logger keeps a job id per resolved instance.
 * The container and database are shared by all tests, so tests that write data key it with a fresh
 * device id. SettingsDal and RecordingLogger replace the database and the logger where a test
 * needs to control or read them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Brimerel.ICSCommon.Dal.MongoDal;
using Brimerel.ICSCommon.Logic.Repository;
using Brimerel.ICSCommon.Logic.Scheduler;
using Brimerel.ICSCommon.Logic.Startup;
using Brimerel.ICSCommon.Logic.Util;
using Brimerel.ICSCommon.Util.Logging;
using Hangfire;
using MongoDB.Driver;
using TFC.SDK.AMP;
using Xunit;

namespace Brimerel.ICSCommon.Logic.Tests
{
    public class StartupTests
    {
        [Fact]
        public void ContainerResolvesEveryRegisteredService()
        {
            // Reading Container builds it on first use, which starts the database server and
            // points the connection string at it.
            var container = TestHost.Container;
            // One registration can expose several services, so SelectMany flattens them and each
            // one is resolved on its own.
            foreach (var service in container.ComponentRegistry.Registrations.SelectMany(r => r.Services))
            {
                Assert.NotNull(container.ResolveService(service));
            }
        }

        [Fact]
        public void StartupCheckVerifiesTheStoredSystemAccount()
        {
            // The fresh device id keeps this principal distinct from those of other tests in the
            // shared directory and database.
            var principalId = "p-sys-" + TestHost.NewDeviceId();
            AmpDirectory.AddUser(principalId, principalId, "System");
            TestHost.Database.GetCollection<AppSettingsDynamic>("appSettings").InsertOne(new AppSettingsDynamic
            {
                ServiceBundle = new ServiceBundleSettings { SystemAccountPrincipalId = principalId }
            });
            var logger = new RecordingLogger();

            new SproxChecker().WarnIfUnableToReachTfcSproxR(TestHost.Resolve<ITFCSDKFactory>(), logger, TestHost.Resolve<IAppSettingsDynamicManager>());

            // "Info||" is RecordingLogger's format with an empty user name, and the array must
            // match exactly, so any extra Info or Error line fails the test.
            Assert.Equal(new[] { "Info||STARTUP Verified connection to database and SPROX, and retrieved appsettings" }, logger.Lines);
        }

        /// <summary>
        /// Each case leaves out one piece: the whole service bundle, then the principal id, then a
        /// principal that is not added to AmpDirectory in this test.
        /// </summary>
        [Theory]
        [InlineData(false, null, "unable to retrieve 'appSettings' collection in database")]
        [InlineData(true, null, "unable to retrieve PrincipalId from appsettings.servicebundle")]
        [InlineData(true, "p-nobody", "Failed to verify service bundle upload system TFC account: 'nobody'.")]
        public void StartupCheckLogsWhatIsMissing(bool hasBundle, string principalId, string expected)
        {
            var bundle = new ServiceBundleSettings { SystemAccountPrincipalId = principalId, SystemAccountUserName = "nobody" };
            var settings = new AppSettingsDynamic { ServiceBundle = hasBundle ? bundle : null };
            var logger = new RecordingLogger();

            // A manager over SettingsDal takes the settings from memory rather than from the
            // database.
            new SproxChecker().WarnIfUnableToReachTfcSproxR(TestHost.Resolve<ITFCSDKFactory>(), logger, new AppSettingsDynamicManager(new SettingsDal { Value = settings }));

            // The exception text after the last bar can vary, so only the fragment is checked.
            Assert.StartsWith("Error||", Assert.Single(logger.Lines));
            Assert.Contains(expected, logger.Lines.Single());
        }

        [Fact]
        public void SettingsAreReadOnce()
        {
            var dal = new SettingsDal { Value = new AppSettingsDynamic() };
            var manager = new AppSettingsDynamicManager(dal);

            Assert.Same(manager.GetSettings(), manager.GetSettings());
            Assert.Equal(1, dal.Calls);
        }

        [Fact]
        public void SettingsThrowWhenTheCollectionIsEmpty()
        {
            // Assert.Throws requires exactly Exception, not a subclass; SettingsDal.Value is null
            // here.
            var ex = Assert.Throws<Exception>(() => new AppSettingsDynamicManager(new SettingsDal()).GetSettings());
            Assert.Contains("'appSettings'", ex.Message);
        }

        [Fact]
        public void ExecuteAsyncRunsInTheBackgroundAndLogsErrors()
        {
            var gate = new ManualResetEventSlim();
            var logger = new RecordingLogger();

            // If ExecuteAsync ran the delegate before returning, gate.Set would not have run yet,
            // Wait would time out after 5 s and the message would be "blocked"; "late" shows the
            // work ran in the background.
            AsyncUtil.ExecuteAsync(() => throw new InvalidOperationException(gate.Wait(5000) ? "late" : "blocked"), logger, "ann", "send mail");
            gate.Set();

            Assert.True(TestHost.WaitFor(() => logger.Lines.Count == 1));
            // The message is "Error during ExecuteAsync. {description}. {exception message}", here
            // "send mail" and "late".
            Assert.Equal("Error|ann|Error during ExecuteAsync. send mail. late|late", logger.Lines.Single());
        }

        [Fact]
        public async Task FireAndForgetJobRuns()
        {
            var id = TestHost.NewDeviceId();
            // In-memory storage is set on the global Hangfire configuration, and the server
            // started below works the queue until it is disposed.
            GlobalConfiguration.Configuration.UseInMemoryStorage();
            using (new BackgroundJobServer())
            {
                await new JobRequest().CreateFireandForgetJob<JobTarget>(t => t.Run(id));

                Assert.True(TestHost.WaitFor(() => JobTarget.Ran.Contains(id)));
            }
        }

        [Fact]
        public void JobLoggerKeepsOneJobIdPerLogger()
        {
            var jobName = "job-" + TestHost.NewDeviceId();
            var first = TestHost.Resolve<IJobLogger>();
            first.Log(jobName, JobLogLevel.Info, "started");
            first.LogDone(jobName, 3, 5, 2);
            TestHost.Resolve<IJobLogger>().Log(jobName, JobLogLevel.Info, "started");

            var entries = TestHost.Database.GetCollection<JobLogEntry>("jobLog").Find(e => e.JobName == jobName).ToList();

            Assert.Equal(3, entries.Count);
            // Two ids across three entries: the first logger reuses one id for its start and done
            // entries, and the second resolved logger gets another.
            Assert.Equal(2, entries.Select(e => e.JobId).Distinct().Count());
            Assert.Equal(entries[0].JobId, entries[1].JobId);
            // LogDone(jobName, 3, 5, 2) gives affected 3, total 5 and 2 seconds elapsed; the
            // indexes assume the entries come back in the order they were written.
            Assert.Equal("done. records affected:3 of 5, elasped:2 seconds", entries[1].Message);
        }

        private class SettingsDal : IAppSettingsDynamicDal
        {
            public AppSettingsDynamic Value;
            public int Calls;

            public AppSettingsDynamic Get()
            {
                Calls++;
                return Value;
            }
        }

        /// <summary>
        /// Hangfire runs Run on an instance it creates itself, so the result is kept in a static
        /// thread-safe bag that the test can read.
        /// </summary>
        public class JobTarget
        {
            public static readonly ConcurrentBag<string> Ran = new ConcurrentBag<string>();

            public void Run(string id)
            {
                Ran.Add(id);
            }
        }

        /// <summary>
        /// Only Error and Info are recorded; the queue is concurrent because ExecuteAsync logs from
        /// another thread.
        /// </summary>
        private class RecordingLogger : IAppLogger
        {
            public readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();

            public string Error(string userName, string message, Exception exception = null)
            {
                // A null exception leaves the last field empty, giving a trailing bar.
                Lines.Enqueue($"Error|{userName}|{message}|{exception?.Message}");
                return message;
            }

            public void Warning(string userName, string message, Exception exception = null)
            {
            }

            public void Info(string userName, string message)
            {
                Lines.Enqueue($"Info|{userName}|{message}");
            }

            public void LogMM(string userName, string deviceId, string eventName, Dictionary<string, string> properties)
            {
            }
        }
    }
}
