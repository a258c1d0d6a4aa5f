/*
 * Records cloud connectivity for a device, identified only by its id.
 */
namespace Brimerel.ICSCommon.Logic.Repository
{
    public interface IReportRepository
    {
        void UpdateCloudConnectivity(string deviceId);
    }
}
