/*
 * Runs a daily job at 14:00 local time that retries scheduled CEFT fund transfers whose card
 * payment succeeded. StartAsync waits on a background task until the next 14:00, then creates a
 * timer that repeats every 24 hours; StopAsync cancels that wait or pauses the timer. Each run
 * loads eligible transactions and passes them one at a time to MakeScheduledFundTransfer. That
 * method checks the earlier attempt with the CEFT API, picks a trace, recomputes commission, calls
 * the transfer, saves the outcome and mails the configured addresses on failure. The database
 * context field is shared state, replaced with a fresh one before the query and before each
 * transaction.
 */
using WelreRix;
using WelreRix.Factories;
using WelreRix.Models.Mobile;
using WelreRix.Models.Transaction;
using WelreRix.Persistance;
using WelreRix.Services;
using WelreRix.Services.Backend;
using DirectPay.CEFT;
using DirectPay.Helpers.Responses;
using DirectPay.Helpers.Responses.Models;
using Email;
using Logger_.NET_;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EvvoLor.Helpers.Timers
{
    class CEFTFundTransferTimer : ICEFTFundTransferTimer
    {
        private Log _log;

        private CEFTAPIService _ceftAPIService;

        private EmailManagerService _emailManager;

        private ApplicationDbContextFactory _dbContextFactory;

        private ICommissionEngine _commissionEngine;

        /// <summary>
        /// Recreated for each run and each transaction, and the previous instance is disposed
        /// first. Any entity loaded from an older context is therefore detached by the time it is
        /// saved.
        /// </summary>
        private IApplicationDBContext _dbContext;

        private ISequenceGenerator _sequenceGenerator;

        private Timer _timer;

        /// <summary>
        /// Cancels the pending first delay; once the timer exists this is no longer needed.
        /// </summary>
        private CancellationTokenSource _firstDelay;

        public CEFTFundTransferTimer(CEFTConfiguration ceftConfig, EmailManagerService emailManager, Log log, ApplicationDbContextFactory dbContextFactory, CEFTAPIService ceftAPIService)
        {
            _ceftAPIService = ceftAPIService;
            _log = log;
            _emailManager = emailManager;
            _dbContextFactory = dbContextFactory;
        }

        public Task StartAsync(CancellationToken stoppingToken = default)
        {
            TimeSpan interval = TimeSpan.FromHours(24);

            DateTime scheduledTime = DateTime.Today.AddHours(14);
            DateTime currentTime = DateTime.Now;

            // Time until the next 14:00. At 09:00 this is 5 hours; at 15:30 it is -1.5 hours, so
            // the next branch uses tomorrow's 14:00 and gets 22.5 hours.
            TimeSpan firstInterval = scheduledTime.Subtract(currentTime);

            if (firstInterval < TimeSpan.Zero)
            {
                firstInterval = scheduledTime.AddDays(1).Subtract(currentTime);
            }

            // The timer is only created after the first delay; a stop before 14:00 cancels that
            // delay, and the next start waits again. A dispose leaves it running.
            if (_timer == null)
            {
                _firstDelay = new CancellationTokenSource();
                var firstDelay = _firstDelay.Token;
                // Not awaited, so StartAsync returns at once. If the delay is cancelled,
                // Task.Delay throws inside this task and the timer is never created.
                Task.Run(async () => {
                    await Task.Delay(firstInterval, firstDelay);
                    //create the actual timer on the first interval
                    _timer = new Timer(new TimerCallback(ScheduledCEFTTimedTask), null, TimeSpan.Zero, interval);
                });
            } 

            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken stoppingToken)
        {
            _firstDelay?.Cancel();
            // Pauses the timer without disposing it. A later StartAsync sees a non-null _timer and
            // creates no new one.
            _timer?.Change(Timeout.Infinite, 0);
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            _timer?.Dispose();
        }

        /// <summary>
        /// A timer callback, hence async void. Exceptions from the query are caught below, and each
        /// transaction's own errors are caught inside MakeScheduledFundTransfer, so one bad record
        /// does not stop the loop.
        /// </summary>
        private async void ScheduledCEFTTimedTask(object status)
        {
            string methodName = "==== Scheduled CEFT Timed Task START ==== ";
            string methodNameEnd = "==== Scheduled CEFT Timed Task END ==== ";
            // ToString() is object's default here, which returns the full type name, used as the
            // log source.
            _log.Info(ToString(), methodName);

            try
            {
                List<CeftTransaction> ceftTransactions = new List<CeftTransaction>();

                (_dbContext as IDisposable)?.Dispose();
                _dbContext = _dbContextFactory.CreateDbContext();
                // Eligible rows were paid by card, have a CEFT status of pending or failed, are of
                // the scheduled type and were not voided or refunded. They also have fewer than
                // five CEFT attempts, a generated report, and were created strictly between
                // midnight six days before today and today's midnight. Today's rows wait for a
                // later run. A row that fails a fifth time reaches a try count of 5 and drops out.
                ceftTransactions = _dbContext.CeftTransactions
                                        .Where(x => x.card_payment_status == TransactionStatus.SUCCESS)
                                        .Where(x => x.ceft_payment_status == TransactionStatus.PENDING || x.ceft_payment_status == TransactionStatus.FAILED)
                                        .Where(x => x.tran_type == CEFTTransactionTypes.SCHEDULED)
                                        .Where(x => x.ipg_void_status != TransactionStatus.SUCCESS)
                                        .Where(x => x.ipg_refund_status != TransactionStatus.SUCCESS)
                                        .Where(x => x.created_at > DateTime.Today.AddDays(-6) && x.created_at < DateTime.Today)
                                        .Where(x => x.ceft_try_count < 5)
                                        .Where(x => x.report_generated == true)
                                        .ToList();

                foreach (CeftTransaction ceftTransaction in ceftTransactions)
                {
                    // Awaited one after another, so only one context and one CEFT call are active
                    // at a time.
                    await MakeScheduledFundTransfer(ceftTransaction);
                }

                this._log.Info(this.ToString(), methodNameEnd);
            }
            catch (Exception ex)
            {
                this._log.Error("Exception", ex);
                this._log.Info(this.ToString(), methodNameEnd);
            }
        }

        private async Task MakeScheduledFundTransfer(CeftTransaction ceftTransaction)
        {
            try
            {
                _log.Info("", "------------------------------------------------------");
                (this._dbContext as IDisposable)?.Dispose();
                // Replaces the context the query used, so ceftTransaction is now detached. The
                // Update calls below attach it to this context and mark all its columns modified.
                this._dbContext = _dbContextFactory.CreateDbContext();
                // Built on the fresh context so they never use the one just disposed.
                this._sequenceGenerator = new SequenceGenerator(this._dbContext);
                _commissionEngine = new CommissionEngine(this._dbContext);

                // Find returns null for an unknown user, and First below throws when no settlement
                // row exists. In either case the exception is logged and this transaction is
                // skipped until the next run.
                var mobileUser = _dbContext.MobileUsers.Find(ceftTransaction.user_table_id);

                //Get CeftSettlement
                var ceftSettlement = _dbContext.CeftSettlements.Where(x => x.ceft_transaction_id == ceftTransaction.id).First();
                string beneficiary_name = mobileUser.first_name + " " + mobileUser.last_name;
                // The beneficiary id joins '+', the dial code, the phone number and the uid with a
                // fixed mail-style suffix. For example, dial code 94 and phone 771234567 start it
                // as +94771234567.
                string beneficiary_id = "+" + mobileUser.dial_code + mobileUser.phone_no + mobileUser.uid + "@northwind.example";
                string trace = ceftTransaction.trace;

                // Set when a transfer must be sent: always on the first attempt, and on a retry
                // only when the status check reports the earlier trace as failed or not found.
                // When it stays false, nothing is saved and the row is checked again on the next
                // run.
                bool new_trace = false;

                if (ceftTransaction.ceft_try_count != 0)
                {
                    //check as seperate trans status
                    DPSIBaseResponse statusRes = _ceftAPIService.TransactionStatus(ceftTransaction.trace, false);

                    _log.Info("Transaction", ceftTransaction);
                    _log.Info("Tran Status", statusRes);

                    if (statusRes.statusCode == 200)
                    {
                        //success
                        DirectPay.Helpers.Responses.Models.SuccessTransactionStatusData data = (DirectPay.Helpers.Responses.Models.SuccessTransactionStatusData) statusRes.data;
                        // A FAILED status takes a fresh trace from the CEFT sequence, with its
                        // prefix, before resending.
                        if (data.transactionStatus == "FAILED")
                        {
                            new_trace = true;
                            trace = SequenceGenerator.SequencePrefixes.CEFT + await _sequenceGenerator.Nextval(SequenceGenerator.Sequences.CEFT_SEQUENCE);
                        }
                        else if (data.transactionStatus == "SUCCESS")
                        {
                            // The transfer has already settled: record success and the API's
                            // transaction id, save, and return without calling the transfer again
                            // or changing the try count.
                            ceftTransaction.ceft_payment_status = TransactionStatus.SUCCESS;
                            ceftTransaction.ceft_payment_description = "Transaction successfully completed";
                            ceftTransaction.ceft_transaction_id = data.transactionId.ToString();
                            _dbContext.CeftTransactions.Update(ceftTransaction);
                            await _dbContext.SaveChangesAsync();
                            return;
                        }
                        else
                        {
                            //dont do anything
                            //wait for next transaction
                        }
                    }
                    else if (statusRes.statusCode != 200)
                    {
                        // The error payload is cast to ErrorData; any other payload type throws
                        // here and is caught below.
                        var err = ((ErrorData) statusRes.data).code;
                        switch (err)
                        {
                            // This case resends under the existing trace, unlike the next case,
                            // which draws a new one.
                            case "5000":
                                //not transaction request found
                                new_trace = true;
                                break;

                            case "5012":
                                //if transaction sent to processor is failed
                                new_trace = true;
                                trace = SequenceGenerator.SequencePrefixes.CEFT + await _sequenceGenerator.Nextval(SequenceGenerator.Sequences.CEFT_SEQUENCE);
                                break;
                            case "5013":
                                //if auto transfer payment status is pending
                                //wait for next transaction
                                break;
                            case "5014":
                                //if transfer has been sent to processor and pending
                                //wait for next transaction
                                break;
                            default:
                                break;
                        }
                    }
                }
                else
                {
                    new_trace = true;
                }

                if (new_trace)
                {
                    _log.Info("Old Trace", ceftTransaction.trace);
                    _log.Info("New Trace", trace);
                }

                // Written back on every path that reaches here, but saved only inside the
                // new_trace branch.
                ceftTransaction.trace = trace;

                //make CEFT transaction
                if (new_trace)
                {
                    //charge LKR and send commission
                    var requestCommissionData = new WelreRix.Data.CEFTInitialCommisionDeductionData();
                    requestCommissionData.amount = ceftTransaction.amount;
                    requestCommissionData.currency = ceftTransaction.currency_code;
                    requestCommissionData.tran_type = ceftTransaction.tran_type;
                    requestCommissionData.cardBrand = ceftTransaction.card_brand;
                    requestCommissionData.providerBankCode = ceftTransaction.provider_bank_code;
                    // Flags an actual fund transfer and passes the settlement's fc_rate as the
                    // exchange rate. The engine's results then overwrite the transaction's rate,
                    // amount and fee columns below.
                    requestCommissionData.actual_fund_transfer = true;
                    requestCommissionData.actual_exchange_rate = ceftSettlement.fc_rate;

                    var commissionData = await _commissionEngine.CEFTCommissionDeduction(requestCommissionData);
                    _log.Info("Commission Data", commissionData);

                    ceftTransaction.exchange_rate_final = commissionData.exchange_rate_lkr;
                    ceftTransaction.beneficiary_received_amount_lkr = commissionData.beneficiary_received_amount_lkr;
                    ceftTransaction.bank_charge = commissionData.bank_charge;
                    ceftTransaction.convenience_fee = commissionData.convenience_fee;
                    ceftTransaction.ipg_rate = commissionData.ipg_rate;
                    ceftTransaction.ipg_commission = commissionData.ipg_commission;

                    // The amount sent is the engine's beneficiary_received_amount_lkr as a string,
                    // with the trace chosen above as the reference.
                    var fundTransferResponse = _ceftAPIService.FundTransfer(beneficiary_id, beneficiary_name, ceftTransaction.bank_code, ceftTransaction.account_number,
                    ceftTransaction.beneficiary_received_amount_lkr.ToString(), ceftTransaction.trace);
                    _log.Info("FundTransfer Status", fundTransferResponse);

                    // A 200 response can still carry success set to false. That case and any
                    // non-200 response both mark the row FAILED, add one attempt and mail the
                    // failure list, so each counts toward the limit of five in the query.
                    if (fundTransferResponse.statusCode == 200)
                    {
                        DirectPay.Helpers.Responses.Models.SuccessFundTransferData data = (DirectPay.Helpers.Responses.Models.SuccessFundTransferData) fundTransferResponse.data;
                        if (data.success)
                        {
                            ceftTransaction.ceft_payment_status = TransactionStatus.SUCCESS;
                            ceftTransaction.ceft_payment_description = data.resultDescription;
                            ceftTransaction.ceft_transaction_id = data.transactionId;
                            ceftTransaction.ceft_payment_time = DateTime.Now;
                        }
                        else //didnt succeed
                        {
                            ceftTransaction.ceft_payment_status = TransactionStatus.FAILED;
                            ceftTransaction.ceft_payment_description = data.resultDescription;
                            ceftTransaction.ceft_transaction_id = data.transactionId;
                            ceftTransaction.ceft_payment_time = DateTime.Now;
                            ceftTransaction.ceft_try_count += 1;
                            SendCeftFailMail(ceftTransaction, mobileUser);
                        }
                    }
                    else
                    {
                        // Non-200 payloads are read as ErrorData, and no CEFT transaction id is
                        // recorded on this path.
                        DirectPay.Helpers.Responses.Models.ErrorData data = (DirectPay.Helpers.Responses.Models.ErrorData) fundTransferResponse.data;

                        ceftTransaction.ceft_payment_status = TransactionStatus.FAILED;
                        ceftTransaction.ceft_payment_description = data.message;
                        ceftTransaction.ceft_payment_time = DateTime.Now;
                        ceftTransaction.ceft_try_count += 1;
                        SendCeftFailMail(ceftTransaction, mobileUser);
                    }

                    // One save covers both success and failure. If it throws, the new status is
                    // not stored and the catch only logs it, although the failure mail has already
                    // been sent.
                    _dbContext.CeftTransactions.Update(ceftTransaction);

                    await _dbContext.SaveChangesAsync();
                }
            }
            catch (Exception ex)
            {
                _log.Error("Exception", ex);
            }
        }


        /// <summary>
        /// Builds one failure message and sends it to each address in AppSettings.CeftFailMails.
        /// Its own catch stops a mail error from blocking the save that follows.
        /// </summary>
        private void SendCeftFailMail(CeftTransaction tran, MobileUser user)
        {
            try
            {
                string header = "Northwind CEFT Transaction Failed";
                string content =
                    EmailProvider.CeftFailEmail(
                        new EmailProvider.CEFTFailMailContent
                        {
                            name = user.first_name + " " + user.last_name,
                            uid = user.username,
                            reference = tran.trace,
                            tranid = tran.id.ToString(),
                            reason = tran.ceft_payment_description,
                            ceft_tranid = tran.ceft_transaction_id,
                        });

                //send mail
                foreach (var mail in AppSettings.CeftFailMails)
                {
                    _emailManager.SendEmail(mail, header, content);
                }
            }

            catch (Exception ex)
            {
                _log.Error("Send Ceft Fail Mail Exception", ex);
            }
        }
    }
}
