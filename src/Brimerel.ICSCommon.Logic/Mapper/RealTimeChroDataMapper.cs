/*
 * Flattens a real-time chromatogram into parallel Times and Intensities float lists for the mobile
 * service model. The source is either nested plot data or a flat record. Both mappers presize the
 * lists to the point count and stretch FileEndTime up to the last point's time when it lags
 * behind.
 */
using System.Collections.Generic;
using System.Linq;
using Brimerel.ICSCommon.Model.Inst;
using Brimerel.ICSCommon.Model.Inst.ConsumedByThirdParty;

namespace Brimerel.ICSCommon.Logic.Mapper
{
    public static class RealTimeChroDataMapper
    {
        public static MobileAppRealTimeChroDataSM ToRealTimeChroDataSM(this RealTimeChroData data)
        {
            // Every read of ChroPlotData is null-conditional, so missing plot data gives null
            // metadata and two empty lists rather than null lists.
            var dto = new MobileAppRealTimeChroDataSM
            {
                DeviceID = data.DeviceID,
                State = data.State,
                RawFileTitle = data.ChroPlotData?.Title,
                FileStartTime = data.ChroPlotData?.FileStartTime,
                FileEndTime = data.ChroPlotData?.FileEndTime,
                ScanFilter = data.ChroPlotData?.ScanFilter,
                Times = new List<float>(data.ChroPlotData?.Points?.Count ?? 0),
                Intensities = new List<float>(data.ChroPlotData?.Points?.Count ?? 0)
            };

            if (data.ChroPlotData?.Points != null)
            {
                foreach (var point in data.ChroPlotData.Points)
                {
                    // Both lists get one entry per point in the same order, so index i in each
                    // list refers to the same point.
                    dto.Times.Add((float)point.Time);
                    dto.Intensities.Add((float)point.Intensity);
                }
                var lastTime = dto.Times.LastOrDefault();
                // For example, a FileEndTime of 12.0 with a last point at 12.4 becomes 12.4. A
                // null FileEndTime stays null, since comparing null with a number is false.
                if (dto.FileEndTime < lastTime)
                {
                    dto.FileEndTime = lastTime;
                }
            }

            return dto;
        }
        /// <summary>
        /// Produces the same output as the first mapper, but from a flat record whose metadata and
        /// points sit at the top level.
        /// </summary>
        public static MobileAppRealTimeChroDataSM ToRealTimeChroDataSMv2(this RealTimeChroDataFlat data)
        {
            var dto = new MobileAppRealTimeChroDataSM
            {
                DeviceID = data.DeviceID,
                State = data.State,
                RawFileTitle = data.RawFileName,
                FileStartTime = data.FileStartTime,
                FileEndTime = data.FileEndTime,
                ScanFilter = data.ScanFilter
            };

            dto.Times = new List<float>(data.Points?.Count ?? 0);
            dto.Intensities = new List<float>(data.Points?.Count ?? 0);
            if (data.Points != null)
            {
                foreach (var point in data.Points)
                {
                    dto.Times.Add((float)point.Time);
                    dto.Intensities.Add((float)point.Intensity);
                }
                var lastTime = dto.Times.LastOrDefault();

                if (dto.FileEndTime < lastTime)
                {
                    dto.FileEndTime = lastTime;
                }
            }

            return dto;
        }
    }
}
