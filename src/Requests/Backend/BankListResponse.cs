/*
 * Builds the bank list response from two inputs: the banks as they are, and each pending change
 * request flattened into a PendingRecord. Each record's original and new bank snapshots are
 * deserialized from JSON and re-expressed as labelled display properties. The combined object then
 * goes to the base class's GenerateResponseInt with the given response and status codes.
 */
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using WelreRix.Data;
using WelreRix.Models.Backend;
using WelreRix.Models.Mobile;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net;

namespace WelreRix.Requests.Backend
{
    class BankListResponse : BaseResponse
    {
        public BankListResponse(List<Bank> banks, List<ChangeRequest> changeRequests, ResponseCode responseCode, HttpStatusCode statusCode)
        {
			// Records keep the order of changeRequests; an empty list gives an empty
			// changeRequests array.
			List<PendingRecord> requests = new();
			foreach (var request in changeRequests)
            {
				PendingRecord pendingRecord = new PendingRecord();
				pendingRecord.type = request.type;
				pendingRecord.changeRequestId = request.id;
				pendingRecord.pendingAction = request.pending_action;
				pendingRecord.requestedBy = request.requested_by;
				// The request's updated_at, not a creation time, becomes the requested time.
				pendingRecord.requestedTime = request.updated_at;

				// Deserializing is skipped when the stored JSON is null or empty, which leaves
				// that side unset, so a request with only one snapshot still yields a record.
				if (request.original_record != ""&& request.original_record!=null)
                {
					pendingRecord.originalRecord = GetRecords(JsonConvert.DeserializeObject<Bank>(request.original_record));
                }
				if (request.new_record != "" && request.new_record != null)
				{
					pendingRecord.newRecord = GetRecords(JsonConvert.DeserializeObject<Bank>(request.new_record));
				}
				requests.Add(pendingRecord);
			}


			// The anonymous object gives the payload the property names banks and changeRequests.
			var list = new
			{
				banks,
				changeRequests= requests,
			};
			GenerateResponseInt(list, responseCode, statusCode);
		}

		/// <summary>
		/// Each Bank field is wrapped with a header label, a display type and the value; the logo
		/// is typed as an image, and disabled maps 0 to Active and any other value to Inactive, so
		/// 1 shows Inactive.
		/// </summary>
		private CustomBank GetRecords(Bank bank)
        {
			return new CustomBank()
			{
				id = new DataProperty() { header = "ID", type = CRPropertyTypes.STRING, value = bank.id },
				bank_code = new DataProperty() { header = "Bank Code", type = CRPropertyTypes.STRING, value = bank.bank_code },
				bank_name = new DataProperty() { header = "Bank Name", type = CRPropertyTypes.STRING, value = bank.bank_name },
				logo = new DataProperty() { header = "Logo", type = CRPropertyTypes.IMAGE, value = bank.logo },
				disabled = new DataProperty() { header = "Status", type = CRPropertyTypes.STRING, value = bank.disabled == 0 ? "Active" : "Inactive" },
			};
		}

		/// <summary>
		/// Property names mirror Bank's columns, so original and new snapshots line up field by
		/// field.
		/// </summary>
		private class CustomBank
        {
			public DataProperty id { get; set; }
			public DataProperty bank_code { get; set; }
			public DataProperty bank_name { get; set; }
			public DataProperty logo { get; set; }
			public DataProperty disabled { get; set; }

		}
    }



}
