/*
 * Formats gift-payment transactions for a back-office report. Each transaction becomes a row of
 * display strings, and the user's uid is looked up from the supplied mobile users. A record passes
 * through a card payment stage, a payment stage and a possible IPG void, and the row shows time,
 * status and ids for each stage. The payload also carries the raw transactions, the column
 * definitions and the countries list, and it goes to GenerateResponseInt in one call.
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
    class GetThyagaTransactionsResponse : BaseResponse
    {
        /// <summary>
        /// Column definitions in display order. Each dataKey matches a CustomRecord property, and a
        /// key without a matching property would leave its column without a value.
        /// </summary>
        private List<ReportItem> fields = new List<ReportItem>{
            new ReportItem { header = "ID", type = ReportItemTypes.STRING, dataKey   = "id" },
            new ReportItem { header = "Trace Number", type = ReportItemTypes.STRING, dataKey   = "trace" },
            new ReportItem { header = "Uid", type = ReportItemTypes.STRING, dataKey   = "uid" },
            new ReportItem { header = "Country", type = ReportItemTypes.STRING, dataKey   = "country" },
            new ReportItem { header = "Message", type = ReportItemTypes.STRING, dataKey   = "message" },
            new ReportItem { header = "Mobile Number", type = ReportItemTypes.STRING, dataKey   = "mobile_number" },
            new ReportItem { header = "Product ID", type = ReportItemTypes.STRING, dataKey   = "product_id" },
            new ReportItem { header = "Theme ID", type = ReportItemTypes.STRING, dataKey   = "theme_id" },
            new ReportItem { header = "Receiver Name", type = ReportItemTypes.STRING, dataKey   = "receiver_name" },
            new ReportItem { header = "Send Later", type = ReportItemTypes.STRING, dataKey   = "send_later" },
            new ReportItem { header = "Send AT", type = ReportItemTypes.STRING, dataKey   = "send_at" },
            new ReportItem { header = "Sender Name", type = ReportItemTypes.STRING, dataKey   = "sender_name" },
            new ReportItem { header = "Send Via Email", type = ReportItemTypes.STRING, dataKey   = "via_email" },  
            new ReportItem { header = "Send Via SMS", type = ReportItemTypes.STRING, dataKey   = "via_sms" },
            new ReportItem { header = "Tran Initiated Time", type = ReportItemTypes.STRING, dataKey   = "initiated_time" },
            new ReportItem { header = "Card Payment Time", type = ReportItemTypes.STRING, dataKey   = "card_payment_time" },
            new ReportItem { header = "Card Payment Status", type = ReportItemTypes.STRING, dataKey   = "card_payment_status" },
            new ReportItem { header = "Card Payment Description", type = ReportItemTypes.STRING, dataKey   = "card_payment_description" },
            new ReportItem { header = "IPG Transaction ID", type = ReportItemTypes.STRING, dataKey   = "ipg_transaction_id" },
            new ReportItem { header = "Currency Code", type = ReportItemTypes.STRING, dataKey   = "currency_code" },
            new ReportItem { header = "Amount", type = ReportItemTypes.STRING, dataKey   = "amount" },
            new ReportItem { header = "Exchange Rate (LKR)", type = ReportItemTypes.STRING, dataKey   = "exchange_rate_lkr" },
            new ReportItem { header = "IPG Commission", type = ReportItemTypes.STRING, dataKey   = "ipg_commission" },
            new ReportItem { header = "Bank Charge", type = ReportItemTypes.STRING, dataKey   = "bank_charge" },
            new ReportItem { header = "Refund Commission", type = ReportItemTypes.STRING, dataKey   = "refund_commission" },
            new ReportItem { header = "Beneficiary Received Amount", type = ReportItemTypes.STRING, dataKey   = "beneficiary_received_amount_lkr" },
            new ReportItem { header = "Thyaga Payment Time", type = ReportItemTypes.STRING, dataKey   = "thyaga_payment_time" },
            new ReportItem { header = "Thyaga Payment Status", type = ReportItemTypes.STRING, dataKey   = "thyaga_payment_status" },
            new ReportItem { header = "Thyaga Payment Description", type = ReportItemTypes.STRING, dataKey   = "thyaga_payment_description" },
            new ReportItem { header = "Thyaga Transaction ID", type = ReportItemTypes.STRING, dataKey   = "thyaga_transaction_id" },
            new ReportItem { header = "IPG Void Payment Time", type = ReportItemTypes.STRING, dataKey   = "ipg_void_payment_time" },
             new ReportItem { header = "IPG Void Status", type = ReportItemTypes.STRING, dataKey   = "ipg_void_status" },
             new ReportItem { header = "IPG Void Tran ID", type = ReportItemTypes.STRING, dataKey   = "ipg_void_tran_id" },
            new ReportItem { header = "Created At", type = ReportItemTypes.STRING, dataKey   = "created_at" },
            new ReportItem { header = "Updated At", type = ReportItemTypes.STRING, dataKey   = "updated_at" }
        };

        /// <summary>
        /// No filtering or sorting happens here, so every transaction becomes exactly one row, in
        /// input order.
        /// </summary>
        public GetThyagaTransactionsResponse(List<ThyagaTransaction> transactions, List<Country> countries, List<MobileUser> mobileUsers, ResponseCode responseCode, HttpStatusCode statusCode)
        {
            // countries and the raw transactions travel unchanged. Country is copied as stored on
            // the transaction and is not turned into a name here, unlike the user report.
            var loggedIn = new { countries = countries, loggedIn = transactions, fields = fields, records = transactions.Select(x => new CustomRecord
            {
                id = x.id,
                user_table_id = x.user_table_id,
                trace = x.trace,
                country = x.country,
                message = x.message,
                mobile_number = x.mobile_number,
                product_id = x.product_id,
                theme_id = x.theme_id,
                receiver_name = x.receiver_name,
                send_later = x.send_later,
                send_at = (!x.send_at.HasValue || x.send_at == DateTime.MinValue) ? "-" : x.send_at?.ToString("yyyy-MM-dd HH:mm:ss"),
                sender_name = x.sender_name,
                via_email = x.via_email,
                via_sms = x.via_sms,
                initiated_time = (x.initiated_time == DateTime.MinValue) ? "-" : x.initiated_time.ToString("yyyy-MM-dd HH:mm:ss"),
                currency_code = x.currency_code,
                amount = string.Format("{0:N4}", x.amount),
                exchange_rate_lkr = string.Format("{0:N4}", x.exchange_rate_lkr),
                ipg_commission = string.Format("{0:N4}", x.ipg_commission),
                bank_charge = string.Format("{0:N4}", x.bank_charge),
                refund_commission = string.Format("{0:N4}", x.refund_commission),
                beneficiary_received_amount_lkr = string.Format("{0:N4}", x.beneficiary_received_amount_lkr),
                card_payment_time = (x.card_payment_time == DateTime.MinValue) ? "-" : x.card_payment_time.ToString("yyyy-MM-dd HH:mm:ss"),
                card_payment_status = x.card_payment_status,
                card_payment_description = x.card_payment_description,
                ipg_transaction_id = x.ipg_transaction_id,
                thyaga_payment_time = (x.thyaga_payment_time == DateTime.MinValue) ? "-" : x.thyaga_payment_time.ToString("yyyy-MM-dd HH:mm:ss"),
                thyaga_payment_status = x.thyaga_payment_status,
                thyaga_payment_description = x.thyaga_payment_description,
                thyaga_transaction_id = x.thyaga_transaction_id,
                ipg_void_payment_time = (x.ipg_void_payment_time == DateTime.MinValue) ? "-" : x.ipg_void_payment_time.ToString("yyyy-MM-dd HH:mm:ss"),
                ipg_void_status = x.ipg_void_status,
                ipg_void_tran_id = x.ipg_void_tran_id,
                uid = mobileUsers.FirstOrDefault(m => m.id == x.user_table_id)?.uid ?? string.Empty,
                created_at = x.created_at.ToString("yyyy-MM-dd HH:mm:ss"),
                updated_at = x.updated_at.ToString("yyyy-MM-dd HH:mm:ss")
            }).ToList() };


            GenerateResponseInt(loggedIn, responseCode, statusCode);
        }

        /// <summary>
        /// Display shape of one row. Dates and amounts are preformatted strings, while product_id,
        /// theme_id and the send flags keep their numeric and bool types.
        /// </summary>
        private class CustomRecord
        {
            public long id { get; set; }
            public string trace { get; set; }
            public string uid { get; set; }
            public string country { get; set; }
            public string message { get; set; }
            public string mobile_number { get; set; }
            public int product_id { get; set; }
            public int theme_id { get; set; }
            public string receiver_name { get; set; }
            /// <summary>
            /// Sent as bool values, though their columns in fields are typed STRING.
            /// </summary>
            public bool send_later { get; set; }
            public string send_at { get; set; }
            public string sender_name { get; set; }
            public bool via_email { get; set; }
            public bool via_sms { get; set; }
            public string currency_code { get; set; }
            public string amount { get; set; }
            public string exchange_rate_lkr { get; set; }
            public string ipg_commission { get; set; }
            public string bank_charge { get; set; }
            public string refund_commission { get; set; }
            public string beneficiary_received_amount_lkr { get; set; }
            public string initiated_time { get; set; }
            public string card_payment_time { get; set; }
            public string card_payment_status { get; set; }
            public string card_payment_description { get; set; }
            public string ipg_transaction_id { get; set; }
            public string thyaga_payment_time { get; set; }
            public string thyaga_payment_status { get; set; }
            public string thyaga_payment_description { get; set; }
            public string thyaga_transaction_id { get; set; }
            public string ipg_void_payment_time { get; set; }
            public string ipg_void_status { get; set; }
            public string ipg_void_tran_id { get; set; }
            public long user_table_id { get; set; }
            public string created_at { get; set; }
            public string updated_at { get; set; }
        }
    }

   
}
