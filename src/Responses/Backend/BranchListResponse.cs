/*
 * Builds the branch list body: the branches pass through unchanged as records, and each pending
 * change request becomes a PendingRecord in request order. Unlike the other list responses, the
 * before and after snapshots are stored as plain deserialized Branch objects, with no labelled
 * DataProperty wrapping.
 */
using System.Collections.Generic;
using WelreRix.Data;
using WelreRix.Models.Backend;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Thyaga;

namespace WelreRix.Responses.Backend
{
    /// <summary>
    /// Branch List Response
    /// </summary>
    internal class BranchListResponse : BaseResponse
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="branches"></param>
        /// <param name="changeRequests"></param>
        /// <param name="responseCode"></param>
        /// <param name="statusCode"></param>
        public BranchListResponse(List<Branch> branches, List<WelreRix.Models.Backend.ChangeRequest> changeRequests, ResponseCode responseCode, System.Net.HttpStatusCode statusCode)
        {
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
                    pendingRecord.originalRecord = JsonConvert.DeserializeObject<Branch>(change.original_record);
                }
                if ((change.new_record != "") && (change.new_record != null))
                {
                    pendingRecord.newRecord = JsonConvert.DeserializeObject<Branch>(change.new_record);
                }
                pendingRecords.Add(pendingRecord);
            }
            // An empty changeRequests list gives an empty pendingRecords list alongside the
            // branches.
            var data = new { records = branches, pendingRecords = pendingRecords };
            base.GenerateResponseInt(data, responseCode, statusCode);
        }
    }
}
