/*
 * Builds the CEFT transfer transaction report: a list of column descriptors, plus one formatted
 * row per CeftTransaction. The constructor maps every transaction into the private CustomRecord
 * type. Times become "yyyy-MM-dd HH:mm:ss" text or "-" when unset, money fields become
 * four-decimal text, and the try count and refund flag are kept as an int and a bool. Each row's
 * uid comes from the mobile user whose id equals the transaction's user_table_id. Countries, the
 * raw transactions, the column list and the rows then go to the inherited GenerateResponseInt with
 * the supplied response code and HTTP status.
 */
using WelreRix.Models.Mobile;
using WelreRix.Models.Transaction;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using System.Net;

namespace WelreRix.Responses.Backend
{
    /// <summary>
    /// All output is produced inside the constructor through the inherited GenerateResponseInt; the
    /// class keeps no state besides the column list.
    /// </summary>
    internal class GetCEFTTransactionsResponse : BaseResponse
    {
        /// <summary>
        /// Thirty-three columns whose dataKey values spell CustomRecord property names exactly, so
        /// a property rename must be matched here. Unlike the other report lists, five money
        /// columns are typed DOUBLE and the rest STRING.
        /// </summary>
        private List<ReportItem> fields = new List<ReportItem>()
        {
            new ReportItem
            {
                // id is typed STRING here although the row keeps the transaction's long id
                // unchanged.
                type = ReportItemTypes.STRING,
                dataKey = "id",
                header = "ID"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "tran_type",
                header = "Transaction Type"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "uid",
                header = "UID"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "trace",
                header = "Trace Number"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "country",
                header = "Country"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "bank_code",
                header = "Bank Code"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "initiated_time",
                header = "Tran Initiated Time"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "beneficiary_name",
                header = "Beneficiary Name"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "account_number",
                header = "Account Number"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "currency_code",
                header = "Currency Code"
            },
            new ReportItem
            {
                type = ReportItemTypes.DOUBLE,
                dataKey = "amount",
                header = "Amount"
            },
            new ReportItem
            {
                type = ReportItemTypes.DOUBLE,
                dataKey = "exchange_rate_final",
                header = "Exchange Rate"
            },
            new ReportItem
            {
                type = ReportItemTypes.DOUBLE,
                dataKey = "ipg_commission",
                header = "IPG Commission"
            },
            new ReportItem
            {
                type = ReportItemTypes.DOUBLE,
                dataKey = "bank_charge",
                header = "Bank Charge"
            },
            new ReportItem
            {
                type = ReportItemTypes.DOUBLE,
                dataKey = "beneficiary_received_amount_lkr",
                header = "Beneficiary Received Amount (LKR)"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "card_payment_time",
                header = "Card Payment Time"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "card_payment_status",
                header = "Card Payment Status"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "card_payment_description",
                header = "Card Payment Description"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "ipg_transaction_id",
                header = "IPG Transaction ID"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "ceft_payment_time",
                header = "CEFT Payment Time"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "ceft_payment_status",
                header = "CEFT Payment Status"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "ceft_payment_description",
                header = "CEFT Payment Description"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "ceft_transaction_id",
                header = "CEFT Transaction ID"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "ceft_try_count",
                header = "CEFT Try Count"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "ipg_void_payment_time",
                header = "IPG Void Payment Time"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "ipg_void_status",
                header = "IPG Void Status"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "ipg_void_tran_id",
                header = "IPG Void Tran ID"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "ipg_refund_payment_time",
                header = "IPG Refund Payment Time"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "ipg_refund_status",
                header = "IPG Refund Status"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "ipg_refund_tran_id",
                header = "IPG Refund Tran ID"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "refund_requested",
                header = "Refund Requested"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "created_at",
                header = "Created At"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "updated_at",
                header = "Updated At"
            }
        };

        /// <summary>
        /// Row shape for data_list. Most properties are strings so that times and amounts reach the
        /// payload already formatted; id, user_table_id, ceft_try_count and refund_requested keep
        /// their native types.
        /// </summary>
        private class CustomRecord
        {
            public long id { get; set;}
            /// <summary>
            /// Has no column entry; it is the key matched against MobileUser.id to fill uid and is
            /// carried on each row as well.
            /// </summary>
            public long user_table_id { get; set; }
            /// <summary>
            /// string.Empty when no mobile user has an id equal to user_table_id; the first match
            /// wins when several share that id.
            /// </summary>
            public string uid { get; set; }
            public string tran_type { get; set; }
            public string trace { get; set; }
           
            public string country { get; set; }
            public string bank_code { get; set; }
            /// <summary>
            /// "yyyy-MM-dd HH:mm:ss" text, or "-" when the transaction's initiated time equals
            /// DateTime.MinValue.
            /// </summary>
            public string initiated_time { get; set; }
            public string beneficiary_name { get; set; }
            public string account_number { get; set; }
            public string currency_code { get; set; }
            /// <summary>
            /// These five are the columns typed DOUBLE above, yet each holds N4 text with four
            /// decimals and culture group separators. For example, 0.5 becomes "0.5000" and
            /// 12345.678 becomes "12,345.6780" under an English culture.
            /// </summary>
            public string amount { get; set; }
            public string exchange_rate_final { get; set; }
            public string ipg_commission { get; set; }
            public string bank_charge { get; set; }
            public string beneficiary_received_amount_lkr { get; set; }


            /// <summary>
            /// Although marked nullable, card_payment_time always receives formatted text or "-"
            /// from the mapping. The status and description below are copied as the transaction
            /// holds them.
            /// </summary>
            public string? card_payment_time { get; set; }
            public string? card_payment_status { get; set; }
            public string? card_payment_description { get; set; }
            public string ipg_transaction_id { get; set; }

            /// <summary>
            /// Same rule as the other times: "-" for DateTime.MinValue, otherwise second-precision
            /// text.
            /// </summary>
            public string ceft_payment_time { get; set; }
            public string ceft_payment_status { get; set; }
            public string ceft_payment_description { get; set; }
            public string ceft_transaction_id { get; set; }
            /// <summary>
            /// Kept as an int and copied unchanged, although its column entry is typed STRING.
            /// </summary>
            public int ceft_try_count { get; set; }

            public string? ipg_void_payment_time { get; set; }
            public string ipg_void_status { get; set; }
            public string ipg_void_tran_id { get; set; }
            /// <summary>
            /// The refund time follows the DateTime.MinValue-to-"-" rule; the refund status and
            /// tran id are copied unchanged.
            /// </summary>
            public string? ipg_refund_payment_time { get; set; }
            public string? ipg_refund_status { get; set; }
            public string ipg_refund_tran_id { get; set; }
            /// <summary>
            /// A bool copied straight from the transaction, while its column is typed STRING.
            /// </summary>
            public bool refund_requested { get; set; }
            /// <summary>
            /// created_at and updated_at are formatted with no DateTime.MinValue check, so an unset
            /// value shows as "0001-01-01 00:00:00" rather than "-".
            /// </summary>
            public string created_at { get; set; }
            public string updated_at { get; set; }
        }

        /// <summary>
        /// transactions must be non-null for Select. mobileUsers is read only while rows are
        /// mapped, so with no transactions it is never touched.
        /// </summary>
        public GetCEFTTransactionsResponse(List<CeftTransaction> transactions, List<Country> countries, List<MobileUser> mobileUsers, ResponseCode responseCode, HttpStatusCode statusCode)
        {
            // ToList evaluates the mapping immediately, so every uid lookup and format call
            // happens before the payload is handed over. An empty list yields an empty data_list
            // with the full header list.
            var dataList = transactions.Select(x =>
            {
                // Each uid lookup scans mobileUsers from the start, giving cost proportional to
                // transactions times users. A missing user yields string.Empty, never null,
                // through the ?. and ?? pair.
                return new CustomRecord
                {
                    id = x.id,
                    tran_type = x.tran_type,
                    trace = x.trace,
                    country = x.country,
                    bank_code = x.bank_code,
                    initiated_time = x.initiated_time != DateTime.MinValue ? x.initiated_time.ToString("yyyy-MM-dd HH:mm:ss") : "-",
                    beneficiary_name = x.beneficiary_name,
                    account_number = x.account_number,
                    currency_code = x.currency_code,
                    amount = string.Format("{0:N4}", x.amount),
                    exchange_rate_final = string.Format("{0:N4}", x.exchange_rate_final),
                    ipg_commission = string.Format("{0:N4}", x.ipg_commission),
                    bank_charge = string.Format("{0:N4}", x.bank_charge),
                    beneficiary_received_amount_lkr = string.Format("{0:N4}", x.beneficiary_received_amount_lkr),
                    card_payment_time = x.card_payment_time != DateTime.MinValue ? x.card_payment_time.ToString("yyyy-MM-dd HH:mm:ss") : "-",
                    card_payment_status = x.card_payment_status,
                    card_payment_description = x.card_payment_description,
                    ipg_transaction_id = x.ipg_transaction_id,
                    ceft_payment_time = x.ceft_payment_time != DateTime.MinValue ? x.ceft_payment_time.ToString("yyyy-MM-dd HH:mm:ss") : "-",
                    ceft_payment_status = x.ceft_payment_status,
                    ceft_payment_description = x.ceft_payment_description,
                    ceft_transaction_id = x.ceft_transaction_id,
                    ceft_try_count = x.ceft_try_count,
                    ipg_void_payment_time = x.ipg_void_payment_time != DateTime.MinValue ? x.ipg_void_payment_time.ToString("yyyy-MM-dd HH:mm:ss") : "-",
                    ipg_void_status = x.ipg_void_status,
                    ipg_void_tran_id = x.ipg_void_tran_id,
                    ipg_refund_payment_time = x.ipg_refund_payment_time != DateTime.MinValue ? x.ipg_refund_payment_time.ToString("yyyy-MM-dd HH:mm:ss") : "-",
                    ipg_refund_status = x.ipg_refund_status,
                    ipg_refund_tran_id = x.ipg_refund_tran_id,
                    refund_requested = x.refund_requested,
                    user_table_id = x.user_table_id,
                    uid = mobileUsers.FirstOrDefault(m => m.id == x.user_table_id)?.uid ?? string.Empty,
                    created_at = x.created_at.ToString("yyyy-MM-dd HH:mm:ss"),
                    updated_at = x.updated_at.ToString("yyyy-MM-dd HH:mm:ss")
                };
            }).ToList();

            // Sends both the untouched CeftTransaction list and the formatted rows; only
            // data_list's keys are described by headers, and countries passes through unchanged.
            GenerateResponseInt(new
            {
                countries = countries,
                transactions = transactions,
                headers = fields,
                data_list = dataList
            }, responseCode, statusCode);
        }
    }
}
