/*
 * Builds the news list response. The news entities go out unchanged under the key news. Each
 * change request becomes a PendingRecord whose original and new snapshots are deserialised as News
 * and formatted into labelled cells by GetRecord. These records go out under pending_records.
 * Unlike the user list, the news items themselves are not converted into cells, so only the
 * pending snapshots carry headers and types.
 */
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using WelreRix.Data;
using WelreRix.Models.Backend;
using WelreRix.Models.Mobile;
using Newtonsoft.Json;
using System.Net;

namespace WelreRix.Responses
{
    public class NewsListResponse:BaseResponse
    {
        public NewsListResponse(List<News> news, List<ChangeRequest> changeRequests, ResponseCode responseCode, HttpStatusCode statusCode)
        {
            List<PendingRecord> pendingRecords = new List<PendingRecord>();

            // One PendingRecord per change request, in input order.
            foreach (ChangeRequest cr in changeRequests)
            {
                PendingRecord record = new PendingRecord();
                record.type = cr.type;
                record.changeRequestId = cr.id;
                record.pendingAction = cr.pending_action;
                record.requestedBy = cr.requested_by;
                record.requestedTime = cr.updated_at;

                // A null or empty snapshot leaves originalRecord or newRecord null. A create
                // request, for example, may have only a new record.
                if (cr.original_record != "" && cr.original_record != null)
                {
                    News originalRecord = JsonConvert.DeserializeObject<News>(cr.original_record);
                    record.originalRecord = GetRecord(originalRecord);
                }

                if (cr.new_record != "" && cr.new_record != null)
                {
                    News newRecord = JsonConvert.DeserializeObject<News>(cr.new_record);
                    record.newRecord = GetRecord(newRecord);
                }

                pendingRecords.Add(record);
            }

            var responseObj = new { news = news, pending_records = pendingRecords };
            GenerateResponseInt(responseObj, responseCode, statusCode);
        }

        /// <summary>
        /// Maps a News entity to one labelled cell per field. The image cell is typed IMAGE and
        /// every other cell is typed STRING. Status is "Inactive" when disabled is 1 and "Active"
        /// for any other value.
        /// </summary>
        private NewsRecord GetRecord(News news)
        {
            NewsRecord record = new NewsRecord()
            {
                id = new DataProperty()
                {
                    header = "ID",
                    type = CRPropertyTypes.STRING,
                    value = news.id
                },
                title = new DataProperty()
                {
                    header = "Title",
                    type = CRPropertyTypes.STRING,
                    value = news.title
                },
                content = new DataProperty()
                {
                    header = "content",
                    type = CRPropertyTypes.STRING,
                    value = news.content
                },
                image = new DataProperty()
                {
                    header = "Images",
                    type = CRPropertyTypes.IMAGE,
                    value = news.image
                },
                valid_from = new DataProperty()
                {
                    header = "Valid From",
                    type = CRPropertyTypes.STRING,
                    value = news.valid_from
                },
                valid_to = new DataProperty()
                {
                    header = "Valid To",
                    type = CRPropertyTypes.STRING,
                    value = news.valid_to
                },
                status = new DataProperty()
                {
                    header = "Status",
                    type = CRPropertyTypes.STRING,
                    value = news.disabled == 1 ? "Inactive" : "Active"
                },
                created_at = new DataProperty()
                {
                    header = "Created at",
                    type = CRPropertyTypes.STRING,
                    value = news.created_at
                },
                updated_at = new DataProperty()
                {
                    header = "Updated at",
                    type = CRPropertyTypes.STRING,
                    value = news.updated_at
                }

            };

            return record;
        }


        /// <summary>
        /// Cell layout of a news snapshot. Each property pairs a header and a type with the raw
        /// value.
        /// </summary>
        class NewsRecord
        {
            public DataProperty id { get; set; }
            public DataProperty title { get; set; }
            public DataProperty content { get; set; }
            public DataProperty image { get; set; }
            public DataProperty valid_from { get; set; }
            public DataProperty valid_to { get; set; }
            public DataProperty status { get; set; }
            public DataProperty created_at { get; set; }
            public DataProperty updated_at { get; set; }
        }
    }
}
