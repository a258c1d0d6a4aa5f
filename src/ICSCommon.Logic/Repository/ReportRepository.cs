using System;
using Brimerel.ICSCommon.Model;
using Brimerel.ICSCommon.Dal.MongoDal;

namespace Brimerel.ICSCommon.Logic.Repository {
    public class ReportRepository : IReportRepository {
         readonly IReportDal _reportDal;

         public ReportRepository(IReportDal reportDal) {
             _reportDal = reportDal;
         }

         /// <summary>
         /// Marks the device as connected during the current UTC minute. There is one document per
         /// device per UTC day, and entries are minute stamps in yyyy-MM-ddTHH:mm form. A repeat
         /// call within the same minute writes nothing.
         /// </summary>
         public void UpdateCloudConnectivity(string deviceId) {
            // get current date time in utc
            DateTime utcNow = DateTime.UtcNow;

            // get the existing cloud connectivity history for the given date
            InstConnectivityHistory currentCloudConnHistory = _reportDal.GetByDeviceIdAndDate(deviceId, utcNow.Date);

            // if no cloud connectivity document was found create a new one
            if(currentCloudConnHistory == null) {
                currentCloudConnHistory = new InstConnectivityHistory() {
                    DeviceId = deviceId,
                    Date = utcNow.Date,
                    Date10MinSegmentList = new System.Collections.Generic.List<string>() {
                        utcNow.ToString("yyyy-MM-ddTHH:mm")
                    }
                };
            }
            // else the document exists so update it
            else {
                // if the segment already exists no need to update
                if(currentCloudConnHistory.Date10MinSegmentList.Contains(utcNow.ToString("yyyy-MM-ddTHH:mm")))
                    return;
                // utcNow is read only once, so the day used for the lookup and the minute stamp
                // always agree, even across midnight.
                currentCloudConnHistory.Date10MinSegmentList.Add(
                    utcNow.ToString("yyyy-MM-ddTHH:mm"));
            }

            // insert or update the document based on what the data access was able to find
            _reportDal.InsertOrUpdateCloudConnHistory(currentCloudConnHistory);
        }

    }
}
