/*
 * Logging for scheduled jobs: individual messages with a level and an optional data id, and a
 * completion summary of counts and elapsed seconds.
 */
using Brimerel.ICSCommon.Dal.MongoDal;

namespace Brimerel.ICSCommon.Logic.Util
{
    /// <summary>
    /// Scheduled job logging.
    /// </summary>
    public interface IJobLogger
    {
        void Log(string jobName,JobLogLevel level,string message,string dataId=null);
        void LogDone(string jobName, int recordsAffected, int recordsProcessed, double elapsedSeconds);
    }
}
