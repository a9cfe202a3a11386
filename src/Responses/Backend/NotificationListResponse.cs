/*
 * Lists notifications along with every pending change request on them. Each request's stored
 * original and new JSON is read into a Notification, and GetRecord turns it into labelled, typed
 * properties. The live notifications are sent unchanged.
 */
using WelreRix.Data;
using WelreRix.Models.Backend;
using WelreRix.Models.Mobile;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net;

namespace WelreRix.Responses.Backend
{
    class NotificationListResponse : BaseResponse
    {
        public NotificationListResponse(List<Notification> notifications, List<ChangeRequest> changeRequests, ResponseCode responseCode, HttpStatusCode statusCode)
        {
            var pendingRecords = new List<PendingRecord>();

            // Every request is included, with no filtering, in input order.
            foreach (var request in changeRequests)
            {
                var record = new PendingRecord();
                
                record.type=request.type;
                record.changeRequestId = request.id;
                record.pendingAction = request.pending_action;
                record.requestedBy = request.requested_by;
                record.requestedTime = request.updated_at;

                // A null or "" side is left unset, so a create request carries only newRecord.
                if (request.original_record != "" && request.original_record != null) // send if original record is not null
                {
                    var d1 = JsonConvert.DeserializeObject<Notification>(request.original_record);
                    record.originalRecord = GetRecord(d1);
                }

                if (request.new_record != "" && request.new_record != null) // send if new record is not null
                {
                    var d = JsonConvert.DeserializeObject<Notification>(request.new_record);
                    record.newRecord = GetRecord(d);
                }

                pendingRecords.Add(record);

            }
            
            // The pending list goes out under the key pendingReords, spelled as it appears here.
            var data = new { notifications = notifications, pendingReords = pendingRecords };

            GenerateResponseInt(data, responseCode, statusCode);
        }

        /// <summary>
        /// Builds the display form of one notification side. The two timestamps keep their raw
        /// values under a STRING type, and disabled equal to 1 is the only value that shows
        /// "Inactive".
        /// </summary>
        private NotificationRecord GetRecord(Notification notification)
        {
            return new NotificationRecord
            {
                id = new DataProperty { header = "ID", type = CRPropertyTypes.STRING, value = notification.id },
                title = new DataProperty { header = "Title", type = CRPropertyTypes.STRING, value = notification.title },
                message = new DataProperty { header = "Message", type = CRPropertyTypes.STRING, value = notification.message },
                status = new DataProperty { header = "Status", type = CRPropertyTypes.STRING, value = (notification.disabled == 1) ? "Inactive" : "Active" },
                created_at = new DataProperty { header = "Created at", type = CRPropertyTypes.STRING, value = notification.created_at},
                updated_at = new DataProperty { header = "Updated at", type = CRPropertyTypes.STRING, value = notification.updated_at},
            };
        }

        private class NotificationRecord
        {
            public DataProperty id { get; set; }
            public DataProperty title { get; set; }
            public DataProperty message { get; set; }
            public DataProperty status { get; set; }
            public DataProperty created_at { get; set; }
            public DataProperty updated_at { get; set; }
        }
    }
}
