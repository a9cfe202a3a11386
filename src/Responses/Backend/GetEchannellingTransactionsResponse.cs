/*
 * Builds the e-channelling appointment transaction report: column descriptors, plus one
 * text-formatted row per EchannellingTransaction. The constructor maps each transaction into the
 * private CustomRecord type. Appointment details are copied as they are, nine money fields become
 * four-decimal strings, and four event times become "yyyy-MM-dd HH:mm:ss" text or "-" when unset.
 * Each row's uid is looked up among the supplied mobile users by user_table_id. The rows, the
 * column list, countries and the raw transactions then go to the inherited GenerateResponseInt
 * with the caller's response code and HTTP status.
 */
using WelreRix.Models.Mobile;
using WelreRix.Models.Transaction;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using System.Net;

namespace WelreRix.Responses.Backend
{
    /// <summary>
    /// Constructing the object produces the response; the constructor's final call to the inherited
    /// GenerateResponseInt carries the whole payload.
    /// </summary>
    internal class GetEchannellingTransactionsResponse : BaseResponse
    {
        /// <summary>
        /// Thirty-four columns, all typed STRING, whose dataKey values equal CustomRecord property
        /// names, so a property and its key must change together. The list order is the order of
        /// headers in the payload.
        /// </summary>
        private List<ReportItem> fields = new List<ReportItem>()
        {
            new ReportItem
            {
                // id leads the list and is typed STRING, while the row keeps the transaction's
                // long id as is.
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
                header = "Uid"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "ec_transaction_id",
                header = "Echannelling Reference"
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
                dataKey = "patient_name",
                header = "Patient Name"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "patient_mobile",
                header = "Patient Mobile"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "hospital_name",
                header = "Hospital Name"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "doctor_name",
                header = "Doctor Name"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "appointment_day",
                header = "Appointment Day"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "appointment_date",
                header = "Appointment Date"
            },
           new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "start_time",
                header = "Start Time"
            },
           new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "currency_code",
                header = "Currency Code"
            }, new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "amount",
                header = "Amount"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "hospital_charge_lkr",
                header = "Hospital Charge (LKR)"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "doctor_charge_lkr",
                header = "Doctor Charge (LKR)"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "ec_charge_lkr",
                header = "EChannelling Charge (LKR)"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "total_lkr",
                header = "Total (LKR)"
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
                dataKey = "ec_booking_time",
                header = "EChannelling Booking Time"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "ec_booking_status",
                header = "EChannelling Booking Status"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "ec_booking_description",
                header = "EChannelling Booking Description"
            },
            new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "ipg_void_payment_time",
                header = "IPG Void Payment Time"
            }, new ReportItem
            {
                type = ReportItemTypes.STRING,
                dataKey = "ipg_void_status",
                header = "IPG Void Payment Status"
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
        /// Row type for data_list. It carries patient_uid and user_table_id, which have no column
        /// entries, so they appear in each row without a header describing them.
        /// </summary>
        private class CustomRecord
        {
            public long id { get; set;}
            /// <summary>
            /// trace and ec_transaction_id are copied directly from the transaction without
            /// reformatting.
            /// </summary>
            public string trace { get; set; }

            /// <summary>
            /// Filled from the MobileUser with id equal to user_table_id, or string.Empty if none
            /// exists; a duplicate id resolves to the first user in the list.
            /// </summary>
            public string uid { get; set; }
            public string ec_transaction_id { get; set; }
            public string country { get; set; }
            public string patient_name { get; set; }
            public string patient_mobile { get; set; }
            /// <summary>
            /// Copied from the transaction but absent from the column list.
            /// </summary>
            public string patient_uid { get; set; }
            public string hospital_name { get; set; }
            public string doctor_name { get; set; }
            /// <summary>
            /// The appointment day, date and start time are already strings on the transaction and
            /// are copied without any date parsing or MinValue check.
            /// </summary>
            public string appointment_day { get; set; }
            public string appointment_date { get; set; }
            public string start_time { get; set; }
            public string currency_code { get; set; }
            /// <summary>
            /// This and the next eight money fields hold N4 text: four decimals with the current
            /// culture's group separators. For example, 2500 becomes "2,500.0000" under an English
            /// culture.
            /// </summary>
            public string amount { get; set; }
            public string hospital_charge_lkr { get; set; }
            public string doctor_charge_lkr { get; set; }
            public string ec_charge_lkr { get; set; }
            /// <summary>
            /// Formatted from the transaction's own total_lkr value like the other amounts; nothing
            /// here adds up the charges.
            /// </summary>
            public string total_lkr { get; set; }
            public string exchange_rate_lkr { get; set; }
            public string ipg_commission { get; set; }
            public string bank_charge { get; set; }
            public string refund_commission { get; set; }

            /// <summary>
            /// initiated_time, card_payment_time, ec_booking_time and ipg_void_payment_time hold
            /// "yyyy-MM-dd HH:mm:ss" text, or "-" when the source equals DateTime.MinValue.
            /// </summary>
            public string initiated_time { get; set; }

            public string card_payment_time { get; set; }
            public string card_payment_status { get; set; }
            public string card_payment_description { get; set; }

            /// <summary>
            /// The booking time follows the same "-" rule for unset values; the booking status and
            /// description are copied unchanged.
            /// </summary>
            public string ec_booking_time { get; set; }
            public string ec_booking_status { get; set; }
            public string ec_booking_description { get; set; }

            public string ipg_void_payment_time { get; set; }
            public string ipg_void_status { get; set; }
            public string ipg_void_tran_id { get; set; }
            /// <summary>
            /// Key for the uid lookup; kept on the row even though no header lists it.
            /// </summary>
            public long user_table_id { get; set; }
            /// <summary>
            /// Formatted without a DateTime.MinValue check, so an unset creation or update time
            /// shows as "0001-01-01 00:00:00".
            /// </summary>
            public string created_at { get; set; }
            public string updated_at { get; set; }
        }

        /// <summary>
        /// transactions must be non-null because Select throws on a null source. A null mobileUsers
        /// throws only once a row is mapped, so it passes when transactions is empty.
        /// </summary>
        public GetEchannellingTransactionsResponse(List<EchannellingTransaction> transactions, List<Country> countries, List<MobileUser> mobileUsers, ResponseCode responseCode, HttpStatusCode statusCode)
        {
            // ToList makes the mapping run here in the constructor, so all formatting and lookups
            // are complete before GenerateResponseInt. No transactions means an empty data_list,
            // but headers still carries all 34 columns.
            var dataList = transactions.Select(x =>
            {
                // The uid lookup is a linear FirstOrDefault over mobileUsers for every
                // transaction, so n transactions and m users cost about n times m comparisons. A
                // user_table_id with no match gives "" rather than null.
                return new CustomRecord
                {
                    id = x.id,
                    trace = x.trace,
                    country = x.country,
                    ec_transaction_id = x.ec_transaction_id,
                    patient_name = x.patient_name,
                    patient_mobile = x.patient_mobile,
                    patient_uid = x.patient_uid,
                    hospital_name = x.hospital_name,
                    doctor_name = x.doctor_name,
                    appointment_day = x.appointment_day,
                    appointment_date = x.appointment_date,
                    start_time = x.start_time,
                    currency_code = x.currency_code,
                    amount = string.Format("{0:N4}", x.amount),
                    hospital_charge_lkr = string.Format("{0:N4}", x.hospital_charge_lkr),
                    doctor_charge_lkr = string.Format("{0:N4}", x.doctor_charge_lkr),
                    ec_charge_lkr = string.Format("{0:N4}", x.ec_charge_lkr),
                    total_lkr = string.Format("{0:N4}", x.total_lkr),
                    exchange_rate_lkr = string.Format("{0:N4}", x.exchange_rate_lkr),
                    ipg_commission = string.Format("{0:N4}", x.ipg_commission),
                    bank_charge = string.Format("{0:N4}", x.bank_charge),
                    refund_commission = string.Format("{0:N4}", x.refund_commission),
                    initiated_time = x.initiated_time != DateTime.MinValue ? x.initiated_time.ToString("yyyy-MM-dd HH:mm:ss") : "-",
                    card_payment_time = x.card_payment_time != DateTime.MinValue ? x.card_payment_time.ToString("yyyy-MM-dd HH:mm:ss") : "-",
                    card_payment_status = x.card_payment_status,
                    card_payment_description = x.card_payment_description,
                    ec_booking_time = x.ec_booking_time != DateTime.MinValue ? x.ec_booking_time.ToString("yyyy-MM-dd HH:mm:ss") : "-",
                    ec_booking_status = x.ec_booking_status,
                    ec_booking_description = x.ec_booking_description,
                    ipg_void_payment_time = x.ipg_void_payment_time != DateTime.MinValue ? x.ipg_void_payment_time.ToString("yyyy-MM-dd HH:mm:ss") : "-",
                    ipg_void_status = x.ipg_void_status,
                    ipg_void_tran_id = x.ipg_void_tran_id,
                    user_table_id = x.user_table_id,
                    uid = mobileUsers.FirstOrDefault(m => m.id == x.user_table_id)?.uid ?? string.Empty,
                    created_at = x.created_at.ToString("yyyy-MM-dd HH:mm:ss"),
                    updated_at = x.updated_at.ToString("yyyy-MM-dd HH:mm:ss")
                };
            }).ToList();

            // Returns the raw EchannellingTransaction list alongside the formatted data_list, so
            // each transaction appears twice, once unformatted; headers covers only the formatted
            // rows.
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
