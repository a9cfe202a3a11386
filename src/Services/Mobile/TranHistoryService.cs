/*
 * Builds a signed-in user's payment history for the mobile app from stored transaction records.
 * CEFTHistory covers transfers, and OtherHistory merges bill payments, Thyaga and e-channelling
 * records. Both select rows by the request's user id, using either a trailing day range or one
 * calendar day. Each row is mapped to a MobileTranHistoryData whose status is forced to FAILED
 * whenever the card payment did not succeed, with type-specific details in an anonymous Data
 * object. The result is sorted newest first and returned under the key history.
 */
using WelreRix.Persistance;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using WelreRix.Requests.Mobile;
using WelreRix.Models.Mobile;
using WelreRix.Models.Transaction;
using WelreRix.Data;
using Logger_.NET_;
using DirectPay;
using Microsoft.EntityFrameworkCore;

namespace WelreRix.Services.Mobile
{
    internal class TranHistoryService :ITranHistoryService
    {
        private IApplicationDBContext _dbContext;
        private Log _log;

        public TranHistoryService(IApplicationDBContext dBContext, Log log)
        {
            _dbContext = dBContext;
            _log = log;
        }

        //ceft history
        public async Task<BaseResponse> CEFTHistory(MobileGetTranHistoryRequest request)
        {
            var dbTran = new List<CeftTransaction>();
            // A non-zero range counts back whole days from today's midnight. With range 7, only
            // rows initiated strictly after midnight seven days before today are kept. A zero
            // range uses request.date instead.
            if (request.range != 0)
            {
                dbTran = _dbContext.CeftTransactions.Where(x => x.user_table_id == request.Auth.Id).Where(x => x.initiated_time > DateTime.Today.AddDays(-request.range)).ToList();
            }
            else
            {
                // The day runs from midnight up to, but not including, the next midnight.
                dbTran = _dbContext.CeftTransactions.Where(x => x.user_table_id == request.Auth.Id)
                    .Where(x => x.initiated_time >= request.date.Date)
                    .Where(x => x.initiated_time < request.date.Date.AddDays(1)).ToList();
            }

            // Banks are read once in full and then matched in memory for each row by bank_code. An
            // unmatched code gives an empty bank name rather than an error.
            var banks = _dbContext.Banks.ToList();

            var data = new List<MobileTranHistoryData>();

            foreach(var item in dbTran)
            {
                // Lower-casing makes the match against the two not-found messages
                // case-insensitive. A null description counts as a valid account.
                var invalidAccount = item.ceft_payment_description != null ? item.ceft_payment_description.ToLower() == "account details not found" || item.ceft_payment_description.ToLower() == "invalid account number" : false;
                // Either a successful void or a successful refund counts as refunded.
                var refunded = item.ipg_void_status == TransactionStatus.SUCCESS || item.ipg_refund_status == TransactionStatus.SUCCESS;
                // A paid card with a failed transfer, not yet voided or refunded and not yet
                // requested, is the case that may still be refunded.
                var canRefund = item.card_payment_status == TransactionStatus.SUCCESS && item.ceft_payment_status == TransactionStatus.FAILED && !refunded && !item.refund_requested;
                var bank = banks.Where(x => x.bank_code == item.bank_code).FirstOrDefault();
                var bankname = bank == null ? "" : bank.bank_name;
                // A transfer still shows as PENDING while it has not succeeded, has been tried
                // fewer than 3 times, has a valid account and the card was paid. For example, with
                // the card paid, the transfer FAILED and try count 2, the row shows PENDING. With
                // try count 3, it shows the stored FAILED.
                var status = item.ceft_payment_status != TransactionStatus.SUCCESS && item.ceft_try_count < 3 && !invalidAccount && item.card_payment_status == TransactionStatus.SUCCESS ? TransactionStatus.PENDING : item.ceft_payment_status;
                // An unpaid card overrides every other rule, so the transfer status does not
                // matter then.
                if (item.card_payment_status != TransactionStatus.SUCCESS)
                {
                    status = TransactionStatus.FAILED;
                }
                // Reference prefixes the trace with LC. Refunded is reported only once a refund
                // has been requested, and is false otherwise. Data's amount shows the
                // beneficiary's received amount when it is non-zero, and otherwise the displayed
                // amount.
                var transaction = new MobileTranHistoryData
                {
                    Id = item.id,
                    HistoryType = TransactionHistoryTypes.CEFT,
                    Reference = "LC" + item.trace,
                    Status = status,
                    Account = item.account_number,
                    CurrencyCode = item.currency_code,
                    Amount = item.amount.ToString(),
                    Date = item.initiated_time,
                    RefundRequested = item.refund_requested,
                    InvalidAccount = invalidAccount,
                    Refunded = item.refund_requested ? refunded : false,
                    SenderCard = item.card_brand,
                    CanRefund = canRefund,
                    Data = new
                    {
                        nickname = item.nickname,
                        benificiaryName = item.beneficiary_name,
                        bankName = bankname,
                        bankImage = "/Images/Bank/" + item.bank_code + ".jpg",
                        amount = item.beneficiary_received_amount_lkr != 0 ? item.beneficiary_received_amount_lkr.ToString() : item.displayed_amount_lkr.ToString()
                    }
                };

                data.Add(transaction);
            }

            // Rows are sorted in memory by initiated time after mapping, so the newest transfer
            // comes first.
            data = data.OrderByDescending(x => x.Date).ToList();

            return await BaseResponse.GenerateResponseAsync(new { history = data }, ResponseCode.SUCCESS, System.Net.HttpStatusCode.OK);
        }

        //other history
        public async Task<BaseResponse> OtherHistory(MobileGetTranHistoryRequest request)
        {
            var dbBillTran = new List<BillTransaction>();
            var dbThyagaTran = new List<ThyagaTransaction>();
            var dbEcTran = new List<EchannellingTransaction>();
            var data = new List<MobileTranHistoryData>();

            // The same window rules as in CEFTHistory apply to each of the three tables, with one
            // query per table.
            if (request.range != 0)
            {
                dbBillTran = _dbContext.BillTransactions.Where(x => x.user_table_id == request.Auth.Id).Where(x => x.initiated_time > DateTime.Today.AddDays(-request.range) ).ToList();
                dbThyagaTran = _dbContext.ThyagaTransactions.Where(x => x.user_table_id == request.Auth.Id).Where(x => x.initiated_time > DateTime.Today.AddDays(-request.range) ).ToList();
                dbEcTran = _dbContext.EchannellingTransactions.Where(x => x.user_table_id == request.Auth.Id).Where(x => x.initiated_time > DateTime.Today.AddDays(-request.range)).ToList();
            }
            else
            {
                dbBillTran = _dbContext.BillTransactions.Where(x => x.user_table_id == request.Auth.Id)
                    .Where(x => x.initiated_time >= request.date.Date)
                    .Where(x => x.initiated_time < request.date.Date.AddDays(1)).ToList();

                dbThyagaTran = _dbContext.ThyagaTransactions.Where(x => x.user_table_id == request.Auth.Id)
                    .Where(x => x.initiated_time >= request.date.Date)
                    .Where(x => x.initiated_time < request.date.Date.AddDays(1)).ToList();

                dbEcTran = _dbContext.EchannellingTransactions.Where(x => x.user_table_id == request.Auth.Id)
                    .Where(x => x.initiated_time >= request.date.Date)
                    .Where(x => x.initiated_time < request.date.Date.AddDays(1)).ToList();
            }

            // Unlike transfers, these rows have no pending rule. When the card was paid, the
            // stored status of the bill payment itself is shown as it stands. Refunded is always
            // false, and CanRefund is left at its default.
            foreach (var item in dbBillTran)
            {
                var transaction = new MobileTranHistoryData
                {
                    Id = item.id,
                    HistoryType = TransactionHistoryTypes.BILL_PAYMENT,
                    Reference = item.trace,
                    Status = item.card_payment_status != TransactionStatus.SUCCESS ? TransactionStatus.FAILED : item.bill_payment_status,
                    Account = item.account_number,
                    CurrencyCode = item.currency_code,
                    Amount = item.amount.ToString(),
                    Date = item.initiated_time,
                    SenderCard = item.card_brand,
                    Refunded = false,
                    Data = new { billerName = item.biller_name, billerCode = item.biller_code, nickname = item.nickname, billerImage = "/Images/Bill/Billers/" + item.biller_code + ".png", amount = item.beneficiary_received_amount_lkr.ToString() }
                };

                data.Add(transaction);
            }

            // For Thyaga rows, Account holds the mobile number, and Data carries the receiver name
            // and the Thyaga transaction id.
            foreach (var item in dbThyagaTran)
            {
                var transaction = new MobileTranHistoryData
                {
                    Id = item.id,
                    HistoryType = TransactionHistoryTypes.THYAGA,
                    Reference = item.trace,
                    Status = item.card_payment_status != TransactionStatus.SUCCESS ? TransactionStatus.FAILED : item.thyaga_payment_status,
                    Account = item.mobile_number,
                    CurrencyCode = item.currency_code,
                    Amount = item.amount.ToString(),
                    SenderCard = item.card_brand,
                    Date = item.initiated_time,
                    Refunded = false,
                    Data = new {receiverName = item.receiver_name, tranactionId = item.thyaga_transaction_id, amount = item.beneficiary_received_amount_lkr.ToString()}
                };

                data.Add(transaction);
            }

            foreach(var item in dbEcTran)
            {
                // Account holds the patient's mobile number. feeDetails adds the IPG commission
                // and the bank charge, converts the sum at the LKR exchange rate and rounds it to
                // 2 places. For example, (1.25 + 0.50) × 300.123 = 525.21525, which rounds to
                // 525.22. The charge fields and the total are passed on as stored.
                var transaction = new MobileTranHistoryData
                {
                    Id = item.id,
                    HistoryType = TransactionHistoryTypes.ECHANNELLING,
                    Reference = item.trace,
                    Status = item.card_payment_status != TransactionStatus.SUCCESS ? TransactionStatus.FAILED : item.ec_booking_status,
                    Account = item.patient_mobile,
                    CurrencyCode = item.currency_code,
                    Amount = item.amount.ToString(),
                    SenderCard = item.card_brand,
                    Date = item.initiated_time,
                    Refunded = false,
                    Data = new { 
                        patientName = item.patient_name, 
                        patientNo = item.patient_no, 
                        startTime = item.start_time, 
                        appointmentDate = item.appointment_date,
                        hospitalCharge = item.hospital_charge_lkr.ToString(), 
                        doctorCharge = item.doctor_charge_lkr.ToString(), 
                        ecCharge = item.ec_charge_lkr.ToString(), 
                        total = item.total_lkr.ToString(),
                        feeDetails = Math.Round((item.ipg_commission + item.bank_charge) * item.exchange_rate_lkr, 2).ToString(),
                        ecTranId = item.ec_transaction_id
                    }
                };

                data.Add(transaction);
            }

            // All three kinds are merged into one list before sorting, so the history is ordered
            // newest first across types, not grouped by type.
            data = data.OrderByDescending(x => x.Date).ToList();
            return await BaseResponse.GenerateResponseAsync(new { history = data }, ResponseCode.SUCCESS, System.Net.HttpStatusCode.OK);
        }
    }
}
