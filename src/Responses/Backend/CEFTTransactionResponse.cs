/*
 * Turns CEFT transaction records into a report payload for a backend table. The constructor maps
 * each transaction to a CustomRecord whose values are all display strings except id, and fills in
 * each row's uid by looking it up among the supplied mobile users. It then bundles the rows with
 * the column definitions in fields and the countries list passed in. The bundle goes to the
 * inherited GenerateResponseInt together with the given response code and HTTP status. The fields
 * list is a field initializer, so it is already built when the constructor body reads it.
 */
using WelreRix.Models.Mobile;
using WelreRix.Models.Transaction;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using System.Net;

namespace WelreRix.Responses.Backend
{
    class CEFTTransactionResponse : BaseResponse
    {
        /// <summary>
        /// Column definitions sent with the rows. Each dataKey equals a CustomRecord property name
        /// and header is the column title, so adding a column needs an entry here, a matching
        /// property and a mapping line in the constructor. The money columns are typed DOUBLE even
        /// though the row values are already formatted strings.
        /// </summary>
        private List<ReportItem> fields = new List<ReportItem>
        {
            new ReportItem {type = ReportItemTypes.STRING, dataKey = "id", header = "ID"},
            new ReportItem {type = ReportItemTypes.STRING, dataKey = "tran_type", header = "Transaction Type"},
            new ReportItem {type = ReportItemTypes.STRING, dataKey = "uid", header = "UID"},
            new ReportItem {type = ReportItemTypes.STRING, dataKey = "trace", header = "Trace Number"},
            new ReportItem {type = ReportItemTypes.STRING, dataKey = "country", header = "Country"},
            new ReportItem {type = ReportItemTypes.STRING, dataKey = "bank_code", header = "Bank Code"},
            new ReportItem {type = ReportItemTypes.STRING, dataKey = "initiated_time", header = "Tran Initiated Time"},
            new ReportItem {type = ReportItemTypes.STRING, dataKey = "account_number", header = "Account Number"},
            new ReportItem {type = ReportItemTypes.STRING, dataKey = "account_type", header = "Account Type"},
            new ReportItem {type = ReportItemTypes.STRING, dataKey = "currency_code", header = "Currency Code"},
            new ReportItem {type = ReportItemTypes.DOUBLE, dataKey = "amount", header = "Amount"},
            new ReportItem {type = ReportItemTypes.DOUBLE, dataKey = "exchange_rate_final", header = "Exchange Rate"},
            new ReportItem {type = ReportItemTypes.DOUBLE, dataKey = "ipg_commission", header = "IPG Commission"},
            new ReportItem {type = ReportItemTypes.DOUBLE, dataKey = "bank_charge", header = "Bank Charge"},
            new ReportItem {type = ReportItemTypes.DOUBLE, dataKey = "beneficiary_received_amount_lkr", header = "Beneficiary Received Amount (LKR)"},
            new ReportItem {type = ReportItemTypes.STRING, dataKey = "card_payment_time", header = "Card Payment Time"},
            new ReportItem {type = ReportItemTypes.STRING, dataKey = "card_payment_status", header = "Card Payment Status"},
            new ReportItem {type = ReportItemTypes.STRING, dataKey = "ceft_payment_time", header = "CEFT Payment Time"},
            new ReportItem {type = ReportItemTypes.STRING, dataKey = "ceft_payment_status", header = "CEFT Payment Status"},
            new ReportItem {type = ReportItemTypes.STRING, dataKey = "ipg_refund_payment_time", header = "IPG Refund Payment Time"},
            new ReportItem {type = ReportItemTypes.STRING, dataKey = "ipg_refund_status", header = "IPG Refund Status"},
            new ReportItem {type = ReportItemTypes.STRING, dataKey = "created_at", header = "Created At"},
            new ReportItem {type = ReportItemTypes.STRING, dataKey = "updated_at", header = "Updated At"}
        };

        /// <summary>
        /// countries is passed through unchanged, with no filtering against the transactions.
        /// mobileUsers is used only to resolve each row's uid. A null transactions list throws
        /// inside Select, and a null mobileUsers list throws once the first row is mapped.
        /// </summary>
        public CEFTTransactionResponse(List<CeftTransaction> transactions, List<Country> countries, List<MobileUser> mobileUsers, ResponseCode responseCode, HttpStatusCode statusCode)
        {
            // A timestamp equal to DateTime.MinValue, the default for an unset DateTime, becomes
            // "-"; any other value is formatted as yyyy-MM-dd HH:mm:ss in 24-hour time. Money
            // values use N4, which gives four decimals with group separators from the current
            // culture; for example, 1234.5 becomes 1,234.5000 under en-US. The uid comes from the
            // first mobile user whose id equals user_table_id, or is an empty string when none
            // matches. That lookup is a linear scan for every row.
            var transactionList = transactions.Select(x => new CustomRecord
            {
                id = x.id,
                tran_type = x.tran_type,
                trace = x.trace,
                country = x.country,
                bank_code = x.bank_code,
                initiated_time = x.initiated_time != DateTime.MinValue ? x.initiated_time.ToString("yyyy-MM-dd HH:mm:ss") : "-",
                account_number = x.account_number,
                account_type = x.account_type,
                currency_code = x.currency_code,
                amount = string.Format("{0:N4}", x.amount),
                exchange_rate_final = string.Format("{0:N4}", x.exchange_rate_final),
                ipg_commission = string.Format("{0:N4}", x.ipg_commission),
                bank_charge = string.Format("{0:N4}", x.bank_charge),
                beneficiary_received_amount_lkr = string.Format("{0:N4}", x.beneficiary_received_amount_lkr),
                card_payment_time = x.card_payment_time != DateTime.MinValue ? x.card_payment_time.ToString("yyyy-MM-dd HH:mm:ss") : "-",
                card_payment_status = x.card_payment_status,
                ceft_payment_time = x.ceft_payment_time != DateTime.MinValue ? x.ceft_payment_time.ToString("yyyy-MM-dd HH:mm:ss") : "-",
                ceft_payment_status = x.ceft_payment_status,
                ipg_refund_payment_time = x.ipg_refund_payment_time != DateTime.MinValue ? x.ipg_refund_payment_time.ToString("yyyy-MM-dd HH:mm:ss") : "-",
                ipg_refund_status = x.ipg_refund_status,
                created_at = x.created_at != DateTime.MinValue ? x.created_at.ToString("yyyy-MM-dd HH:mm:ss") : "-",
                updated_at = x.updated_at != DateTime.MinValue ? x.updated_at.ToString("yyyy-MM-dd HH:mm:ss") : "-",
                uid = mobileUsers.FirstOrDefault(m=>m.id == x.user_table_id)?.uid ?? string.Empty

            }).ToList();

            // The anonymous type's property names, countries, fields and tableData, are the names
            // the three parts are handed over under.
            var responseData = new
            {
                countries,
                fields,
                tableData = transactionList
            };

            // Called last, so the row list and the column list are complete before they are passed
            // to the base class.
            GenerateResponseInt(responseData, responseCode, statusCode);

        }

        /// <summary>
        /// Row shape for tableData. Apart from the numeric id, every value is a pre-formatted
        /// string, so consumers get display text rather than dates or numbers, and "-" marks a time
        /// that was never set.
        /// </summary>
        private class CustomRecord
        {
            public long id { get; set; }
            public string uid { get; set; }
            public string tran_type { get; set; }
            public string trace { get; set; }
            public string country { get; set; }
            public string bank_code { get; set; }
            public string initiated_time { get; set; }
            public string account_number { get; set; }
            public string account_type { get; set; }
            public string currency_code { get; set; }
            public string amount { get; set; }
            public string exchange_rate_final { get; set; }
            public string ipg_commission { get; set; }
            public string bank_charge { get; set; }
            public string beneficiary_received_amount_lkr { get; set; }
            public string card_payment_time { get; set; }
            public string card_payment_status { get; set; }
            public string ceft_payment_time { get; set; }
            public string ceft_payment_status { get; set; }
            public string ipg_refund_payment_time { get; set; }
            public string ipg_refund_status { get; set; }
            public string created_at { get; set; }
            public string updated_at { get; set; }
        }
    }
}
