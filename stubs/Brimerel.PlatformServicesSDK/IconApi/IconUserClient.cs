// Stands in for the ICON user client of Brimerel.PlatformServicesSDK (Brimerel.PlatformServicesSDK.IconApi).
// Instead of calling the ICON service it answers from IconDirectory.
using System.Collections.Generic;
using Brimerel.Adapt.BaseModel;
using Brimerel.PlatformServicesSDK.Model.Icon;

namespace Brimerel.PlatformServicesSDK.IconApi
{
    public interface IIconUserClient
    {
        BaseResult<List<IconInstrumentInfo>> GetInstrumentsByType(string userName, string principalId, string instrumentType);

        BaseResult<List<IconInstrumentUser>> GetUserListForAnInstrument(string userName, int instrumentId, string principalId);
    }

    public class IconUserClient : IIconUserClient
    {
        public IconUserClient(string baseUri, string serviceId)
        {
        }

        public BaseResult<List<IconInstrumentInfo>> GetInstrumentsByType(string userName, string principalId, string instrumentType)
        {
            var ret = new BaseResult<List<IconInstrumentInfo>>();
            ret.Result = IconDirectory.GetInstrumentsByType(userName, instrumentType);
            if (ret.Result == null)
            {
                ret.Error = $"user {userName} not found in ICON";
            }

            return ret;
        }

        public BaseResult<List<IconInstrumentUser>> GetUserListForAnInstrument(string userName, int instrumentId, string principalId)
        {
            var ret = new BaseResult<List<IconInstrumentUser>>();
            var users = IconDirectory.GetUsers(instrumentId);
            if (users == null)
            {
                ret.Error = $"instrument {instrumentId} not found in ICON";
                return ret;
            }

            ret.Result = users;
            return ret;
        }
    }
}
