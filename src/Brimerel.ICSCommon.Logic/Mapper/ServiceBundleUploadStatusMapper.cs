/*
 * Copies the six status fields of an UpdateServiceBundleExecutionStatus into a new
 * ServiceBundleExecutionStatus as an extension method; the source must be non-null, since every
 * field is read from it.
 */
using Brimerel.ICSCommon.Model.Inst;

namespace Brimerel.ICSCommon.Logic.Mapper {
    public static class ServiceBundleUploadStatusMapper {
        public static ServiceBundleExecutionStatus ToCommandExecutionStatus(this UpdateServiceBundleExecutionStatus update) {
            return new ServiceBundleExecutionStatus() {
                Error = update.Error,
                StepDetail = update.StepDetail,
                UploadPercent = update.UploadPercent,
                ShareWithServiceType = update.ShareWithServiceType,
                State = update.State,
                Warnings = update.Warnings               
            };
        }
    }
}
