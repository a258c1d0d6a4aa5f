/*
 * Maps stored instrument info into the service model returned to clients, hiding live status once
 * the data is old. IsStale measures the time since InstrumentStatusLastUpdated, and
 * ToInstrumentInfoSM uses that single answer to blank run-time fields and set DataFreshness.
 * Device statuses, the runtime estimate and the service bundle status are converted by the smaller
 * mappers below. The status summary text and color are filled in afterwards from the repository's
 * calculators.
 */
using System;
using System.Linq;
using Brimerel.Adapt.Logic.ServiceModels;
using Brimerel.ICSCommon.Logic.Repository;
using Brimerel.ICSCommon.Model.Basic;
using Brimerel.ICSCommon.Model.Inst;
using Brimerel.ICSCommon.Model.Inst.ConsumedByThirdParty;

namespace Brimerel.ICSCommon.Logic.Mapper
{
    public static class InstrumentInfoMapper
    {
        public static InstrumentInfoSM ToInstrumentInfoSM(this InstrumentInfo data)
        {
            // Computed once so every field agrees: IsStale reads the clock, so separate calls
            // could straddle the five-minute edge and mix fresh and stale fields.
            var staleIsh = data.IsStale();
            // When stale, the active user, run manager status, acquisition queue, device statuses
            // and runtime estimate become null, while identity and configuration fields are still
            // copied. DataFreshness is set only to Fresh or VeryStale here, never RecentlyStale.
            var dto = new InstrumentInfoSM
            {
                DeviceId = data.DeviceId,
                UserId = data.UserId,
                ActiveUser = staleIsh ? null : data.ActiveUser,
                ActiveUserPrincipalId = staleIsh ? null : data.ActiveUserPrincipalId,
                MachineName = data.MachineName,
                RegistrationDate = data.RegistrationDate,
                AgentVersion = data.AgentVersion,
                Location = data.Location,
                InstrumentStatusLastUpdated = data.InstrumentStatusLastUpdated,
                NoInstrumentConfigured = data.NoInstrumentConfigured,
                InstrumentsConfigured = data.InstrumentsConfigured,
                ImageName = data.ImageName,
                RunManagerStatus = staleIsh ? null : data.RunManagerStatus,
                AcqQueue = staleIsh ? null : data.AcqQueue,
                DeviceStatuses = staleIsh ? null : data.DeviceStatuses?.Select(m => m.ToDeviceStatusDataSm()).ToArray(),
                RuntimeEstimate = staleIsh ? null : data.RuntimeEstimate?.ToRuntimeEstimateSM(),
                AcquisitionStationName = data.AcquisitionStationName,
                LastErrorEventDate = data.LastErrorEventDate,
                LastErrorEventValue = data.LastErrorEventValue,
                InstTimeZoneInfo = data.InstTimeZoneInfo,
                ServiceBundleStatus = data.ServiceBundleExecutionStatus?.ToSbSM(),
                DataFreshness = staleIsh ? DataFreshness.VeryStale : DataFreshness.Fresh,
                DetectorType = data.InstrumentsConfigured.FirstMassSpecOrFirst()?.Description
            };
            dto.StatusSummaryDisplay = IconDashboardRepository.CalculateInstStatusDisplay(data);
            // Color is derived from the display text set just above, so these two assignments must
            // keep this order.
            dto.StatusSummaryColor = IconDashboardRepository.CalculateInstStatusColor(dto.StatusSummaryDisplay);
            return dto;
        }

        public static bool IsStale(this InstrumentInfo info)
        {
            var age = DateTime.UtcNow - info.InstrumentStatusLastUpdated;
            // The boundary counts as stale: an update 4m59s ago is fresh, and one exactly 5
            // minutes ago is stale. A timestamp in the future gives a negative age and reads as
            // fresh.
            var staleIsh = age >= TimeSpan.FromMinutes(5);
            return staleIsh;
        }

        public static DeviceStatusDataSM ToDeviceStatusDataSm(this DeviceStatusData data)
        {
            var dto = new DeviceStatusDataSM
            {
                FoundationDeviceName = data.FoundationDeviceName,
                FoundationDeviceNameDisplay = data.FoundationDeviceNameDisplay,
                Status = data.Status,
                StatusDisplay = data.StatusDisplay,
                IsError = data.IsError,
                IsDetached = data.IsDetached
            };
            return dto;
        }

        public static RuntimeEstimateSM ToRuntimeEstimateSM(this RuntimeEstimate data)
        {
            return new RuntimeEstimateSM
            {
                AcquisitionStartedDate = data.AcquisitionStartedDate,
                MeasuredElaspedDuration = data.MeasuredElaspedDuration,
                RemainingExpectedDuration = data.RemainingExpectedDuration,
                ExpectedDuration = data.ExpectedDuration,
                ExpectedCurrentSampleFinish = data.ExpectedCurrentSampleFinish,
                Confidence = data.Confidence,
                ConfidenceMessage = data.ConfidenceMessage
            };
        }
        /// <summary>
        /// LastUpdated is treated as Unix time in milliseconds. The difference from now is divided
        /// by 1000 and then by 60 to get minutes, so a gap of 150000 ms gives 2.5.
        /// </summary>
        static ServiceBundleExecutionStatusSM ToSbSM(this ServiceBundleExecutionStatus data)
        {
            var sm = new ServiceBundleExecutionStatusSM
            {
                State = data.State,
                StepDetail = data.StepDetail,
                UploadPercent = data.UploadPercent,
                ShareWithServiceType = data.ShareWithServiceType,
                Error = data.Error,
                LastUpdated = data.LastUpdated,
                Warnings = data.Warnings,
                LastUpdatedMinutesAgo = (UnixTimeUtil.UnixTimeNow() - data.LastUpdated) / 1000d / 60d
            };
            // The test is strictly greater than two minutes, so a gap of exactly 120000 ms is not
            // stale, but 2.5 minutes is.
            sm.IsStale = sm.LastUpdatedMinutesAgo > 2;
            return sm;
        }
    }
}
