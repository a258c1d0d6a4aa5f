using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Brimerel.ICSCommon.Logic.Scheduler
{
    //This wrapper provides simple services for requesting offline/background mongodb jobs.
    //Is also sending requests to the Hangfire job scheduler.

    /// <summary>
    /// Execute scheduled offline/background jobs.
    /// </summary>
    public interface IJobRequest
    {
        /// <summary>
        /// The call is passed as an expression tree, so it is described here rather than invoked.
        /// </summary>
        Task CreateFireandForgetJob<T>(Expression<Action<T>> method);
    }
}
