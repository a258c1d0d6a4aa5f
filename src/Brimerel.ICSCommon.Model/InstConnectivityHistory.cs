using System;
using System.Collections.Generic;

namespace Brimerel.ICSCommon.Model
{
    /// <summary>
    /// The 10-minute segments of one day in which an instrument reached the cloud.
    /// </summary>
    public class InstConnectivityHistory
    {
        public string DeviceId { get; set; }
        public DateTime Date { get; set; }
        public List<string> Date10MinSegmentList { get; set; }
    }
}
