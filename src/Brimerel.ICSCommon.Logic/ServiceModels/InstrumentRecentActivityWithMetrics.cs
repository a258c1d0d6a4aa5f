/*
 * Pairs an instrument's recent activity with the time taken to build it, as a total and for the
 * database query alone.
 */
using Brimerel.ICSCommon.Model.Inst;

namespace Brimerel.Adapt.Logic.ServiceModels
{
    public class InstrumentRecentActivityWithMetrics
    {
        public InstrumentRecentActivity InstrumentRecentActivity { get; set; }
        public InstrumentRecentActivityMetrics Metrics { get; set; }
    }

    public class InstrumentRecentActivityMetrics
    {
        public double Elapsed_Total { get; set; }
        public double Elapsed_DBQuery { get; set; }
    }
}
