/*
 * Builds the app version list body: the versions pass through unchanged as records, and each
 * pending change request becomes a PendingRecord. Its JSON snapshots are deserialized into
 * MobileAppVersion objects and rebuilt by GetRecords as labelled DataProperty values. Despite its
 * name, GetRecords converts a single version per call.
 */
using System;
using System.Collections.Generic;
using WelreRix.Data;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using WelreRix.Models.Mobile;
using Microsoft.AspNetCore.Http;
using Thyaga;
using Newtonsoft.Json;

namespace WelreRix.Responses.Backend
{
    /// <summary>
    /// App Version List Response
    /// </summary>
    internal class AppVersionListResponse : BaseResponse
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="list"></param>
        /// <param name="changeRequests"></param>
        /// <param name="responseCode"></param>
        /// <param name="statusCode"></param>
        public AppVersionListResponse(List<MobileAppVersion> list, List<WelreRix.Models.Backend.ChangeRequest> changeRequests, ResponseCode responseCode, System.Net.HttpStatusCode statusCode)
        {
            // There is one PendingRecord per request, in the order of changeRequests; an empty
            // list yields an empty pendingRecords.
            List<WelreRix.Data.PendingRecord> pendingRecords = new List<WelreRix.Data.PendingRecord>();
            foreach (var change in changeRequests)
            {
                var pendingRecord = new WelreRix.Data.PendingRecord();
                pendingRecord.type = change.type;
                pendingRecord.changeRequestId = change.id;
                pendingRecord.pendingAction = change.pending_action;
                pendingRecord.requestedBy = change.requested_by;
                // The request's updated_at is reported as the requested time.
                pendingRecord.requestedTime = change.updated_at;
                // A snapshot is parsed only when its string is neither null nor empty; otherwise
                // the property is left unassigned. Malformed JSON makes DeserializeObject throw
                // and aborts the constructor.
                if ((change.original_record != "") && (change.original_record != null))
                {
                    MobileAppVersion orignalRecord = JsonConvert.DeserializeObject<MobileAppVersion>(change.original_record);
                    pendingRecord.originalRecord = GetRecords(orignalRecord);
                }
                if ((change.new_record != "") && (change.new_record != null))
                {
                    MobileAppVersion newRecord = JsonConvert.DeserializeObject<MobileAppVersion>(change.new_record);
                    pendingRecord.newRecord = GetRecords(newRecord);
                }
                pendingRecords.Add(pendingRecord);
            }
            // records is the version list as given; only the pending snapshots get the labelled
            // form.
            var responsedata = new { records = list, pendingRecords = pendingRecords };
            base.GenerateResponseInt(responsedata, responseCode, statusCode);
        }

        /// <summary>
        /// Returns a copy of the mobile app version with properties
        /// </summary>
        /// <param name="appversion"></param>
        /// <returns>CustomAppVersion</returns>
        private CustomAppVersion GetRecords(MobileAppVersion appversion)
        {
            // platforms is tagged STRING_ARRAY and passed as is. force_update 1 reads "True" and
            // any other value reads "False", so 0 and 2 both read "False". All four properties are
            // set, so none is null in the result.
            CustomAppVersion customAppVersion = new CustomAppVersion()
            {
                id = new DataProperty() { header = "ID", type = CRPropertyTypes.STRING, value = appversion.id },
                version = new DataProperty() { header = "Version", type = CRPropertyTypes.STRING, value = appversion.version },
                platforms = new DataProperty() { header = "Platforms", type = CRPropertyTypes.STRING_ARRAY, value = appversion.platforms },
                force_update = new DataProperty() { header = "Force Update", type = CRPropertyTypes.STRING, value = (appversion.force_update == 1 ? "True" : "False") },
            };

            return customAppVersion;
        }

        /// <summary>
        /// Class CustomAppVersion Contains DataProperties
        /// </summary>
        private class CustomAppVersion
        {
            public DataProperty id { get; set; }
            public DataProperty version { get; set; }
            public DataProperty platforms { get; set; }
            public DataProperty force_update { get; set; }
        }
    }
}
