/*
 * Enqueues a Hangfire fire-and-forget job for the given method expression; the enqueue runs on a
 * task that the caller awaits.
 */
using System.Linq.Expressions;
using System.Threading.Tasks;
using Hangfire;

namespace Brimerel.ICSCommon.Logic.Scheduler
{
    public class JobRequest : IJobRequest
    {
        public async Task CreateFireandForgetJob<T>(Expression<System.Action<T>> method)
        {
            await Task.Factory.StartNew(() =>
            {
                BackgroundJob.Enqueue<T>(method);
            });
        }
    }
}
