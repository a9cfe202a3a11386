/*
 * Builds the advertisement list body: the advertisements pass through unchanged as records, and
 * each pending change request becomes a PendingRecord. A request stores its before and after
 * snapshots as JSON strings. The constructor deserializes each one into an Advertisement, and
 * GetRecord rebuilds it as a set of labelled DataProperty values. An empty change request list
 * yields an empty pendingRecords list.
 */
using System.Collections.Generic;
using System.Linq;
using WelreRix.Data;
using WelreRix.Models.Mobile;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Thyaga;

namespace WelreRix.Responses.Backend
{
    /// <summary>
    /// Advertisement List Response
    /// </summary>
    internal class AdvertisementListResponse : BaseResponse
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="advertisements"></param>
        /// <param name="changeRequests"></param>
        /// <param name="responseCode"></param>
        /// <param name="statusCode"></param>
        public AdvertisementListResponse(List<Advertisement> advertisements, List<WelreRix.Models.Backend.ChangeRequest> changeRequests, ResponseCode responseCode, System.Net.HttpStatusCode statusCode)
        {
            // The results keep the order of changeRequests, with one PendingRecord per request.
            List<WelreRix.Data.PendingRecord> pendingRecords = new List<WelreRix.Data.PendingRecord>();
            foreach (var change in changeRequests)
            {
                var pendingRecord = new WelreRix.Data.PendingRecord();
                pendingRecord.type = change.type;
                pendingRecord.changeRequestId = change.id;
                pendingRecord.pendingAction = change.pending_action;
                pendingRecord.requestedBy = change.requested_by;
                // The request's updated_at, not a creation time, is reported as the requested
                // time.
                pendingRecord.requestedTime = change.updated_at;
                // A snapshot is parsed only when its string is neither null nor empty; otherwise
                // originalRecord is not assigned. Malformed JSON makes DeserializeObject throw,
                // which aborts the whole constructor.
                if ((change.original_record != "") && (change.original_record != null))
                {
                    Advertisement orignalAdvertisement = JsonConvert.DeserializeObject<Advertisement>(change.original_record);
                    pendingRecord.originalRecord = GetRecord(orignalAdvertisement);
                }
                // The new snapshot follows the same rule on its own, so a request can carry either
                // snapshot, both or neither.
                if ((change.new_record != "") && (change.new_record != null))
                {
                    Advertisement newAdvertisement = JsonConvert.DeserializeObject<Advertisement>(change.new_record);
                    pendingRecord.newRecord = GetRecord(newAdvertisement);
                }
                pendingRecords.Add(pendingRecord);
            }
            // records is the unmodified advertisement list; only the pending snapshots get the
            // labelled form.
            var data = new { records = advertisements, pendingRecords = pendingRecords };
            base.GenerateResponseInt(data, responseCode, statusCode);
        }

        /// <summary>
        /// Returns an AdvertisementRecord copy of the origianl Advertisement With Propterites
        /// </summary>
        /// <param name="advertisement"></param>
        /// <returns>AdvertisementRecord</returns>
        private AdvertisementRecord GetRecord(Advertisement advertisement)
        {
            // Each DataProperty pairs a display header and a CRPropertyTypes tag with the value.
            // images is flattened to an array holding each entry's image, so advertisement.images
            // must not be null. status maps disabled 1 to "Inactive" and any other value to
            // "Active", so 0 and 2 both read "Active". Dates are passed as their raw values.
            AdvertisementRecord customAdvertisement = new AdvertisementRecord()
            {
                id = new DataProperty() { header = "ID", type = CRPropertyTypes.STRING, value = advertisement.id },
                title = new DataProperty() { header = "Title", type = CRPropertyTypes.STRING, value = advertisement.title },
                valid_from = new DataProperty() { header = "Valid From", type = CRPropertyTypes.STRING, value = advertisement.valid_from },
                valid_to = new DataProperty() { header = "Valid To", type = CRPropertyTypes.STRING, value = advertisement.valid_to },
                countries = new DataProperty() { header = "Countries", type = CRPropertyTypes.STRING_ARRAY, value = advertisement.countries },
                images = new DataProperty() { header = "Images", type = CRPropertyTypes.IMAGE_ARRAY, value = advertisement.images.Select(x => x.image).ToArray() },
                status = new DataProperty() { header = "Status", type = CRPropertyTypes.STRING, value = ((advertisement.disabled == 1) ? "Inactive" : "Active") },
                created_at = new DataProperty() { header = "Created At", type = CRPropertyTypes.STRING, value = advertisement.created_at },
                updated_at = new DataProperty() { header = "Updated At", type = CRPropertyTypes.STRING, value = advertisement.updated_at },
            };

            return customAdvertisement;
        }

        /// <summary>
        /// Class AdvertisementRecord in the Reponse Class
        /// </summary>
        private class AdvertisementRecord
        {
            /// <summary>
            /// The initializer in GetRecord sets all nine properties, so a returned record has no
            /// null members. A new property needs a matching entry there.
            /// </summary>
            public DataProperty id { get; set; }
            public DataProperty title { get; set; }
            public DataProperty countries { get; set; }
            public DataProperty valid_from { get; set; }
            public DataProperty valid_to { get; set; }
            public DataProperty images { get; set; }
            public DataProperty status { get; set; }
            public DataProperty created_at { get; set; }
            public DataProperty updated_at { get; set; }
        }
    }
}
