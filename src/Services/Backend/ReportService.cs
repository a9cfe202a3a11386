/*
 * Builds CEFT settlement records from eligible transactions and serves settlement and activity-log
 * reports from the injected database context. The two generation methods select transactions from
 * before today that meet these conditions: the card payment succeeded, the transaction was not
 * voided or refunded, it has not been settled and it is not yet flagged. Each selected transaction
 * goes through the commission engine, which yields one settlement row per transaction to insert or
 * update, and everything is written in a single save. The two read methods return settlement rows
 * for one batch date, filtered by transaction type. They also list the enabled providers whose
 * unlocked currency rate was not updated today. The activity report returns log entries in a time
 * window, newest first, optionally narrowed to one user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using WelreRix.Data;
using WelreRix.Requests.Backend;
using WelreRix.Persistance;
using WelreRix.Models.Transaction;
using WelreRix.Models.Backend;
using Logger_.NET_;
using System.Net.Mail;
using WelreRix.Responses.Backend;
using WelreRix.Models.Mobile;
using System.Reflection;
using System.Net;
using EChannelling;
using Newtonsoft.Json;
using EvvoLor.Helpers.Timers;

namespace WelreRix.Services.Backend
{
    /// <summary>
    /// All reads and writes go through the injected context, and changes made to tracked entities
    /// inside the loops are persisted only by the later SaveChangesAsync call.
    /// </summary>
    internal class ReportService: IReportService
    {

        private IApplicationDBContext _dbContext;
        private ICommissionEngine _commissionEngine;
        private Log _log;
        private ICEFTFundTransferTimer _ceftfundTransferTimer;

        public ReportService(IApplicationDBContext dBContext, Log log, ICommissionEngine commissionEngine, ICEFTFundTransferTimer ceftFundTransferTimer)
        {
            _dbContext = dBContext;
            _log = log;
            _commissionEngine = commissionEngine;
            _ceftfundTransferTimer = ceftFundTransferTimer;
        }

        /// <summary>
        /// Handles every transaction type except INSTANT. It returns Success when at least one
        /// transaction was selected, and NoTransactions with code 36865 and status 422 when none
        /// was. Any exception returns Exception with status 422, and because the save sits after
        /// the loop, an exception part way through reaches no save in this call.
        /// </summary>
        public async Task<BaseResponse> GenerateCEFTSettlementReport(BaseRequest request)
        {
            var start = "==== CEFT Settlement Report Generation START ==== ";
            var end = "==== CEFT Settlement Report Generation END ==== ";

            _log.Info(this.ToString(), start);
            _log.Info("Request Data", request);

            // The cutoff is midnight at the start of the local current day, so only transactions
            // initiated on earlier days qualify and today's are left for a later run.
            DateTime beforeDate = System.DateTime.Now.Date;
            bool hasTrans = false;

            try
            {

                // The report_generated flag, set further down and saved with the settlement rows,
                // is what keeps the same transaction from being selected by the next run.
                var t = _dbContext.CeftTransactions.Where(x => x.tran_type != CEFTTransactionTypes.INSTANT && x.card_payment_status == TransactionStatus.SUCCESS && x.ipg_void_status != TransactionStatus.SUCCESS && x.ipg_refund_status != TransactionStatus.SUCCESS &&
                x.ceft_payment_status != TransactionStatus.SUCCESS && x.initiated_time < beforeDate && x.report_generated == false).ToList();
                hasTrans = t.Count > 0;

                foreach (var item in t)
                {
                    var curr = _dbContext.IPGCurrencies.Where(x => x.currency_code == item.currency_code).First();

                    bool hasRec = false;
                    // If a settlement row already exists for this transaction, it is updated in
                    // place rather than duplicated. hasRec records which case applies, so the row
                    // is added only when it is new.
                    var rec = _dbContext.CeftSettlements.Where(x => x.ceft_transaction_id == item.id).FirstOrDefault();
                    if(rec == null)
                    {
                        rec = new CeftSettlement();
                    }
                    else
                    {
                        hasRec = true;
                    }

                    var CData = new CEFTInitialCommisionDeductionData { amount = item.amount, currency = item.currency_code, tran_type = item.tran_type, cardBrand = item.card_brand, providerBankCode = item.provider_bank_code };

                    // The engine supplies the IPG commission, bank charge and LKR exchange rate
                    // used in the arithmetic below.
                    var data = await _commissionEngine.CEFTCommissionDeduction(CData, false);
                    rec.ceft_transaction_id = item.id;
                    rec.tran_type = item.tran_type;
                    rec.trace = item.trace;
                    rec.currency_code = item.currency_code;
                    rec.account_number = item.account_number;
                    // Worked example: amount 100.00, ipg_commission 2.50, bank_charge 1.00 and
                    // rate 300 give fc_amount 97.50, fc_net_amount 96.50 and lkr_amount 28950.00.
                    // Only fc_amount and lkr_amount pass through a two-place rounding.
                    rec.fc_amount = Math.Round(item.amount - data.ipg_commission, 2);
                    rec.fc_commission = data.bank_charge;
                    rec.fc_net_amount = rec.fc_amount - data.bank_charge;
                    rec.fc_rate = data.exchange_rate_lkr;
                    rec.lkr_amount = Math.Round(rec.fc_net_amount * data.exchange_rate_lkr,2);
                    rec.tran_date = item.initiated_time;
                    // The batch date is stamped only when the row is created, so reprocessing an
                    // existing row keeps it in its original batch, which is the date the read
                    // reports filter on.
                    if (!hasRec) { rec.batch_date = System.DateTime.Now.Date; }
                    item.report_generated = true;
                    if (!hasRec)
                    {
                        _dbContext.CeftSettlements.Add(rec);
                    }
                }
                await _dbContext.SaveChangesAsync();
                _log.Info(this.ToString(), end);

                // hasTrans reflects the count taken before the loop, so the response only says
                // whether anything was selected.
                if(hasTrans)
                    return BaseResponse.GenerateResponse(new GenericResponse<string>("Report successfully generated"), ResponseCode.Success, HttpStatusCode.OK);
                else
                    return BaseResponse.GenerateResponse(new GenericCodeResponse<int, String>(36865, "no_trans"), ResponseCode.NoTransactions, HttpStatusCode.UnprocessableEntity);
            }
            catch (Exception ex)
            {
                _log.Error("Exception", ex);
                _log.Info(this.ToString(), end);
                return BaseResponse.GenerateResponse(new GenericResponse<string>("Report generation failed"), ResponseCode.Exception, HttpStatusCode.UnprocessableEntity);
            }
        }

        /// <summary>
        /// Follows the same selection and settlement flow as the scheduled version but takes only
        /// INSTANT transactions. On an exception it returns CEFTError with status 500 instead of
        /// Exception with 422.
        /// </summary>
        public async Task<BaseResponse> GenerateInstantCEFTSettlementReport(BaseRequest request)
        {
            var start = "==== Instant CEFT Settlement Report Generation START ==== ";
            var end = "==== Instant CEFT Settlement Report Generation END ==== ";

            _log.Info(this.ToString(), start);
            _log.Info("Request Data", request);

            // As above, transactions initiated today are excluded until a run on a later day.
            DateTime beforeDate = System.DateTime.Now.Date;
            bool hasTrans = false;

            try
            {

                var t = _dbContext.CeftTransactions.Where(x=> x.tran_type == CEFTTransactionTypes.INSTANT && x.card_payment_status == TransactionStatus.SUCCESS && x.ipg_void_status != TransactionStatus.SUCCESS && x.ipg_refund_status != TransactionStatus.SUCCESS &&
                x.ceft_payment_status != TransactionStatus.SUCCESS && x.initiated_time < beforeDate && x.report_generated == false).ToList();
                hasTrans = t.Count > 0;

                foreach (var item in t)
                {
                    var curr = _dbContext.IPGCurrencies.Where(x => x.currency_code == item.currency_code).First();

                    bool hasRec = false;
                    // An existing row is reused, so a transaction is never given a second
                    // settlement row by this method.
                    var rec = _dbContext.CeftSettlements.Where(x => x.ceft_transaction_id == item.id).FirstOrDefault();
                    if (rec == null)
                    {
                        rec = new CeftSettlement();
                    }
                    else
                    {
                        hasRec = true;
                    }

                    var CData = new CEFTInitialCommisionDeductionData { amount = item.amount, currency = item.currency_code, tran_type = item.tran_type, cardBrand = item.card_brand, providerBankCode = item.provider_bank_code };

                    var data = await _commissionEngine.CEFTCommissionDeduction(CData, false);
                    rec.ceft_transaction_id = item.id;
                    rec.tran_type = item.tran_type;
                    rec.trace = item.trace;
                    rec.currency_code = item.currency_code;
                    rec.account_number = item.account_number;
                    rec.fc_amount = Math.Round(item.amount - data.ipg_commission, 2);
                    rec.fc_commission = data.bank_charge;
                    rec.fc_net_amount = rec.fc_amount - data.bank_charge;
                    rec.fc_rate = data.exchange_rate_lkr;
                    rec.lkr_amount = Math.Round(rec.fc_net_amount * data.exchange_rate_lkr, 2);
                    rec.tran_date = item.initiated_time;
                    // A new row's batch date is the day of this run, not the transaction's own
                    // day; for example, a transaction from Monday processed on Tuesday lands in
                    // Tuesday's batch.
                    if (!hasRec) { rec.batch_date = System.DateTime.Now.Date; }
                    item.report_generated = true;
                    if (!hasRec)
                    {
                        _dbContext.CeftSettlements.Add(rec);
                    }
                }
                await _dbContext.SaveChangesAsync();
                _log.Info(this.ToString(), end);

                if (hasTrans)
                    return BaseResponse.GenerateResponse(new GenericResponse<string>("Report successfully generated"), ResponseCode.Success, HttpStatusCode.OK);
                else
                    return BaseResponse.GenerateResponse(new GenericCodeResponse<int, String>(36865, "no_trans"), ResponseCode.NoTransactions, HttpStatusCode.UnprocessableEntity);
            }
            catch (Exception ex)
            {
                _log.Error("Exception", ex);
                _log.Info(this.ToString(), end);
                return BaseResponse.GenerateResponse(new GenericResponse<string>("Report generation failed"), ResponseCode.CEFTError, HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Returns SCHEDULED settlement rows whose batch date falls on the requested day; comparing
        /// .Date on both sides ignores the time of day. The response code is always Success, even
        /// when isCompleted is false.
        /// </summary>
        public async Task<BaseResponse> GetSettlementReport(GetSettlementReportRequest request)
        {
            List<CeftSettlement> data;
            List<string> fields = new List<string>();
            List<string> banks = new List<string>();
            bool isCompleted = true;
            // Only SCHEDULED rows are returned here, so any other non-instant type written by the
            // generator does not appear in this report.
            data = _dbContext.CeftSettlements.Where(x => x.batch_date.Date == request.Date.Date).Where(x=>x.tran_type == CEFTTransactionTypes.SCHEDULED).ToList();
            var ccy = _dbContext.IPGCurrencies.First();

            var provs = _dbContext.IPGProviders.Where(x => x.disabled == 0).ToList();
            List<IPGCurrency> locked_currencies = new List<IPGCurrency>();
            foreach (var item in provs)
            {
                // Only the first unlocked currency found for each enabled provider is checked. A
                // provider with no unlocked currency is neither listed nor counted as incomplete.
                var provider_currency = _dbContext.IPGCurrencies.Where(x => x.provider_bank_code == item.provider_bank_code && x.locked == 0).FirstOrDefault();
                if (provider_currency != null)
                {
                    // An update at 23:59 yesterday is before today's midnight, so that provider is
                    // listed and isCompleted becomes false; any time today passes.
                    if (provider_currency.updated_at < DateTime.Now.Date )
                    {
                        banks.Add(item.provider_bank_name + " has not updated rates today");
                        isCompleted = false;
                    }
                }
            }

            foreach (var p in typeof(CeftTransaction).GetProperties())
            {
                fields.Add(p.Name);
            }
            return new GetSettlementReportResponse(data, isCompleted, banks, ResponseCode.Success, HttpStatusCode.OK);
        }

        /// <summary>
        /// Same as the scheduled report but returns INSTANT rows for the requested batch day, with
        /// the same provider rate check.
        /// </summary>
        public async Task<BaseResponse> GetInstantCeftSettlementReport(GetSettlementReportRequest request)
        {
            List<CeftSettlement> data;
            List<string> fields = new List<string>();
            List<string> banks = new List<string>();
            bool isCompleted = true;
            data = _dbContext.CeftSettlements.Where(x => x.batch_date.Date == request.Date.Date).Where(x => x.tran_type == CEFTTransactionTypes.INSTANT).ToList();
            var ccy = _dbContext.IPGCurrencies.First();

            var provs = _dbContext.IPGProviders.Where(x => x.disabled == 0).ToList();
            List<IPGCurrency> locked_currencies = new List<IPGCurrency>();
            foreach (var item in provs)
            {
                // As in the scheduled report, each enabled provider is judged only by its first
                // unlocked currency, and providers without one are skipped.
                var provider_currency = _dbContext.IPGCurrencies.Where(x => x.provider_bank_code == item.provider_bank_code && x.locked == 0).FirstOrDefault();
                if (provider_currency != null)
                {
                    if (provider_currency.updated_at < DateTime.Now.Date)
                    {
                        banks.Add(item.provider_bank_name + " has not updated rates today");
                        isCompleted = false;
                    }
                }
            }

            foreach (var p in typeof(CeftTransaction).GetProperties())
            {
                fields.Add(p.Name);
            }
            return new GetSettlementReportResponse(data, isCompleted, banks, ResponseCode.Success, HttpStatusCode.OK);
        }

        /// <summary>
        /// Both bounds of the window are inclusive. Entries are ordered newest first in the query,
        /// and that order survives the later filter.
        /// </summary>
        public async Task<BaseResponse> GetActivityLogReport(ActivityReportRequest request)
        {
            var from = request.from;
            var to = request.to;
            List<ActivityLog> log = _dbContext.ActivityLogs.Where(x => x.created_at >= from).Where(x => x.created_at <= to).OrderByDescending(x => x.created_at).ToList();
            // The username filter runs in memory on the already loaded list and needs an exact
            // match; a null or empty username returns entries for every user.
            if(!string.IsNullOrEmpty(request.Username))
            {
                log = log.Where(x => x.user == request.Username).ToList();
            }

            return new ActivityLogReportResponse(log, ResponseCode.Success, HttpStatusCode.OK);
        }


    }
}
