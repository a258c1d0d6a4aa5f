/*
 * Supplies the current dynamic application settings record through one accessor.
 */
using Brimerel.ICSCommon.Dal.MongoDal;

namespace Brimerel.ICSCommon.Logic.Repository
{
    public interface IAppSettingsDynamicManager
    {
        AppSettingsDynamic GetSettings();
    }
}
