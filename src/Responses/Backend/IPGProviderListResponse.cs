/*
 * Lists payment gateway providers along with every pending change request for them. Each side of a
 * request is read from JSON into an IPGProvider and turned by GetRecord into labelled, typed
 * properties for display. No check links requests to providers.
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
    class IPGProviderListResponse : BaseResponse
    {
        public IPGProviderListResponse(List<IPGProvider> providers, List<ChangeRequest> changeRequests, ResponseCode responseCode, HttpStatusCode statusCode)
        {

            var pendingRecords = new List<PendingRecord>();

            // Every change request is listed, with no check against the providers.
            foreach (var request in changeRequests)
            {
                var record = new PendingRecord();

               
                record.type = request.type;
                record.changeRequestId = request.id;
                record.pendingAction = request.pending_action;
                record.requestedBy = request.requested_by;
                record.requestedTime = request.updated_at;

                // A side that is null or "" stays unset in the output, so a create request has
                // only a newRecord.
                if (request.original_record != "" && request.original_record != null) // send if original record is not null
                {
                    var d1 = JsonConvert.DeserializeObject<IPGProvider>(request.original_record);

                    record.originalRecord = GetRecord(d1);
                }

                if (request.new_record != "" && request.new_record != null) // send if new record is not null
                {
                    var d = JsonConvert.DeserializeObject<IPGProvider>(request.new_record);

                    record.newRecord = GetRecord(d);
                }

                pendingRecords.Add(record);

            }

            // This runs after the pending records are built, so only the live providers get the
            // derived path. For example, bank code "7010" gives "/Images/Bank/7010.jpg". The
            // passed-in provider objects are modified in place. Records from change requests keep
            // whatever logo value their JSON held.
            foreach (var provider in providers)
            {
                provider.provider_logo = "/Images/Bank/" + provider.provider_bank_code + ".jpg";
            }

            var data = new { providers = providers, pendingReords = pendingRecords };

            GenerateResponseInt(data, responseCode, statusCode);
        }

        /// <summary>
        /// Wraps each field with a header and a display type. Only the logo is marked IMAGE, and
        /// status becomes "Inactive" only when disabled equals 1.
        /// </summary>
        private ProviderRecord GetRecord(IPGProvider provider)
        {
            return new ProviderRecord
            {
                id = new DataProperty { header = "ID", type = CRPropertyTypes.STRING, value = provider.id },
                provider_bank_code = new DataProperty { header = "Bank Code", type = CRPropertyTypes.STRING, value = provider.provider_bank_code },
                provider_bank_name = new DataProperty { header = "Bank Name", type = CRPropertyTypes.STRING, value = provider.provider_bank_name },
                provider_logo = new DataProperty { header = "Bank Logo", type = CRPropertyTypes.IMAGE, value = provider.provider_logo },
                status = new DataProperty { header = "Status", type = CRPropertyTypes.STRING, value = (provider.disabled == 1)?"Inactive":"Active" },
            };
        }

        private class ProviderRecord
        {
            public DataProperty id { get; set; }
            public DataProperty provider_bank_code { get; set; }
            public DataProperty provider_bank_name { get; set; }
            public DataProperty provider_logo { get; set; }
            public DataProperty status { get; set; }
        }
    }
}
