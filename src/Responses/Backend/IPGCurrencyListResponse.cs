/*
 * Lists the currencies of one payment gateway provider along with the pending change requests for
 * that provider, and reports whether every currency rate was updated today. A change request is
 * listed only when its original or new record, read from JSON, carries the provider's bank code.
 * The deserialized records go out as they are, without being wrapped as labelled properties.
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
    class IPGCurrencyListResponse : BaseResponse
    {
        public IPGCurrencyListResponse(IPGProvider provider, List<IPGCurrency> currencies, List<ChangeRequest> changeRequests, ResponseCode responseCode, HttpStatusCode statusCode)
        {
            // Holds only the requests that pass the bank code check below.
            var pendingRecords = new List<PendingRecord>();

            foreach (var request in changeRequests)
            {
                
                var record = new PendingRecord();

                record.type=request.type;
                record.changeRequestId = request.id;
                record.pendingAction = request.pending_action;
                record.requestedBy = request.requested_by;
                // updated_at is the time shown as requested, not a creation time.
                record.requestedTime = request.updated_at;

                // Stays false unless at least one side of the request carries this provider's bank
                // code.
                bool isAdded = false;

                // Both null and "" mean there is no original record. That happens, for example, on
                // a create request.
                if(request.original_record!="" && request.original_record != null) // send if original record is not null
                {
                    var d1 = JsonConvert.DeserializeObject<IPGCurrencyCR>(request.original_record);
                    // The deserialized IPGCurrencyCR object is attached directly.
                    record.originalRecord = d1;
                    if (d1.provider_bank_code == provider.provider_bank_code)
                        isAdded = true;
                }

                if (request.new_record != "" && request.new_record != null) // send if new record is not null
                {
                    var d = JsonConvert.DeserializeObject<IPGCurrencyCR>(request.new_record);
                    record.newRecord = d;
                    // A request is listed when its original or new record names this provider's
                    // bank code.
                    if (d.provider_bank_code == provider.provider_bank_code)
                        isAdded = true;
                }
                if (isAdded)
                {
                    pendingRecords.Add(record);
                }

            }
            

            // Starts true, so an empty currencies list reports all rates as updated.
            bool AllRatesUpdated = true;


            foreach (var currency in currencies)
            {
               var today = System.DateTime.Today;

                // Compares the date part with today's local date. A single currency last touched
                // on an earlier date makes the flag false, and the loop keeps going without
                // stopping early.
                if (currency.updated_at.Date != today)
                {
                    AllRatesUpdated = false;
                }
            }

            // The pending list goes out under the key pendingReords, spelled as it appears here.
            var data = new { AllRatesUpdated = AllRatesUpdated, provider, currencies = currencies, pendingReords = pendingRecords };

            GenerateResponseInt(data, responseCode, statusCode);
        }
    }
}
