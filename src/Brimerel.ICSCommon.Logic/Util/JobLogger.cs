/*
 * Writes job log entries through IJobLogDal, one Insert per Log call. Every entry written by one
 * JobLogger instance carries the same generated job id, so the entries from one run can be grouped
 * together.
 */
using Brimerel.ICSCommon.Dal.MongoDal;

namespace Brimerel.ICSCommon.Logic.Util
{
    using System;

    public class JobLogger : IJobLogger
    {
        /// <summary>
        /// For this session (between job start and job end), the log entries 
        /// will all be associated with the same JobId
        /// </summary>
        private readonly string _jobId;
        private readonly IJobLogDal _jobLogDal;

        public JobLogger(IJobLogDal jobLogDal)
        {
            this._jobLogDal = jobLogDal;
            // A Guid string has 36 characters; removing the four hyphens leaves 32 hex digits, and
            // Substring(10) keeps the last 22. Each instance therefore gets a fresh 22-character
            // id.
            this._jobId = Guid.NewGuid().ToString().Replace("-", "").Substring(10);
        }

        public void Log(string jobName, JobLogLevel level, string message, string dataId = null)
        {
            var entry = new JobLogEntry
            {
                JobName = jobName,
                JobId = this._jobId,
                Level = level,
                Message = message,
                DataId = dataId
            };

            this._jobLogDal.Insert(entry);
        }

        public void LogDone(string jobName, int recordsAffected, int recordsProcessed, double elapsedSeconds)
        {
            // Example: LogDone("sync", 3, 10, 1.5) logs at Info level the text "done. records
            // affected:3 of 10, elasped:1.5 seconds".
            this.Log(jobName, JobLogLevel.Info, $"done. records affected:{recordsAffected} of {recordsProcessed}, elasped:{elapsedSeconds} seconds");
        }
    }
}
