using System;
using System.Threading.Tasks;
using Brimerel.ICSCommon.Logic.Util;
using Brimerel.ICSCommon.Util.Logging;

namespace Brimerel.ICSCommon.Logic.Repository
{
    /// <summary>
    /// Used to invoke methods with background threads (ie. fire and forget) without using `async/await` as to not delay the response to the caller
    /// </summary>
    public class AsyncUtil
    {
        public static void ExecuteAsync(Action action, IAppLogger appLogger, string userName, string actionDescription )
        {
            // The task is never returned or awaited. The caller gets no completion signal, and
            // failures show up only through the log call below.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    action.Invoke();
                }
                catch (Exception e)
                {
                    // The description is added to the message so the log shows which background
                    // action failed.
                    var msg = "Error during ExecuteAsync. " + actionDescription + ". " + e.Message;
                    appLogger.Error(userName, msg, e);
                }
            });
        }
    }
}
