/*
 * Appends job log entries to the jobLog collection; the interface offers insert only, and Info is
 * the only level.
 */
namespace Brimerel.ICSCommon.Dal.MongoDal
{
    public enum JobLogLevel
    {
        Info
    }

    public class JobLogEntry
    {
        public string JobName { get; set; }
        public string JobId { get; set; }
        public JobLogLevel Level { get; set; }
        public string Message { get; set; }
        public string DataId { get; set; }
    }

    public interface IJobLogDal
    {
        void Insert(JobLogEntry entry);
    }

    public class JobLogDal : MongoDalBase<JobLogEntry>, IJobLogDal
    {
        public JobLogDal() : base("jobLog")
        {
        }

        public void Insert(JobLogEntry entry)
        {
            // Each call adds one document; nothing here reads or updates entries.
            Collection.InsertOne(entry);
        }
    }
}
