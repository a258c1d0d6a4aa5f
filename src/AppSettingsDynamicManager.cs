/*
 * Lazily loads the dynamic settings through the injected DAL on the first GetSettings call and
 * caches them in this instance, so later calls return the same object without another lookup.
 */
using System;
using Brimerel.ICSCommon.Dal.MongoDal;
using Brimerel.ICSCommon.Util.Logging;

namespace Brimerel.ICSCommon.Logic.Repository
{
    public class AppSettingsDynamicManager : IAppSettingsDynamicManager
    {
        private readonly IAppSettingsDynamicDal _appSettingsDynamicDal;
        private AppSettingsDynamic _appSettingsDynamic;

        public AppSettingsDynamicManager(IAppSettingsDynamicDal appSettingsDynamicDal)
        {
            _appSettingsDynamicDal = appSettingsDynamicDal;
        }

        public AppSettingsDynamic GetSettings()
        {
            if (_appSettingsDynamic == null)
            {
                _appSettingsDynamic = _appSettingsDynamicDal.Get();
                // A null result leaves the cache empty and throws, so the next call queries the
                // DAL again.
                if (_appSettingsDynamic == null) throw new Exception("unable to retrieve settings from 'appSettings' collection");
            }

            return _appSettingsDynamic;
        }
    }
}
