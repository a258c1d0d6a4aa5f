/*
 * Queues commands per device in instCommands, numbering each device's commands 1, 2, 3 and so on.
 * An agent can then ask for only the commands after the last number it has seen, and it gets them
 * in ascending order.
 */
using System.Collections.Generic;
using Brimerel.ICSCommon.Model.Inst;
using MongoDB.Driver;

namespace Brimerel.ICSCommon.Dal.MongoDal
{
    public interface IInstCommandDal
    {
        InstCommand Insert(string deviceId, InstCommand command);
        List<InstCommand> GetUnseenCommandMessages(string deviceId, long lastCommandSeenByAgent);
    }

    public class InstCommandDal : MongoDalBase<InstCommand>, IInstCommandDal
    {
        /// <summary>
        /// The lock is static, so it is shared by every instance in the process and covers the read
        /// of the highest id together with the insert that follows it.
        /// </summary>
        private static readonly object _insertLock = new object();

        public InstCommandDal() : base("instCommands")
        {
        }

        /// <summary>
        /// Stores the command under the device's next MessageId.
        /// </summary>
        public InstCommand Insert(string deviceId, InstCommand command)
        {
            lock (_insertLock)
            {
                var last = Collection.Find(m => m.Id.DeviceId == deviceId).SortByDescending(m => m.Id.MessageId).Limit(1).FirstOrDefault();
                // For example, if the last MessageId is 4, the new one is 5; a device with no
                // commands yet gets 1. The passed object is given the Id and returned.
                command.Id = new InstCommandId { DeviceId = deviceId, MessageId = (last?.Id.MessageId ?? 0) + 1 };
                Collection.InsertOne(command);
                return command;
            }
        }

        public List<InstCommand> GetUnseenCommandMessages(string deviceId, long lastCommandSeenByAgent)
        {
            // The comparison is strict, so if the agent has seen 5 it gets 6, 7 and so on; passing
            // 0 returns every command of the device.
            return Collection.Find(m => m.Id.DeviceId == deviceId && m.Id.MessageId > lastCommandSeenByAgent).SortBy(m => m.Id.MessageId).ToList();
        }
    }
}
