/*
 * Tests that two connectivity updates in one ten-minute segment store one history document with
 * one segment.
 */
using System;
using System.Threading;
using Brimerel.ICSCommon.Logic.Repository;
using Brimerel.ICSCommon.Model;
using MongoDB.Driver;
using Xunit;

namespace Brimerel.ICSCommon.Logic.Tests
{
    public class ReportRepositoryTests
    {
        [Fact]
        public void UpdateCloudConnectivity_TwiceInOneSegment_StoresOneSegment()
        {
            var deviceId = TestHost.NewDeviceId();
            var reports = TestHost.Resolve<IReportRepository>();
            // Waiting out the last two seconds of a minute keeps both calls, and the date check,
            // on the same side of any segment or day boundary.
            while (DateTime.UtcNow.Second >= 58)
            {
                Thread.Sleep(100);
            }

            reports.UpdateCloudConnectivity(deviceId);
            reports.UpdateCloudConnectivity(deviceId);

            var history = Assert.Single(TestHost.Database.GetCollection<InstConnectivityHistory>("instConnectivityHistory").Find(m => m.DeviceId == deviceId).ToList());
            Assert.Equal(DateTime.UtcNow.Date, history.Date);
            Assert.Single(history.Date10MinSegmentList);
        }
    }
}
