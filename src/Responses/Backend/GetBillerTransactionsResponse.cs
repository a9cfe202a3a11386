/*
 * Builds the bill-payment transaction report: a fixed list of column descriptors, plus one flat,
 * text-formatted row per transaction. The constructor maps each transaction into the private
 * CustomRecord type. It turns times into "yyyy-MM-dd HH:mm:ss" strings and money into four-decimal
 * strings, and fills each row's uid by finding the owner among the supplied mobile users. It then
 * passes countries, the raw transactions, the column list and the rows to the inherited
 * GenerateResponseInt, with the caller's response code and HTTP status. The only field the class
 * declares is the column list, which is rebuilt for every instance.
 */
using WelreRix.Models.Mobile;
using WelreRix.Models.Transaction;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using System.Net;

namespace WelreRix.Responses.Backend
{
    /// <summary>
    /// Constructing the object is what produces the response, because the constructor ends by
    /// handing the finished payload to the inherited GenerateResponseInt.
    /// </summary>
    internal class GetBillerTransactionsResponse : BaseResponse
    {
        /// <summary>
        /// Each dataKey matches a CustomRecord property name letter for letter, and header is its
        /// label; the list order is the order the headers take in the payload. Renaming a property
        /// without updating its dataKey here breaks that pairing. All 28 entries are typed STRING.
        /// </summary>
        private List<ReportItem> fields = new List<ReportItem>()
        {
            new ReportItem
            {
                // id comes first and is typed STRING, yet the row holds it as a long copied
                // unchanged from the transaction.
                type = ReportItemTypes.STRING,
                dataKey = "id",
                header = "ID"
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
                dataKey = "uid",
                header = "UID"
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
                dataKey = "account_number",
                header = "Account  Number"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "biller_code",
                header = "Biller Code"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "biller_name",
                header = "Biller Name"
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
                dataKey = "currency_code",
                header = "Currency Code"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "amount",
                header = "Amount"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "exchange_rate_lkr",
                header = "Exchange Rate (LKR)"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "ipg_commission",
                header = "IPG Commission"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "bank_charge",
                header = "Bank Charge"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "refund_commission",
                header = "Refund Commission"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "beneficiary_received_amount_lkr",
                header = "Beneficiary Received Amount"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "bill_payment_time",
                header = "Bill Payment Time"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "bill_payment_status",
                header = "Bill Payment Status"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "bill_payment_description",
                header = "Bill Payment Description"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "bill_transaction_id",
                header = "Bill Transaction ID"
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
         /// One report row, built only by the constructor's mapping. Every property except id and
         /// user_table_id is a string, so the formatting of times and amounts is fixed here rather
         /// than left to whatever reads data_list.
         /// </summary>
         private class CustomRecord
        {
            public long id { get; set;}
            public string trace { get; set; }

            /// <summary>
            /// Not taken from BillTransaction: it is filled from the MobileUser whose id equals
            /// user_table_id, or string.Empty when no user matches.
            /// </summary>
            public string uid { get; set; }

            public string country { get; set; }
            public string account_number { get; set; }
            public string biller_code { get; set; }
            public string biller_name { get; set; }
            /// <summary>
            /// This and the later time columns hold "yyyy-MM-dd HH:mm:ss" text, or "-" when the
            /// source equals DateTime.MinValue, the default of an unset DateTime. HH is the 24-hour
            /// hour, so a 2:07:09 PM time shows as "14:07:09".
            /// </summary>
            public string initiated_time { get; set; }
            public string card_payment_time { get; set; }
            public string card_payment_status { get; set; }
            public string card_payment_description { get; set; }
            public string ipg_transaction_id { get; set; }
            public string currency_code { get; set; }
            /// <summary>
            /// Money columns hold N4 text: four decimals with the current culture's group
            /// separators. For example, 1234.5 becomes "1,234.5000" under an English culture.
            /// </summary>
            public string amount { get; set; }
            public string exchange_rate_lkr { get; set; }
            public string ipg_commission { get; set; }
            public string bank_charge { get; set; }
            public string refund_commission { get; set; }
            public string beneficiary_received_amount_lkr { get; set; }
            public string bill_payment_time { get; set; }
            public string bill_payment_status { get; set; }
            public string bill_payment_description { get; set; }
            public string bill_transaction_id { get; set; }
            public string ipg_void_payment_time { get; set; }
            public string ipg_void_status { get; set; }
            public string ipg_void_tran_id { get; set; }

            /// <summary>
            /// Has no entry in the column list; it is the key the uid lookup uses and rides along
            /// on each row.
            /// </summary>
            public long user_table_id { get; set; }

            /// <summary>
            /// Unlike the other time columns, these two get no DateTime.MinValue check, so an unset
            /// value renders as "0001-01-01 00:00:00".
            /// </summary>
            public string created_at { get; set; }
            public string updated_at { get; set; }
        }

        /// <summary>
        /// transactions must not be null, since Select throws on a null source. mobileUsers is
        /// searched once per transaction, so a null list throws only when there is at least one
        /// transaction.
        /// </summary>
        public GetBillerTransactionsResponse(List<BillTransaction> transactions, List<Country> countries, List<MobileUser> mobileUsers, ResponseCode responseCode, HttpStatusCode statusCode)
        {
            // ToList runs the mapping now, so all lookups and formatting finish before
            // GenerateResponseInt is called. An empty transactions list gives an empty data_list
            // while the headers are still sent.
            var dataList = transactions.Select(x =>
            {
                // uid is found by a linear scan of mobileUsers for each transaction, so the cost
                // grows with transactions times users. If two users share an id, the first wins. A
                // user_table_id of 7 with no user whose id is 7 gives "".
                return new CustomRecord
                {
                    id = x.id,
                    country = x.country,
                    user_table_id = x.user_table_id,
                    trace = x.trace,
                    biller_code = x.biller_code,
                    biller_name = x.biller_name,
                    initiated_time = x.initiated_time != DateTime.MinValue ? x.initiated_time.ToString("yyyy-MM-dd HH:mm:ss") : "-",
                    account_number = x.account_number,
                    currency_code = x.currency_code,
                    amount = string.Format("{0:N4}", x.amount),
                    exchange_rate_lkr = string.Format("{0:N4}", x.exchange_rate_lkr),
                    ipg_commission = string.Format("{0:N4}", x.ipg_commission),
                    bank_charge = string.Format("{0:N4}", x.bank_charge),
                    refund_commission = string.Format("{0:N4}", x.refund_commission),
                    beneficiary_received_amount_lkr = string.Format("{0:N4}", x.beneficiary_received_amount_lkr),
                    card_payment_time = x.card_payment_time != DateTime.MinValue ? x.card_payment_time.ToString("yyyy-MM-dd HH:mm:ss") : "-",
                    card_payment_status = x.card_payment_status,
                    card_payment_description = x.card_payment_description,
                    ipg_transaction_id = x.ipg_transaction_id,
                    bill_payment_time = x.bill_payment_time != DateTime.MinValue ? x.bill_payment_time.ToString("yyyy-MM-dd HH:mm:ss") : "-",
                    bill_payment_status = x.bill_payment_status,
                    bill_payment_description = x.bill_payment_description,
                    bill_transaction_id = x.bill_transaction_id,
                    ipg_void_payment_time = x.ipg_void_payment_time != DateTime.MinValue ? x.ipg_void_payment_time.ToString("yyyy-MM-dd HH:mm:ss") : "-",
                    ipg_void_status = x.ipg_void_status,
                    ipg_void_tran_id = x.ipg_void_tran_id,
                    uid = mobileUsers.FirstOrDefault(m => m.id == x.user_table_id)?.uid ?? string.Empty,
                    created_at = x.created_at.ToString("yyyy-MM-dd HH:mm:ss"),
                    updated_at = x.updated_at.ToString("yyyy-MM-dd HH:mm:ss")
                };
            }).ToList();

            // The raw transactions go out next to the formatted data_list, so each record travels
            // in both forms, and headers describes only data_list's keys.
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
