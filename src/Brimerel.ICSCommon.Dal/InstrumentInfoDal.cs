/*
 * Keeps one document per device in instrumentInfo, keyed by DeviceId. The reads fetch that
 * document and return one part of it, giving null (or false for the almanac flag) when the device
 * has none. Every write goes through Update, which upserts on the DeviceId equality. The first
 * write of any kind therefore creates the document, holding DeviceId and only the fields that
 * write set. UpdateState overwrites the run fields together and stamps the time.
 * UpdateStateOnDisconnect nulls four of those fields but keeps the active user, its principal id
 * and the timestamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.ICSCommon.Model.Inst;
using MongoDB.Driver;

namespace Brimerel.ICSCommon.Dal.MongoDal
{
    public interface IInstrumentInfoDal
    {
        InstrumentInfo GetByDeviceId(string deviceId);
        IEnumerable<InstrumentInfo> GetByDeviceIds(List<string> deviceIds);
        InstTimeZoneInfo GetTimezoneByDeviceId(string deviceId);
        string GetRegisteringUserId(string deviceId);
        ConfiguredInstrumentsSM GetConfiguredInstruments(string deviceId);
        bool GetAlmanacState(string deviceId);
        void UpdateAgentVersion(string deviceId, string agentVersion);
        void UpdateInstrumentsConfigured(string deviceId, UpdateInstConfiguredRequest data);
        void UpdateStateOnDisconnect(string deviceId);
        void UpdateAlmanacState(string deviceId, bool isAlmanacEnabled);
        void UpdateState(string deviceId, UpdateInstrumentState data);
        void InsertEulaAcceptance(string deviceId, string userName, string emailId);
        void UpdateServiceBundleUploadStatus(string deviceId, ServiceBundleExecutionStatus status);
    }

    /// <summary>
    /// The instruments' documents, keyed by DeviceId; every update upserts the device's document.
    /// </summary>
    public class InstrumentInfoDal : MongoDalBase<InstrumentInfo>, IInstrumentInfoDal
    {
        public InstrumentInfoDal() : base("instrumentInfo")
        {
        }

        public InstrumentInfo GetByDeviceId(string deviceId)
        {
            return Collection.Find(m => m.DeviceId == deviceId).FirstOrDefault();
        }

        public IEnumerable<InstrumentInfo> GetByDeviceIds(List<string> deviceIds)
        {
            // Uses one query with an $in filter; ids without a document are simply missing from
            // the result.
            return Collection.Find(Builders<InstrumentInfo>.Filter.In(m => m.DeviceId, deviceIds)).ToList();
        }

        public InstTimeZoneInfo GetTimezoneByDeviceId(string deviceId)
        {
            return GetByDeviceId(deviceId)?.InstTimeZoneInfo;
        }

        public string GetRegisteringUserId(string deviceId)
        {
            return GetByDeviceId(deviceId)?.UserId;
        }

        public ConfiguredInstrumentsSM GetConfiguredInstruments(string deviceId)
        {
            var info = GetByDeviceId(deviceId);
            if (info == null)
            {
                return null;
            }

            // A document without the list gives an empty Instruments list and a null
            // MSSerialNumber.
            var configured = info.InstrumentsConfigured ?? new List<InstConfigured>();
            return new ConfiguredInstrumentsSM
            {
                MSSerialNumber = configured.FirstOrDefault(m => m.InstrumentType == Constants.InstrumentType.InstrumentMS)?.SerialNumber,
                Instruments = configured
            };
        }

        public bool GetAlmanacState(string deviceId)
        {
            // A device with no document reads as almanac disabled.
            return GetByDeviceId(deviceId)?.IsAlmanacEnabled ?? false;
        }

        public void UpdateAgentVersion(string deviceId, string agentVersion)
        {
            Update(deviceId, Builders<InstrumentInfo>.Update.Set(m => m.AgentVersion, agentVersion));
        }

        public void UpdateInstrumentsConfigured(string deviceId, UpdateInstConfiguredRequest data)
        {
            // A null Configured list is stored as an empty list; for example, 2 entries set
            // NoInstrumentConfigured to false and 0 entries set it to true.
            var configured = data.Configured?.ToList() ?? new List<InstConfigured>();
            Update(deviceId, Builders<InstrumentInfo>.Update
                .Set(m => m.InstrumentsConfigured, configured)
                .Set(m => m.NoInstrumentConfigured, configured.Count == 0));
        }

        /// <summary>
        /// Clears the run state the agent reported.
        /// </summary>
        public void UpdateStateOnDisconnect(string deviceId)
        {
            Update(deviceId, Builders<InstrumentInfo>.Update
                .Set(m => m.RunManagerStatus, null)
                .Set(m => m.AcqQueue, null)
                .Set(m => m.DeviceStatuses, null)
                .Set(m => m.RuntimeEstimate, null));
        }

        public void UpdateAlmanacState(string deviceId, bool isAlmanacEnabled)
        {
            Update(deviceId, Builders<InstrumentInfo>.Update.Set(m => m.IsAlmanacEnabled, isAlmanacEnabled));
        }

        public void UpdateState(string deviceId, UpdateInstrumentState data)
        {
            // Every run field is written from data as given, so a report without, say, AcqQueue
            // clears the stored one; the time stamp is the server's UTC now.
            Update(deviceId, Builders<InstrumentInfo>.Update
                .Set(m => m.ActiveUser, data.ActiveUser)
                .Set(m => m.ActiveUserPrincipalId, data.ActiveUserPrincipalId)
                .Set(m => m.RunManagerStatus, data.RunManagerStatus)
                .Set(m => m.AcqQueue, data.AcqQueue)
                .Set(m => m.DeviceStatuses, data.DeviceStatuses)
                .Set(m => m.RuntimeEstimate, data.RuntimeEstimate)
                .Set(m => m.InstrumentStatusLastUpdated, DateTime.UtcNow));
        }

        public void InsertEulaAcceptance(string deviceId, string userName, string emailId)
        {
            // Replaces any earlier acceptance with this user, e-mail and the current UTC time.
            Update(deviceId, Builders<InstrumentInfo>.Update.Set(m => m.EulaAcceptance, new EulaAcceptance
            {
                UserName = userName,
                EmailId = emailId,
                AcceptedDate = DateTime.UtcNow
            }));
        }

        public void UpdateServiceBundleUploadStatus(string deviceId, ServiceBundleExecutionStatus status)
        {
            Update(deviceId, Builders<InstrumentInfo>.Update.Set(m => m.ServiceBundleExecutionStatus, status));
        }

        private void Update(string deviceId, UpdateDefinition<InstrumentInfo> update)
        {
            // UpdateOne changes at most one document; with Upsert it inserts one when no document
            // has this DeviceId.
            Collection.UpdateOne(m => m.DeviceId == deviceId, update, Upsert);
        }
    }
}
