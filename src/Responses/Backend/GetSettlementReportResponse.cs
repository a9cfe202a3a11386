/*
 * Formats settlement records for a report table with fixed columns, and sends the formatted rows
 * beside the raw list. Dates become fixed-pattern strings, with "-" for unset values, and money
 * amounts become four-decimal strings. The rates flag and the messages passed by the caller travel
 * unchanged in the same payload.
 */
using WelreRix.Models.Mobile;
using WelreRix.Models.Transaction;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace WelreRix.Responses.Backend
{
    class GetSettlementReportResponse : BaseResponse
    {
        /// <summary>
        /// Column definitions in display order. Each dataKey names a CustomRecord property.
        /// </summary>
        private List<ReportItem> fields = new List<ReportItem>{
            new ReportItem { header = "ID", type = ReportItemTypes.STRING, dataKey   = "id" },
			 new ReportItem { header = "Ceft Transaction ID", type = ReportItemTypes.STRING, dataKey   = "ceft_transaction_id" },
			 new ReportItem { header = "Tran Date", type = ReportItemTypes.STRING, dataKey   = "tran_date" },
			 new ReportItem { header = "Batch Date", type = ReportItemTypes.STRING, dataKey   = "batch_date" },
			 new ReportItem { header = "Account Number", type = ReportItemTypes.STRING, dataKey   = "account_number" },
            new ReportItem { header = "Currency Code", type = ReportItemTypes.STRING, dataKey   = "currency_code" },
            new ReportItem { header = "Amount (FC)", type = ReportItemTypes.STRING, dataKey   = "fc_amount" },
            new ReportItem { header = "Commission (FC)", type = ReportItemTypes.STRING, dataKey   = "fc_commission" },
			new ReportItem { header = "Net Amount (FC)", type = ReportItemTypes.STRING, dataKey   = "fc_net_amount" },
			new ReportItem { header = "Exchange Rate", type = ReportItemTypes.STRING, dataKey   = "fc_rate" },
			new ReportItem { header = "Amount (LKR)", type = ReportItemTypes.STRING, dataKey   = "lkr_amount" }
        };

        public GetSettlementReportResponse(List<CeftSettlement> transactions,  bool hasRatesUpdated, List<string> messages, ResponseCode responseCode, HttpStatusCode statusCode)
        {
            // The payload carries the untouched transactions under loggedIn and the formatted
            // copies under records. Both come from the same list, so they have the same count and
            // order.
            var loggedIn = new { loggedIn = transactions, fields = fields, records = transactions.Select(x => new CustomRecord
            {
                id = x.id,
                ceft_transaction_id = x.ceft_transaction_id,
                tran_date = (x.tran_date == DateTime.MinValue) ? "-" : x.tran_date.ToString("yyyy-MM-dd HH:mm:ss"),
                batch_date = (x.batch_date == DateTime.MinValue) ? "-" : x.batch_date.ToString("yyyy-MM-dd HH:mm:ss"),
                account_number = x.account_number,
                currency_code=x.currency_code,
                fc_amount=string.Format("{0:N4}", x.fc_amount),
                fc_commission=string.Format("{0:N4}", x.fc_commission),
                fc_net_amount=string.Format("{0:N4}", x.fc_net_amount),
                fc_rate=string.Format("{0:N4}", x.fc_rate),
                lkr_amount=string.Format("{0:N4}", x.lkr_amount)
            }).ToList(),
            hasRatesUpdated = hasRatesUpdated,
            messages = messages
            };

            GenerateResponseInt(loggedIn, responseCode, statusCode);
        }

        /// <summary>
        /// Display shape of one settlement row. Apart from the two ids, every value is a
        /// preformatted string.
        /// </summary>
        private class CustomRecord
        {
            public long id { get; set; }
            public long ceft_transaction_id { get; set; }
            public string tran_date { get; set; }
            public string batch_date { get; set; }
            public string account_number { get; set; }
            public string currency_code { get; set; }
            public string fc_amount { get; set; }
            public string fc_commission { get; set; }
            public string fc_net_amount { get; set; }
            public string fc_rate { get; set; }
            public string lkr_amount { get; set; }
        }
    }

   
}
