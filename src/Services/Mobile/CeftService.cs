/*
 * Charges a mobile user's card through an IPG service and then sends a CEFT fund transfer to a
 * beneficiary bank account, recording both legs on one CeftTransaction row. Every path asks the
 * commission engine for the charge amount, currency, rates and fees, then writes statuses,
 * descriptions and timestamps for the card leg and the transfer leg separately. Two flows exist.
 * In the direct flow one call charges the card and runs the transfer. In the 3DS flow,
 * CEFTFundTransfer3DS saves a pending row and PaymentCallback3DS later finishes it by row id.
 * Further methods let users request refunds or change beneficiaries, and let other callers void,
 * refund, hold, resend or list transactions.
 */
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using WelreRix.Persistance;
using WelreRix.Data;
using WelreRix.Models.Mobile;
using WelreRix.Models.Transaction;
using DirectPay;
using DirectPay.CEFT;
using DirectPay.IPG;
using DirectPay.Helpers.Responses;
using DirectPay.Helpers.Responses.Models;
using DirectPay.IPG.Models;
using Logger_.NET_;
using System.Linq;
using WelreRix.Requests.Mobile;
using Newtonsoft.Json;
using Email;
using WelreRix.Responses.Mobile;
using WelreRix.Services.Backend;
using System.Net;
using WelreRix.Responses.Backend;
using WelreRix.Requests.Backend;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WelreRix.Services.Mobile
{
    /// <summary>
    /// Keeps no state of its own beyond the injected services. Every method reads and writes
    /// through the shared _dbContext, so a SaveChangesAsync inside InstantCEFT also persists edits
    /// its caller made earlier to the same tracked row.
    /// </summary>
    internal class CeftService : ICeftService
    {
        /// <summary>
        /// Source of users, banks, countries, KYC rows, settlements and transactions. The public
        /// flows and InstantCEFT use the same instance, so a save in one persists pending edits
        /// made by the other.
        /// </summary>
        private readonly IApplicationDBContext _dbContext;
        /// <summary>
        /// Handles the transfer leg: instant transfers, the resend in MakeFundTransfer, and the
        /// status lookups that decide whether a card payment may be voided or refunded.
        /// </summary>
        private readonly CEFTAPIService _ceftAPIService;
        /// <summary>
        /// Handles the card leg: direct card payment, 3DS session creation, voids and amount
        /// refunds.
        /// </summary>
        private readonly DPIPGService _dpIPGService;
        /// <summary>
        /// Supplies the numeric part of each trace. Every Nextval call with CEFT_SEQUENCE consumes
        /// a value, including calls whose request is later rejected.
        /// </summary>
        private readonly ISequenceGenerator _sequenceGenerator;
        private readonly EmailManagerService _emailManager;
        /// <summary>
        /// CEFTCommissionDeduction is called with true before a card is charged or quoted, and with
        /// false just before a transfer is actually sent.
        /// </summary>
        private readonly ICommissionEngine _commissionEngine;
        private readonly Log _log;
        /// <summary>
        /// Only stores the injected services; no setup call is needed before the methods are used.
        /// </summary>
        public CeftService(IApplicationDBContext dBContext, CEFTAPIService ceftAPIService, ISequenceGenerator sequenceGenerator,
            EmailManagerService emailManager, ICommissionEngine commissionEngine, DPIPGService ipgService, Log log)
        {
            _dbContext = dBContext;
            _ceftAPIService = ceftAPIService;
            _sequenceGenerator = sequenceGenerator;
            _emailManager = emailManager;
            _commissionEngine = commissionEngine;
            _dpIPGService = ipgService;
            _log = log;
        }

        /// <summary>
        /// Quotes the charges without creating any record. The request is mapped to commission
        /// input, and the engine's charge amount, currency, LKR rate and beneficiary LKR amount are
        /// returned beside the requested amount.
        /// </summary>
        public async Task<BaseResponse> GetApproximates(CeftGetApproximatesRequest request)
        {

            CEFTInitialCommisionDeductionData data = new CEFTInitialCommisionDeductionData()
            {
                cardID = request.cardID,
                amount = request.amount,
                currency = request.currencyCode,
                tran_type = request.tranType,
                cardBrand = request.cardBrand,
                providerBankCode = request.providerBankCode,
            };
            // The engine runs before the account and currency check below, so even a request that
            // is then rejected costs one commission calculation.
            CEFTFinalCommisionDeductionData commisionData = await _commissionEngine.CEFTCommissionDeduction(data,true);

            // Only the exact pair of a USD account with LKR currency is refused. For example,
            // accountType "USD" with currencyCode "USD", or "LKR" with "LKR", falls through to the
            // quote. The comparison is case-sensitive.
            if(request.accountType == "USD" && request.currencyCode == "LKR")
            {
                return BaseResponse.GenerateResponse(new { message = "Invalid transaction type" }, ResponseCode.INVALID_INPUTS, System.Net.HttpStatusCode.BadRequest);
            }
            return await BaseResponse.GenerateResponseAsync(new
            {
                amount = request.amount,
                charge_amount = commisionData.charge_amount,
                currency_code = commisionData.currency_code,
                exchange_rate_lkr = commisionData.exchange_rate_lkr,
                beneficiary_received_amount_lkr = commisionData.beneficiary_received_amount_lkr
            },ResponseCode.SUCCESS,System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Direct, non-3DS flow. It creates a PENDING row and charges the card. An instant transfer
        /// is then sent through InstantCEFT; any other type is left for later processing. On every
        /// path the row is updated and saved once more at the end before the response is returned.
        /// </summary>
        public async Task<BaseResponse> CEFTFundTransfer(MobileCEFTPaymentRequest request)
        {
            
            // The trace is the CEFT prefix followed by the next sequence value. It becomes the
            // card payment sequence number and the transfer trace, and with "AP" in front it is
            // the reference shown to the user.
            string sequence = SequenceGenerator.SequencePrefixes.CEFT + (await _sequenceGenerator.Nextval(SequenceGenerator.Sequences.CEFT_SEQUENCE)).ToString();


            // Both statuses start as PENDING. Amount and currency are overwritten just below with
            // the engine's charge figures, so request.Amount survives only in the scheduled
            // response.
            CeftTransaction ceftTransaction = new CeftTransaction()
            {
                tran_type = request.TranType,
                account_number = request.AccountNumber,
                account_type = request.AccountType,
                nickname = request.Nickname,
                beneficiary_name = request.BeneficiaryName,
                bank_code = request.BankCode,
                currency_code = request.CurrencyCode,
                provider_bank_code = request.ProviderBankCode,
                amount = request.Amount,
                trace = sequence,
                card_brand = request.CardBrand,
                initiated_time = DateTime.Now,
                card_payment_status = TransactionStatus.PENDING,
                ceft_payment_status = TransactionStatus.PENDING,
            };
            CEFTInitialCommisionDeductionData data = new CEFTInitialCommisionDeductionData()
            {
                amount = request.Amount,
                currency = request.CurrencyCode,
                tran_type = request.TranType,
                cardBrand = request.CardBrand,
                providerBankCode = request.ProviderBankCode,
            };
            // The engine result fixes what the card is charged, and its fee and rate figures are
            // copied onto the row only if the charge succeeds.
            CEFTFinalCommisionDeductionData commissionData = await _commissionEngine.CEFTCommissionDeduction(data,true);
            ceftTransaction.amount = commissionData.charge_amount;
            ceftTransaction.currency_code = commissionData.currency_code;
            // Assumes the authenticated user id exists, since user fields are read without a null
            // check. A held user still gets a row and a card charge, but the row carries the hold
            // description and a try count of 100, the same value HoldTransaction writes.
            MobileUser user = _dbContext.MobileUsers.Find(request.Auth.Id);
            if(user.hold == 1)
            {
                ceftTransaction.ceft_payment_description = user.hold_description;
                ceftTransaction.ceft_try_count = 100;
            }
            // FirstOrDefault here means an unknown bank code only leaves bank_name null in the
            // scheduled response. InstantCEFT looks the bank up again with First, which throws
            // instead.
            Bank receiverBank = _dbContext.Banks.Where(x => x.bank_code == request.BankCode).FirstOrDefault();
            ceftTransaction.country = user.country;
            ceftTransaction.user_type = UserTypes.MOBILE;
            ceftTransaction.user_table_id = user.id;
            // Saved before the card is charged, so a row with PENDING statuses exists even if the
            // IPG call throws.
            _dbContext.CeftTransactions.Add(ceftTransaction);
            await _dbContext.SaveChangesAsync();

            // The card is charged the engine's charge amount in its charge currency, tagged with
            // the CEFT submerchant and using the trace as sequence number.
            InitialCardPaymentData req = new InitialCardPaymentData()
            {
                cardID = request.CardID,
                walletID = user.wallet_id,
                sequenceNo = sequence,
                currency = commissionData.currency_code,
                amount = commissionData.charge_amount.ToString(),
                submerchant = Submerchants.CEFT
            };
            BaseResponse resp;
            try
            {

                var doCardPaymentResponse = _dpIPGService.DoCardPayment(req);
                // A 200 status means the IPG returned SuccessCardPaymentData; any other status
                // carries ErrorData. The casts below depend on that pairing.
                if(doCardPaymentResponse.statusCode == 200)
                {
                    var cardPaymentSuccessResponse = (SuccessCardPaymentData)doCardPaymentResponse.data;
                    // Within a 200 reply the transaction status text chooses the outcome.
                    // "SUCCESS" goes on to the transfer; "BLOCKED" and any other value mark both
                    // legs FAILED.
                    if (cardPaymentSuccessResponse.transaction.status == "SUCCESS")
                    {
                        ceftTransaction.card_payment_status = TransactionStatus.SUCCESS;
                        ceftTransaction.card_payment_description = cardPaymentSuccessResponse.transaction.description;
                        ceftTransaction.card_payment_time = DateTime.Now;
                        ceftTransaction.ipg_transaction_id = cardPaymentSuccessResponse.transaction.id.ToString();
                        // Initial and final exchange rates start equal. MakeFundTransfer may later
                        // replace only the final rate, using the settlement rate.
                        ceftTransaction.exchange_rate_initial = commissionData.exchange_rate_lkr;
                        ceftTransaction.exchange_rate_final = commissionData.exchange_rate_lkr;
                        ceftTransaction.ipg_rate = commissionData.ipg_rate;
                        ceftTransaction.ipg_commission = commissionData.ipg_commission;
                        ceftTransaction.bank_charge = commissionData.bank_charge;
                        ceftTransaction.displayed_amount_lkr = commissionData.beneficiary_received_amount_lkr;
                    // Any type other than INSTANT is treated as scheduled and rewritten to
                    // SCHEDULED. The response then says it will process after a working day, and
                    // no transfer is sent now.
                    if (request.TranType == CEFTTransactionTypes.INSTANT)
                        {
                            // InstantCEFT saves the row itself, which also persists the card
                            // success fields set just above.
                            resp = await InstantCEFT(ceftTransaction, user);
                        }
                        else
                        {
                    ceftTransaction.tran_type = CEFTTransactionTypes.SCHEDULED;
                            resp = BaseResponse.GenerateResponse(
                            new
                            {
                            beneficiary_name = request.BeneficiaryName,
                            nickname = request.Nickname,
                            reference = "AP" + sequence,
                            account_number = request.AccountNumber,
                            account_type = request.AccountType,
                            currency_code = request.CurrencyCode,
                            charge_amount = commissionData.charge_amount.ToString(),
                            charge_currency = commissionData.currency_code,
                            amount = request.Amount,
                            beneficiary_received_amount_lkr = commissionData.beneficiary_received_amount_lkr,
                            bank_name = receiverBank?.bank_name,
                            card_brand = request.CardBrand,
                            initiated_time = ceftTransaction.initiated_time,
                            status = ceftTransaction.ceft_payment_status,
                            message = "Transaction will process after 1 working day"

                            }, ResponseCode.SUCCESS, System.Net.HttpStatusCode.OK);
                        }
                    }
                    else if(cardPaymentSuccessResponse.transaction.status == "BLOCKED")
                    {
                        ceftTransaction.card_payment_status = TransactionStatus.FAILED;
                        ceftTransaction.ceft_payment_status = TransactionStatus.FAILED;
                        ceftTransaction.card_payment_description = cardPaymentSuccessResponse.transaction.description;
                        ceftTransaction.card_payment_time = DateTime.Now;
                        // Answers 422 with CARD_BLOCKED both as the response code and inside the
                        // body, so clients can read it from either place.
                        resp = BaseResponse.GenerateResponse(new { message = "This card cannot be used to perform transactions", code = (int)ResponseCode.CARD_BLOCKED }, ResponseCode.CARD_BLOCKED, System.Net.HttpStatusCode.UnprocessableEntity);
                    }
                    else
                    {
                        ceftTransaction.card_payment_status = TransactionStatus.FAILED;
                        ceftTransaction.ceft_payment_status = TransactionStatus.FAILED;
                        ceftTransaction.card_payment_description = cardPaymentSuccessResponse.transaction.description;
                        ceftTransaction.card_payment_time = DateTime.Now;
                        resp = BaseResponse.GenerateResponse(new { message = "Card deduction failed!", code = (int)ResponseCode.CARD_PAYMENT_FAILED }, ResponseCode.CARD_PAYMENT_FAILED, System.Net.HttpStatusCode.UnprocessableEntity);
                    }

                }
                else
                {
                    // For non-200 replies, the IPG error message is kept as the card description
                    // and both legs fail.
                    var cardPaymentFailedResponse = (ErrorData)doCardPaymentResponse.data;
                    ceftTransaction.card_payment_status = TransactionStatus.FAILED;
                    ceftTransaction.ceft_payment_status = TransactionStatus.FAILED;
                    ceftTransaction.card_payment_description = cardPaymentFailedResponse.message;
                    ceftTransaction.card_payment_time = DateTime.Now;
                    resp = BaseResponse.GenerateResponse(new { message = "Card deduction failed!", code = (int)ResponseCode.CARD_PAYMENT_FAILED }, ResponseCode.CARD_PAYMENT_FAILED, System.Net.HttpStatusCode.UnprocessableEntity);
                }

                
            }
            catch(Exception ex)
            {
                // Any exception above, including one from InstantCEFT, is logged and answered with
                // 500. The row keeps whatever status fields were set before the throw and is still
                // saved below.
                _log.Error("Exception", ex);
                resp = BaseResponse.GenerateResponse(new { message = "CEFT payment failed!" }, ResponseCode.INTERNAL_ERROR, HttpStatusCode.InternalServerError);
            }

            
            // Final save of the card and transfer outcome; on the scheduled and failure paths this
            // is the only save after the card charge.
            _dbContext.CeftTransactions.Update(ceftTransaction);
            await _dbContext.SaveChangesAsync();
            return resp;

        }



        /// <summary>
        /// Sends the transfer leg right after a successful card charge; both CEFTFundTransfer and
        /// PaymentCallback3DS call it. It recomputes the commission, stores the fee figures and
        /// calls the instant transfer API with the beneficiary LKR amount. On a non-200 reply it
        /// voids the card payment. Both outcomes return the same receipt shape and differ only in
        /// response code.
        /// </summary>
        private async Task<BaseResponse> InstantCEFT(CeftTransaction ceftTransaction,MobileUser user)
        {
            // The sender name is first and last name joined by one space; a null part becomes an
            // empty string in the concatenation.
            string name = user.first_name + " " + user.last_name;
            // Engine input is the stored amount and currency. At this point both callers have set
            // these to the charge amount and charge currency, not the original request values.
            CEFTInitialCommisionDeductionData data = new CEFTInitialCommisionDeductionData()
            {
                amount = ceftTransaction.amount,
                currency = ceftTransaction.currency_code,
                tran_type = ceftTransaction.tran_type,
                cardBrand = ceftTransaction.card_brand,
                providerBankCode  = ceftTransaction.provider_bank_code,
            };
            CEFTFinalCommisionDeductionData commissionData = await _commissionEngine.CEFTCommissionDeduction(data,false);
            ceftTransaction.beneficiary_received_amount_lkr = commissionData.beneficiary_received_amount_lkr;
            ceftTransaction.bank_charge = commissionData.bank_charge;
            ceftTransaction.convenience_fee = commissionData.convenience_fee;
            ceftTransaction.ipg_rate = commissionData.ipg_rate;
            ceftTransaction.ipg_commission = commissionData.ipg_commission;
            ceftTransaction.tran_type = CEFTTransactionTypes.INSTANT;
            // Persists the fee figures before the external call, so they survive if the transfer
            // call throws.
            await _dbContext.SaveChangesAsync();
            // The amount sent is the beneficiary LKR amount from this recomputation, turned into
            // text with ToString, together with the stored bank code, account number and trace.
            DPSIBaseResponse r = _ceftAPIService.InstantFundTransfer(
                user.email,
                name,
                ceftTransaction.bank_code,
                ceftTransaction.account_number,
                ceftTransaction.beneficiary_received_amount_lkr.ToString(),
                ceftTransaction.trace);
            // A 200 status means the transfer API answered with SuccessFundTransferData. Its
            // success flag still decides between SUCCESS and FAILED.
            if (r.statusCode == 200)
            {
                var instantCEFTSuccessResponse = (SuccessFundTransferData)r.data;
                if (instantCEFTSuccessResponse.success)
                {
                    ceftTransaction.ceft_payment_status = TransactionStatus.SUCCESS;
                    ceftTransaction.ceft_payment_description = instantCEFTSuccessResponse.resultDescription;
                    ceftTransaction.ceft_transaction_id = instantCEFTSuccessResponse.transactionId;
                    ceftTransaction.ceft_payment_time = DateTime.Now;
                }
                else
                {
                    // A rejected transfer inside a 200 reply increments the try count and is
                    // saved. Only the non-200 branch below voids the card payment.
                    ceftTransaction.ceft_payment_status = TransactionStatus.FAILED;
                    ceftTransaction.ceft_payment_description = instantCEFTSuccessResponse.resultDescription;
                    ceftTransaction.ceft_transaction_id = instantCEFTSuccessResponse.transactionId;
                    ceftTransaction.ceft_payment_time = DateTime.Now;
                    ceftTransaction.ceft_try_count += 1;
                    await _dbContext.SaveChangesAsync();

                }
                // First requires a Banks row for the code. If none exists it throws before the
                // save below, and the exception propagates to the caller.
                Bank receiverBank = _dbContext.Banks.Where(x => x.bank_code == ceftTransaction.bank_code).First();
                _dbContext.CeftTransactions.Update(ceftTransaction);
                await _dbContext.SaveChangesAsync();
                // charge_amount and the beneficiary amount come from this method's engine result.
                // status carries the transfer status, so a rejected transfer still reaches the
                // client as FAILED inside a 200 response.
                var respData = new
                {
                beneficiary_name = ceftTransaction.beneficiary_name,
                nickname = ceftTransaction.nickname,
                reference = "AP" + ceftTransaction.trace,
                account_number = ceftTransaction.account_number,
                account_type = ceftTransaction.account_type,
                currency_code = ceftTransaction.currency_code,
                charge_amount = commissionData.charge_amount.ToString(),
                charge_currency = commissionData.currency_code,
                amount = ceftTransaction.amount,
                beneficiary_received_amount_lkr = commissionData.beneficiary_received_amount_lkr,
                bank_name = receiverBank.bank_name,
                card_brand = ceftTransaction.card_brand,
                initiated_time = ceftTransaction.initiated_time,
                status = ceftTransaction.ceft_payment_status,
                message = ""
                };

                return BaseResponse.GenerateResponse(respData, ResponseCode.SUCCESS, System.Net.HttpStatusCode.OK);

            }
            else
            {
                // On a non-200 reply the transfer fails and the card charge is voided using the
                // stored IPG transaction id, with a description naming the trace.
                var instantCEFTFailedResponse = (ErrorData)r.data;
                ceftTransaction.ceft_payment_status = TransactionStatus.FAILED;
                ceftTransaction.ceft_payment_description = instantCEFTFailedResponse.message;
                ceftTransaction.ceft_payment_time = DateTime.Now;
                await _dbContext.SaveChangesAsync();
                string voidDescription = "Fund transfer for reference " + ceftTransaction.trace + " failed!";
                var voidResponse = _dpIPGService.VoidPayment(ceftTransaction.ipg_transaction_id, voidDescription,Submerchants.CEFT);
                // The void result is recorded in the ipg_void_* fields. A failed void keeps the
                // error message and code, and the method returns CEFT_FUND_TRANSFER_FAILED either
                // way.
                if(voidResponse.statusCode == 200)
                {
                    var voidPaymentSuccessResponse = (SuccessVoidRefundData)voidResponse.data;
                    ceftTransaction.ipg_void_description = voidPaymentSuccessResponse.status;
                    ceftTransaction.ipg_void_status = TransactionStatus.SUCCESS;
                    ceftTransaction.ipg_void_tran_id = voidPaymentSuccessResponse.transactionId;
                    ceftTransaction.ipg_void_payment_time = System.DateTime.Now;
                    
                }
                else
                {
                    var voidPaymentFailedResponse = (ErrorData)voidResponse.data;
                    ceftTransaction.ipg_void_message = voidPaymentFailedResponse.message;
                    ceftTransaction.ipg_void_status = TransactionStatus.FAILED;
                    ceftTransaction.ipg_void_code = voidPaymentFailedResponse.code;
                    ceftTransaction.ipg_void_payment_time = System.DateTime.Now;
                    
                }
                // Same bank lookup as the success branch; a missing row throws after the void has
                // already been requested.
                Bank receiverBank = _dbContext.Banks.Where(x => x.bank_code == ceftTransaction.bank_code).First();
                _dbContext.CeftTransactions.Update(ceftTransaction);
                await _dbContext.SaveChangesAsync();
                var respData = new
                {
                beneficiary_name = ceftTransaction.beneficiary_name,
                nickname = ceftTransaction.nickname,
                reference = "AP" + ceftTransaction.trace,
                account_number = ceftTransaction.account_number,
                account_type = ceftTransaction.account_type,
                currency_code = ceftTransaction.currency_code,
                charge_amount = commissionData.charge_amount.ToString(),
                charge_currency = commissionData.currency_code,
                amount = ceftTransaction.amount,
                beneficiary_received_amount_lkr = commissionData.beneficiary_received_amount_lkr,
                bank_name = receiverBank.bank_name,
                card_brand = ceftTransaction.card_brand,
                initiated_time = ceftTransaction.initiated_time,
                status = ceftTransaction.ceft_payment_status,
                message = ""
                };
                // Answers 422 with the same receipt body as the success case, its status field
                // reading FAILED.
                return BaseResponse.GenerateResponse(respData, ResponseCode.CEFT_FUND_TRANSFER_FAILED, System.Net.HttpStatusCode.UnprocessableEntity);
            }
        }

        /// <summary>
        /// First half of the 3DS flow. It computes the charges, checks the KYC transaction limit,
        /// saves a PENDING row and asks the IPG for a 3DS session whose reply is passed to the
        /// client. Card status is not changed here; PaymentCallback3DS later settles the card leg
        /// using the row id sent as tranId.
        /// </summary>
        public async Task<BaseResponse> CEFTFundTransfer3DS(MobileCEFTPaymentRequest request)
        {
            MobileUser user = null;
            CeftTransaction ceftTransaction = new CeftTransaction();
            string sequence = SequenceGenerator.SequencePrefixes.CEFT + (await _sequenceGenerator.Nextval(SequenceGenerator.Sequences.CEFT_SEQUENCE)).ToString();
            // Unlike the direct flow, the account type is also passed to the engine here.
            CEFTInitialCommisionDeductionData data = new CEFTInitialCommisionDeductionData()
            {
                amount = request.Amount,
                currency = request.CurrencyCode,
                accountType = request.AccountType,
                tran_type = request.TranType,
                cardBrand = request.CardBrand,
                providerBankCode = request.ProviderBankCode,
            };
            CEFTFinalCommisionDeductionData commissionData = await _commissionEngine.CEFTCommissionDeduction(data,true);
            ceftTransaction.tran_type = request.TranType;
            ceftTransaction.user_type = UserTypes.MOBILE;
            ceftTransaction.user_table_id = request.Auth.Id;
            ceftTransaction.account_number = request.AccountNumber;
            ceftTransaction.account_type = request.AccountType;
            ceftTransaction.nickname = request.Nickname;
            ceftTransaction.beneficiary_name = request.BeneficiaryName;
            ceftTransaction.bank_code = request.BankCode;
            // All fee, rate and LKR figures are fixed on the row now. That includes
            // beneficiary_received_amount_lkr, which the scheduled receipt in PaymentCallback3DS
            // reads back.
            ceftTransaction.currency_code = commissionData.currency_code;
            ceftTransaction.provider_bank_code = request.ProviderBankCode;
            ceftTransaction.amount = commissionData.charge_amount;
            ceftTransaction.trace = sequence;
            ceftTransaction.card_brand = request.CardBrand;
            ceftTransaction.initiated_time = DateTime.Now;
            ceftTransaction.card_payment_status = TransactionStatus.PENDING;
            ceftTransaction.ceft_payment_status = TransactionStatus.PENDING;
            ceftTransaction.exchange_rate_initial = commissionData.exchange_rate_lkr;
            ceftTransaction.exchange_rate_final = commissionData.exchange_rate_lkr;
            ceftTransaction.ipg_rate = commissionData.ipg_rate;
            ceftTransaction.ipg_commission = commissionData.ipg_commission;
            ceftTransaction.bank_charge = commissionData.bank_charge;
            ceftTransaction.displayed_amount_lkr = commissionData.beneficiary_received_amount_lkr;
            ceftTransaction.beneficiary_received_amount_lkr = commissionData.beneficiary_received_amount_lkr;
            // Assumes both the user and a KYC row exist, since kycData is dereferenced without a
            // null check.
            user = _dbContext.MobileUsers.Find(request.Auth.Id);
            Kyc kycData = _dbContext.Kycs.Where(x => x.user_table_id == user.id).FirstOrDefault();

            // A user whose KYC is still PENDING is blocked only once remaining_tran_count is 0.
            // For example, a pending-KYC user with a count of 1 may proceed, and
            // PaymentCallback3DS sets the count to 0 after a successful charge. This return
            // happens before any row is saved, but after a sequence value was consumed.
            if (kycData.status == KycStatus.PENDING && user.remaining_tran_count == 0)
            {
                return BaseResponse.GenerateResponse(new { message = "No enough transactions to proceed" }, ResponseCode.INVALID_INPUTS, HttpStatusCode.BadRequest);
            }

            // Same hold marking as the direct flow: the hold description and a try count of 100,
            // with the card flow still continuing.
            if (user.hold == 1)
            {
                ceftTransaction.ceft_payment_description = user.hold_description;
                ceftTransaction.ceft_try_count = 100;
            }
            ceftTransaction.country = user.country;
            ceftTransaction.user_type = UserTypes.MOBILE;
            ceftTransaction.user_table_id = user.id;
            _log.Info("Transaction Data", ceftTransaction);
            _dbContext.CeftTransactions.Add(ceftTransaction);
            // Saved before the session request so the generated id is available as tranId below.
            await _dbContext.SaveChangesAsync();

            // The email field carries the authenticated username, and the CVV from the request is
            // forwarded to the IPG with the wallet and card ids.
            InitialGet3DSPaymentPayloadData initialCardPaymentData = new InitialGet3DSPaymentPayloadData()
            {
                tranType = "ceft",
                email = request.Auth.Username,
                tranId = ceftTransaction.id,
                card_id = request.CardID,
                wallet_id = user.wallet_id,
                trace_no = sequence,
                currency = commissionData.currency_code,
                amount = commissionData.charge_amount.ToString(),
                cvv = request.Cvv
            };
            BaseResponse resp;
            try
            {
                DPSIBaseResponse response = _dpIPGService.Get3DSSession(initialCardPaymentData);
                // The IPG reply is wrapped whole as an HTML_RESPONSE. Its numeric statusCode is
                // cast to the HTTP status, so a non-200 IPG reply reaches the client with that
                // same status.
                resp = BaseResponse.GenerateResponse(response, ResponseCode.HTML_RESPONSE, (HttpStatusCode)response.statusCode);
                
            }
            
            catch (Exception ex)
            {
                // On an exception only the transfer status becomes FAILED. card_payment_status
                // stays PENDING, so the PENDING check in PaymentCallback3DS would still accept a
                // callback for this id.
                _log.Error("Exception", ex);
                ceftTransaction.ceft_payment_status = TransactionStatus.FAILED;
                ceftTransaction.ceft_payment_time = DateTime.Now;
                _dbContext.CeftTransactions.Update(ceftTransaction);
                await _dbContext.SaveChangesAsync();
                resp = BaseResponse.GenerateResponse(new { message = "CEFT 3DS payment failed!" }, ResponseCode.INTERNAL_ERROR, HttpStatusCode.InternalServerError);
            }
            return resp;
        }


        /// <summary>
        /// Second half of the 3DS flow. It parses the IPG payload, loads the row by id and records
        /// the card result. A successful charge continues to InstantCEFT for instant transfers or
        /// returns a scheduled receipt; any other result fails both legs.
        /// </summary>
        public async Task<BaseResponse> PaymentCallback3DS(long id, string payload)
        {
            _3DSPaymentServerResponse data = null;
            try
            {
                // A payload that fails to deserialize is only logged. data stays null, and the row
                // is later failed with "Invalid response".
                data = JsonConvert.DeserializeObject<_3DSPaymentServerResponse>(payload);
            }
            catch (Exception ex)
            {
                _log.Error("3ds payment response exception", ex);
            }


            CeftTransaction ceftTransaction = _dbContext.CeftTransactions.Find(id);
            // Only rows whose card leg is still PENDING are processed, so a repeated callback for
            // the same id gets AlreadyActedOn and none of the logic below runs twice. Assumes the
            // id exists.
            if (ceftTransaction.card_payment_status != TransactionStatus.PENDING)
            {
                return BaseResponse.GenerateResponse(new { message = "Transaction already processed" }, ResponseCode.AlreadyActedOn, System.Net.HttpStatusCode.UnprocessableEntity);
            }
            MobileUser user = _dbContext.MobileUsers.Find(ceftTransaction.user_table_id);
            // First requires a Banks row for the code; a missing one throws before any status is
            // written.
            Bank receiverBank = _dbContext.Banks.Where(x => x.bank_code == ceftTransaction.bank_code).First();
            BaseResponse resp;
            if (data != null)
            {
                if (data.status == "SUCCESS")
                {
                    ceftTransaction.card_payment_status = TransactionStatus.SUCCESS;
                    ceftTransaction.card_payment_description = data.transaction.description;
                    ceftTransaction.card_payment_time = DateTime.Now;
                    ceftTransaction.ipg_transaction_id = data.transaction.id.ToString();
                    // Sets the user's remaining transaction count to 0. The save below persists it
                    // through the same context, and the KYC check in CEFTFundTransfer3DS then
                    // reads it.
                    user.remaining_tran_count = 0;
                    // The card success is saved before the transfer, so it persists even if
                    // InstantCEFT throws.
                    _dbContext.CeftTransactions.Update(ceftTransaction);
                    await _dbContext.SaveChangesAsync();
                    if (ceftTransaction.tran_type == CEFTTransactionTypes.INSTANT)
                    {
                        resp = await InstantCEFT(ceftTransaction, user);
                    }
                    else
                    {
                        // Non-instant types become SCHEDULED. This receipt has no charge_amount or
                        // charge_currency fields, unlike the one InstantCEFT builds.
                        ceftTransaction.tran_type = CEFTTransactionTypes.SCHEDULED;
                        var respData = new
                        {
                        beneficiary_name = ceftTransaction.beneficiary_name,
                        nickname = ceftTransaction.nickname,
                        reference = "AP" + ceftTransaction.trace,
                        account_number = ceftTransaction.account_number,
                        account_type = ceftTransaction.account_type,
                        currency_code = ceftTransaction.currency_code,
                        amount = ceftTransaction.amount,
                        beneficiary_received_amount_lkr = ceftTransaction.beneficiary_received_amount_lkr,
                        bank_name = receiverBank.bank_name,
                        card_brand = ceftTransaction.card_brand,
                        initiated_time = ceftTransaction.initiated_time,
                        status = ceftTransaction.ceft_payment_status,
                        message = "Transaction will process after 1 working day"

                        };
                        resp = BaseResponse.GenerateResponse(
                        respData,
                            ResponseCode.SUCCESS, System.Net.HttpStatusCode.OK);
                    }

                }
                else if (data.status == "BLOCKED")
                {
                    ceftTransaction.card_payment_status = TransactionStatus.FAILED;
                    ceftTransaction.ceft_payment_status = TransactionStatus.FAILED;
                    ceftTransaction.card_payment_description = data.transaction.description;
                    ceftTransaction.card_payment_time = DateTime.Now;
                    _dbContext.CeftTransactions.Update(ceftTransaction);
                    await _dbContext.SaveChangesAsync();
                    resp = BaseResponse.GenerateResponse(new { message = "This card cannot be used to perform transactions", code = (int)ResponseCode.CARD_BLOCKED }, ResponseCode.CARD_BLOCKED, System.Net.HttpStatusCode.UnprocessableEntity);
                }
                else
                {
                    ceftTransaction.card_payment_status = TransactionStatus.FAILED;
                    ceftTransaction.ceft_payment_status = TransactionStatus.FAILED;
                    ceftTransaction.card_payment_description = data.transaction.description;
                    ceftTransaction.card_payment_time = DateTime.Now;
                    _dbContext.CeftTransactions.Update(ceftTransaction);
                    await _dbContext.SaveChangesAsync();
                    resp = BaseResponse.GenerateResponse(new { message = "Card deduction failed!", code = (int)ResponseCode.CARD_PAYMENT_FAILED }, ResponseCode.CARD_PAYMENT_FAILED, System.Net.HttpStatusCode.UnprocessableEntity);
                }

            }
            else
            {
                // With no parsed payload there is no IPG description, so a fixed text is stored.
                // This branch relies on the final save below.
                ceftTransaction.card_payment_status = TransactionStatus.FAILED;
                ceftTransaction.ceft_payment_status = TransactionStatus.FAILED;
                ceftTransaction.card_payment_description = "Invalid response";
                ceftTransaction.card_payment_time = DateTime.Now;
                resp = BaseResponse.GenerateResponse(new { message = "Card deduction failed!", code = (int)ResponseCode.CARD_PAYMENT_FAILED }, ResponseCode.CARD_PAYMENT_FAILED, System.Net.HttpStatusCode.UnprocessableEntity);
            }
            // The final save covers the null-payload branch and repeats the save for the others,
            // which already saved their own changes.
            _dbContext.CeftTransactions.Update(ceftTransaction);
            await _dbContext.SaveChangesAsync();
            return resp;

        }

        /// <summary>
        /// Returns a receipt only when both the row id and its owner match the caller, so another
        /// user's id yields "Transaction not found" with 422. The message text is fixed whatever
        /// the status; the status field holds the transfer status.
        /// </summary>
        public async Task<BaseResponse> GetFinalTransactionStatus(GetFinalTransactionStatusRequest request)
        {
            CeftTransaction ceftTransaction = _dbContext.CeftTransactions.Where(x => x.id == request.TransactionId && x.user_table_id == request.Auth.Id).FirstOrDefault();
            if (ceftTransaction == null)
            {
                return BaseResponse.GenerateResponse(new { message = "Transaction not found" }, ResponseCode.NotFound, System.Net.HttpStatusCode.UnprocessableEntity);
            }

            // First throws if the bank code has no row. There is no try block, so the exception
            // leaves the method.
            Bank receiverBank = _dbContext.Banks.Where(x => x.bank_code == ceftTransaction.bank_code).First();
            BaseResponse resp;
            var respData = new
            {
            beneficiary_name = ceftTransaction.beneficiary_name,
            nickname = ceftTransaction.nickname,
            reference = "AP" + ceftTransaction.trace,
            account_number = ceftTransaction.account_number,
            account_type = ceftTransaction.account_type,
            currency_code = ceftTransaction.currency_code,
            amount = ceftTransaction.amount,
            beneficiary_received_amount_lkr = ceftTransaction.beneficiary_received_amount_lkr,
            bank_name = receiverBank.bank_name,
            card_brand = ceftTransaction.card_brand,
            initiated_time = ceftTransaction.initiated_time,
            status = ceftTransaction.ceft_payment_status,
            message = "Transaction will process after 1 working day"
            };
            resp = await BaseResponse.GenerateResponseAsync(
            respData, ResponseCode.SUCCESS, System.Net.HttpStatusCode.OK);

            return resp;

        }

        /// <summary>
        /// Flags a transaction for manual refund and emails the refund contacts. Only allowed when
        /// the caller owns the row, the card was charged and the transfer failed; the flag is saved
        /// before any mail goes out.
        /// </summary>
        public async Task<BaseResponse> RequestRefund(CeftRequestForRefundRequest request)
        {
            _log.Info("Request", request);
            try
            {

                // An id that finds no row makes the condition below throw, and the catch turns
                // that into a 500 "Refund request failed".
                var transaction = _dbContext.CeftTransactions.Find(request.TransactionID);
                if (transaction.user_table_id == request.Auth.Id && transaction.card_payment_status == TransactionStatus.SUCCESS && transaction.ceft_payment_status == TransactionStatus.FAILED)
                {
                    transaction.refund_requested = true;
                    await _dbContext.SaveChangesAsync();
                    // Mail errors are caught inside SendRefundRequestMail, so the user still gets
                    // "Refund request sent" once the flag is saved.
                    SendRefundRequestMail(transaction, request.Auth);
                    return await BaseResponse.GenerateResponseAsync(new { message = "Refund request sent" }, ResponseCode.SUCCESS, System.Net.HttpStatusCode.OK);
                }


                // A refused request still returns HTTP 200 with ResponseCode.SUCCESS; only the
                // code inside the body carries FAILED.
                return await BaseResponse.GenerateResponseAsync(new { message = "Cannot refund this transaction yet", code = (int)ResponseCode.FAILED }, ResponseCode.SUCCESS, System.Net.HttpStatusCode.OK);

            }
            catch (Exception ex)
            {
                _log.Error("Exception", ex);
                return await BaseResponse.GenerateResponseAsync(new { message = "Refund request failed" }, ResponseCode.INTERNAL_ERROR, System.Net.HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Builds one email body from the user's name, username, trace and row id, then sends it to
        /// each address in AppSettings.RefundRequestMails in order. An exception stops the
        /// remaining sends and is only logged, never rethrown.
        /// </summary>
        private void SendRefundRequestMail(CeftTransaction tran, AuthData user)
        {
            try
            {


                string subject = "ExampleWallet New Refund request";
                string body = EmailProvider.RefundRequestEmail(new EmailProvider.RefundRequestMailContent() { name = user.Name, uid = user.Username, reference = tran.trace, tranid = tran.id.ToString() });

                foreach (string x in AppSettings.RefundRequestMails)
                {
                    _emailManager.SendEmail(x, subject, body);
                }
            }

            catch (Exception ex)
            {
                _log.Error("Send Refund Request Mail Exception", ex);
            }
        }



        /// <summary>
        /// Lets the owner replace the beneficiary on a charged transaction whose transfer failed.
        /// Only two failure descriptions, account not found and invalid account number, qualify.
        /// The row keeps its FAILED status; its description becomes "Beneficiary changed" and its
        /// try count returns to 0.
        /// </summary>
        public async Task<BaseResponse> ChangeBeneficiary(CeftChangeBeneficiaryRequest request)
        {


            _log.Info("Request", request);
            try
            {
                CeftTransaction transaction = null;

                transaction = _dbContext.CeftTransactions.Find(request.TransactionID);
                if (transaction.user_table_id == request.Auth.Id && transaction.card_payment_status == TransactionStatus.SUCCESS && transaction.ceft_payment_status == TransactionStatus.FAILED)
                {
                    // A null description becomes "", which matches neither phrase. The comparison
                    // is a lower-cased exact match: "Invalid Account Number" qualifies, while
                    // "Invalid account number." with a trailing dot does not.
                    string des = transaction.ceft_payment_description != null ? transaction.ceft_payment_description.ToLower() : "";
                    if (des == "account details not found" || des == "invalid account number")
                    {
                        transaction.account_number = request.AccountNumber;
                        transaction.account_type = request.AccountType;
                        transaction.beneficiary_name = request.BeneficiaryName;
                        transaction.nickname = request.Nickname;
                        transaction.bank_code = request.BankCode;
                        transaction.ceft_payment_description = "Beneficiary changed";
                        // Resetting to 0 replaces any earlier count, including the 100 written
                        // when a transaction or user is held.
                        transaction.ceft_try_count = 0;
                        await _dbContext.SaveChangesAsync();
                        return await BaseResponse.GenerateResponseAsync(new { message = "Beneficiary changed successfully" }, ResponseCode.SUCCESS, System.Net.HttpStatusCode.OK);

                    }
                    else
                    {
                        return await BaseResponse.GenerateResponseAsync(new { message = "This transaction does not support adding a new beneficiary", code = (int)ResponseCode.CANNOT_CHANGE_BENEFICIARY }, ResponseCode.CANNOT_CHANGE_BENEFICIARY, System.Net.HttpStatusCode.UnprocessableEntity);
                    }

                }
                // Gives the same answer as a description mismatch, so callers cannot tell an
                // ownership or status failure from a description failure.
                return await BaseResponse.GenerateResponseAsync(new { message = "This transaction does not support adding a new beneficiary", code = (int)ResponseCode.CANNOT_CHANGE_BENEFICIARY }, ResponseCode.CANNOT_CHANGE_BENEFICIARY, System.Net.HttpStatusCode.UnprocessableEntity);

            }
            catch (Exception ex)
            {
                _log.Error("Exception", ex);
                return await BaseResponse.GenerateResponseAsync(new { message = "Beneficiary change request failed" }, ResponseCode.INTERNAL_ERROR, System.Net.HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Voids the card payment only after the transfer side reports the transfer as FAILED, or
        /// answers with one of four listed error codes. The void outcome goes into the ipg_void_*
        /// fields and is saved on both success and failure.
        /// </summary>
        public async Task<BaseResponse> VoidTransaction(CeftTransactionRefundRequest request)
        {
            try
            {
                CeftTransaction transaction = _dbContext.CeftTransactions.Find(request.TransactionID);
                bool canRefund = false;

                DPSIBaseResponse statusResponse = null;

                // The second argument is true only for INSTANT rows, so every other type is looked
                // up as non-instant.
                statusResponse = _ceftAPIService.TransactionStatus(transaction.trace,transaction.tran_type == CEFTTransactionTypes.INSTANT);
                if (statusResponse.statusCode == 200)
                {

                    var transactionStatus = (SuccessTransactionStatusData)statusResponse.data;
                    // Any status text other than exactly "FAILED" keeps the void blocked.
                    if (transactionStatus.transactionStatus == "FAILED")
                    {
                        canRefund = true;
                    }
                    else
                    {
                        canRefund = false;
                    }
                }
                else
                {
                    var err = (ErrorData)statusResponse.data;
                    // An error reply allows the void only for the four codes below. Any other code
                    // leaves canRefund false and ends in CANNOT_REFUND.
                    switch(err.code)
                    {
                        case "5000":
                            canRefund = true;
                            break;
                        case "5012":
                            canRefund = true;
                            break;
                        case "5013":
                            canRefund = true;
                            break;
                        case "5014":
                            canRefund = true;
                            break;
                    }
                   

                }
                if (canRefund)
                {

                    string description = "Transaction refunded by the request of the user";
                    
                    // The void targets the stored IPG transaction id and sends no amount, unlike
                    // RefundTransaction.
                    DPSIBaseResponse refundResponse = _dpIPGService.VoidPayment(transaction.ipg_transaction_id, description,Submerchants.CEFT);
                    if (refundResponse.statusCode == 200)
                    {

                        var refundData = (SuccessVoidRefundData)refundResponse.data;
                        transaction.ipg_void_description = refundData.status;
                        transaction.ipg_void_status = TransactionStatus.SUCCESS;
                        transaction.ipg_void_tran_id = refundData.transactionId;
                        transaction.ipg_void_payment_time = System.DateTime.Now;

                        _dbContext.CeftTransactions.Update(transaction);
                        await _dbContext.SaveChangesAsync();

                        return BaseResponse.GenerateResponse(new { message = "Successfully Refunded" }, ResponseCode.SUCCESS, System.Net.HttpStatusCode.OK);
                    }
                    else
                    {
                        var errData =(ErrorData)refundResponse.data;
                        transaction.ipg_void_message = errData.message;
                        transaction.ipg_void_status = TransactionStatus.FAILED;
                        transaction.ipg_void_code = errData.code;
                        transaction.ipg_void_payment_time = System.DateTime.Now;

                        _dbContext.CeftTransactions.Update(transaction);
                        await _dbContext.SaveChangesAsync();

                        // The IPG error message is passed straight back to the caller with
                        // REFUND_FAILED and 422.
                        return BaseResponse.GenerateResponse(new { message = errData.message }, ResponseCode.REFUND_FAILED, System.Net.HttpStatusCode.UnprocessableEntity);
                    }
                }

                return BaseResponse.GenerateResponse(new { message = "This transaction cannot be refunded at the moment" }, ResponseCode.CANNOT_REFUND, System.Net.HttpStatusCode.UnprocessableEntity);
            }
            catch (Exception ex)
            {
                // Exceptions, including one from an id with no row, are logged and answered with a
                // generic 500.
                _log.Error("Exception", ex);
                return BaseResponse.GenerateResponse(new { message = "Something went wrong" }, ResponseCode.INTERNAL_ERROR, System.Net.HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Uses the same eligibility check as VoidTransaction, but issues an amount refund of the
        /// stored charge amount. The outcome is recorded in the ipg_refund_* fields and saved on
        /// both success and failure.
        /// </summary>
        public async Task<BaseResponse> RefundTransaction(CeftTransactionRefundRequest request)
        {
            try
            {
                CeftTransaction transaction = _dbContext.CeftTransactions.Find(request.TransactionID);
                bool canRefund = false;

                DPSIBaseResponse statusResponse = null;

                statusResponse = _ceftAPIService.TransactionStatus(transaction.trace, transaction.tran_type == CEFTTransactionTypes.INSTANT);
                if (statusResponse.statusCode == 200)
                {

                    var transactionStatus = (SuccessTransactionStatusData)statusResponse.data;
                    if (transactionStatus.transactionStatus == "FAILED")
                    {
                        canRefund = true;
                    }
                    else
                    {
                        canRefund = false;
                    }
                }
                else
                {
                    var err = (ErrorData)statusResponse.data;
                    switch (err.code)
                    {
                        case "5000":
                            canRefund = true;
                            break;
                        case "5012":
                            canRefund = true;
                            break;
                        case "5013":
                            canRefund = true;
                            break;
                        case "5014":
                            canRefund = true;
                            break;
                    }

                }
                if (canRefund)
                {

                    string description = "Transaction refunded by the request of the user";
                    // Refunds transaction.amount, which holds the engine's charge amount, rounded
                    // to two places before conversion to text. For example, 10.456 becomes 10.46.
                    var refundAmount = transaction.amount;
                    refundAmount = Math.Round(refundAmount, 2);
                    DPSIBaseResponse refundResponse = _dpIPGService.RefundPayment(transaction.ipg_transaction_id,refundAmount.ToString(), description, Submerchants.CEFT);
                    if (refundResponse.statusCode == 200)
                    {

                        var refundData = (SuccessVoidRefundData)refundResponse.data;
                        transaction.ipg_refund_description = refundData.status;
                        transaction.ipg_refund_status = TransactionStatus.SUCCESS;
                        transaction.ipg_refund_tran_id = refundData.transactionId;
                        transaction.ipg_refund_payment_time = System.DateTime.Now;

                        _dbContext.CeftTransactions.Update(transaction);
                        await _dbContext.SaveChangesAsync();

                        return BaseResponse.GenerateResponse(new { message = "Successfully Refunded" }, ResponseCode.SUCCESS, System.Net.HttpStatusCode.OK);
                    }
                    else
                    {
                        var errData = (ErrorData)refundResponse.data;
                        transaction.ipg_refund_message = errData.message;
                        transaction.ipg_refund_status = TransactionStatus.FAILED;
                        transaction.ipg_refund_code = errData.code;
                        transaction.ipg_refund_payment_time = System.DateTime.Now;

                        _dbContext.CeftTransactions.Update(transaction);
                        await _dbContext.SaveChangesAsync();

                        // The IPG error message is passed straight back to the caller with
                        // REFUND_FAILED and 422.
                        return BaseResponse.GenerateResponse(new { message = errData.message }, ResponseCode.REFUND_FAILED, System.Net.HttpStatusCode.UnprocessableEntity);
                    }
                }

                return BaseResponse.GenerateResponse(new { message = "This transaction cannot be refunded at the moment" }, ResponseCode.CANNOT_REFUND, System.Net.HttpStatusCode.UnprocessableEntity);
            }
            catch (Exception ex)
            {
                // Unlike VoidTransaction, an exception here returns 422 CANNOT_REFUND with the
                // exception message in the body, not a 500.
                _log.Error("Exception", ex);
                return BaseResponse.GenerateResponse(new { error = ex.Message }, ResponseCode.CANNOT_REFUND, System.Net.HttpStatusCode.UnprocessableEntity);
            }
        }

        /// <summary>
        /// Marks a charged transaction whose transfer has not succeeded as held: the try count
        /// becomes 100 and the given or default description is stored, while both statuses stay
        /// unchanged. First throws for an unknown id, and no try block catches it.
        /// </summary>
        public async Task<BaseResponse> HoldTransaction(CeftHoldTransactionRequest request)
        {
            CeftTransaction transaction = _dbContext.CeftTransactions.Where(x => x.id == request.id).First();
            if(transaction.card_payment_status == TransactionStatus.SUCCESS && transaction.ceft_payment_status != TransactionStatus.SUCCESS)
            {
                transaction.ceft_try_count = 100;
                // A null or empty description falls back to "Suspicious Transaction".
                transaction.ceft_payment_description = string.IsNullOrEmpty(request.description) ? "Suspicious Transaction" : request.description;
                await _dbContext.SaveChangesAsync();
                return BaseResponse.GenerateResponse(new { message = "Transaction hold successfull" }, ResponseCode.SUCCESS, System.Net.HttpStatusCode.OK);
            }
            return BaseResponse.GenerateResponse(new { message = "Failed to hold transaction" }, ResponseCode.FAILED, System.Net.HttpStatusCode.UnprocessableEntity);
        }

        /// <summary>
        /// Lists rows created from from_date to to_date, both ends inclusive, optionally narrowed
        /// by user uid and country code. The rows are returned with the full country list and their
        /// users. All work is synchronous, and the result is wrapped in a completed task.
        /// </summary>
        public Task<BaseResponse> GetCEFTTransactions(GetCeftTransactionsRequest request)
        {

            List<Country> countryList = _dbContext.Countries.ToList();            
            List<MobileUser> users = new List<MobileUser>();
            // The user lookup runs even when user_uid is empty; its result is used only in the uid
            // branch.
            MobileUser user = _dbContext.MobileUsers.Where(x => x.uid == request.user_uid).FirstOrDefault();
            List<CeftTransaction> transactionList;
            // A uid that matches no user gives an empty list rather than all rows. For example, an
            // unknown uid with country "LK" returns nothing, while an empty uid with country "LK"
            // returns every row from that country in the range.
            if (!string.IsNullOrEmpty(request.user_uid))
            {
                if (user != null)
                {
                    if(!string.IsNullOrEmpty(request.country_code))
                    {
                        transactionList = _dbContext.CeftTransactions.Where(x => x.user_table_id == user.id).Where(x => x.created_at >= request.from_date).Where(x => x.created_at <= request.to_date).Where(x => x.country == request.country_code).ToList();
                    }
                    else
                    {
                        transactionList = _dbContext.CeftTransactions.Where(x => x.user_table_id == user.id).Where(x => x.created_at >= request.from_date).Where(x => x.created_at <= request.to_date).ToList();
                    }
                }
                else
                {
                    transactionList = new List<CeftTransaction>();
                }
            }
            else if(!string.IsNullOrEmpty(request.country_code))
            {
                transactionList = _dbContext.CeftTransactions.Where(x => x.created_at >= request.from_date).Where(x => x.created_at <= request.to_date).Where(x => x.country == request.country_code).ToList();
            }
            else
            {
                transactionList = _dbContext.CeftTransactions.Where(x => x.created_at >= request.from_date).Where(x => x.created_at <= request.to_date).ToList();
            }
            // Users are fetched in one query using the distinct user ids found on the listed rows.
            var transactionUserIds = transactionList.Select(t => t.user_table_id).Distinct();
            users = _dbContext.MobileUsers.Where(u => transactionUserIds.Contains(u.id)).ToList();

            // Replaces each row's country code with the country's name, or "-" when no country
            // matches. Only the loaded rows are changed, and this method calls no save.
            foreach (CeftTransaction item in transactionList)
            {
                Country country = countryList.Where(x => x.code == item.country).FirstOrDefault();
                item.country = country != null ? country.name : "-";
            }

            return Task.FromResult<BaseResponse>(new GetCEFTTransactionsResponse(transactionList, countryList, users, ResponseCode.SUCCESS, HttpStatusCode.OK));
        }
        /// <summary>
        /// Resends the transfer for an existing row found by trace. It issues a fresh trace,
        /// recomputes the commission with the settlement rate as the actual exchange rate, and
        /// calls the non-instant FundTransfer. The outcome, the new trace and the new figures are
        /// saved once at the end.
        /// </summary>
        public async Task<BaseResponse> MakeFundTransfer(CEFTManualFundTransferRequest request)
        {

            try
            {
                MobileUser user = null;
                // Only rows created after today minus six months are searched; a row created seven
                // months ago is not found even if its trace matches. When no row or no settlement
                // matches, First throws and the catch answers 500 before anything is saved.
                CeftTransaction ceftTransaction = _dbContext.CeftTransactions.Where(x => x.created_at > DateTime.Today.AddMonths(-6)).Where(x => x.trace == request.trace).First();
                CeftSettlement ceftSettlement = _dbContext.CeftSettlements.Where(x => x.ceft_transaction_id == ceftTransaction.id).First();
                user = _dbContext.MobileUsers.Find(ceftTransaction.user_table_id);
                string name = user.first_name + " " + user.last_name;
                // The sender email is built from "+", dial code, phone number, uid and a fixed
                // domain, rather than read from user.email as InstantCEFT does.
                string email = "+" + user.dial_code + user.phone_no + user.uid + "@examplewallet.example";
                string sequence = SequenceGenerator.SequencePrefixes.CEFT + (await _sequenceGenerator.Nextval(SequenceGenerator.Sequences.CEFT_SEQUENCE)).ToString();
                // Both traces are logged because the old one is overwritten on the row at the next
                // line.
                _log.Info("", "Old trace - " + ceftTransaction.trace);
                _log.Info("", "New trace - " + sequence);
                ceftTransaction.trace = sequence;
                // Only this call sets actual_fund_transfer and passes the settlement fc_rate as
                // actual_exchange_rate. exchange_rate_final then takes the engine's rate, while
                // exchange_rate_initial keeps the value from the original charge.
                CEFTInitialCommisionDeductionData data = new CEFTInitialCommisionDeductionData()
                {
                    amount = ceftTransaction.amount,
                    currency = ceftTransaction.currency_code,
                    tran_type = ceftTransaction.tran_type,
                    cardBrand = ceftTransaction.card_brand,
                    providerBankCode = ceftTransaction.provider_bank_code,
                    actual_fund_transfer = true,
                    actual_exchange_rate = ceftSettlement.fc_rate
                };
                CEFTFinalCommisionDeductionData commissionData = await _commissionEngine.CEFTCommissionDeduction(data,false);
                _log.Info("Commission Data",commissionData);
                ceftTransaction.exchange_rate_final = commissionData.exchange_rate_lkr;
                ceftTransaction.beneficiary_received_amount_lkr = commissionData.beneficiary_received_amount_lkr;
                ceftTransaction.bank_charge = commissionData.bank_charge;
                ceftTransaction.convenience_fee = commissionData.convenience_fee;
                ceftTransaction.ipg_rate = commissionData.ipg_rate;
                ceftTransaction.ipg_commission = commissionData.ipg_commission;
                // The transfer uses the new trace and the recomputed beneficiary LKR amount.
                DPSIBaseResponse r = _ceftAPIService.FundTransfer(email, name, ceftTransaction.bank_code, ceftTransaction.account_number, ceftTransaction.beneficiary_received_amount_lkr.ToString(), ceftTransaction.trace);
                _log.Info("FundTransfer Status", r);
                BaseResponse resp;
                if (r.statusCode == 200)
                {

                    var instantCEFTSuccessResponse = (SuccessFundTransferData)r.data;
                    if (instantCEFTSuccessResponse.success)
                    {
                        ceftTransaction.ceft_payment_status = TransactionStatus.SUCCESS;
                        ceftTransaction.ceft_payment_description = instantCEFTSuccessResponse.resultDescription;
                        ceftTransaction.ceft_transaction_id = instantCEFTSuccessResponse.transactionId;
                        ceftTransaction.ceft_payment_time = DateTime.Now;
                        resp = BaseResponse.GenerateResponse(new { message = "Fund transfer Successfull" }, ResponseCode.SUCCESS, System.Net.HttpStatusCode.OK);
                    }
                    else
                    {
                        // A rejected transfer increments the try count; no void is attempted here.
                        ceftTransaction.ceft_payment_status = TransactionStatus.FAILED;
                        ceftTransaction.ceft_payment_description = instantCEFTSuccessResponse.resultDescription;
                        ceftTransaction.ceft_transaction_id = instantCEFTSuccessResponse.transactionId;
                        ceftTransaction.ceft_payment_time = DateTime.Now;
                        ceftTransaction.ceft_try_count += 1;


                        resp = BaseResponse.GenerateResponse(new { message = "Fund transfer Failed" }, ResponseCode.CEFT_FUND_TRANSFER_FAILED, System.Net.HttpStatusCode.UnprocessableEntity);
                    }

                }
                else
                {
                    // A non-200 transfer reply is reported with CARD_PAYMENT_FAILED, while the
                    // card fields on the row are left unchanged.
                    var instantCEFTFailedResponse = (ErrorData)r.data;
                    ceftTransaction.ceft_payment_status = TransactionStatus.FAILED;
                    ceftTransaction.ceft_payment_description = instantCEFTFailedResponse.message;
                    ceftTransaction.ceft_payment_time = DateTime.Now;
                    ceftTransaction.ceft_try_count += 1;
                    resp = BaseResponse.GenerateResponse(new { message = "Fund transfer Failed" }, ResponseCode.CARD_PAYMENT_FAILED, System.Net.HttpStatusCode.UnprocessableEntity);

                }

                _dbContext.CeftTransactions.Update(ceftTransaction);
                await _dbContext.SaveChangesAsync();
                return resp;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and answered with a 500 "Fund transfer Failed"; any field
                // changes made before the throw are not saved by this method.
                _log.Error("Exception", ex);
                BaseResponse resp = BaseResponse.GenerateResponse(new { message = "Fund transfer Failed" }, ResponseCode.INTERNAL_ERROR, HttpStatusCode.InternalServerError);
                return resp;
            }


        }

        /// <summary>
        /// Same listing as GetCEFTTransactions, but it filters by transfer status or account type
        /// instead of country. At most one extra filter applies and status wins when both are
        /// given: status "FAILED" with any account_type returns every FAILED row in the range.
        /// </summary>
        public Task<BaseResponse> CEFTTransactions(CEFTTransactionRequest request)
        {

            List<Country> countryList = _dbContext.Countries.ToList();
            List<MobileUser> users = new List<MobileUser>();
            MobileUser user = _dbContext.MobileUsers.Where(x => x.uid == request.user_uid).FirstOrDefault();
            List<CeftTransaction> transactionList;
            if (!string.IsNullOrEmpty(request.user_uid)) {
                if (user != null)
                {
                    if (!string.IsNullOrEmpty(request.status))
                    {
                        transactionList = _dbContext.CeftTransactions.Where(x => x.user_table_id == user.id).Where(x => x.created_at >= request.from_date).Where(x => x.created_at <= request.to_date).Where(x => x.ceft_payment_status == request.status).ToList();
                    }

                    else if (!string.IsNullOrEmpty(request.account_type))
                    {
                        transactionList = _dbContext.CeftTransactions.Where(x => x.user_table_id == user.id).Where(x => x.created_at >= request.from_date).Where(x => x.created_at <= request.to_date).Where(x => x.account_type == request.account_type).ToList();
                    }
                    else
                    {
                        transactionList = _dbContext.CeftTransactions.Where(x => x.user_table_id == user.id).Where(x => x.created_at >= request.from_date).Where(x => x.created_at <= request.to_date).ToList();
                    }
                }
                else
                {
                    // A uid that matches no user gives an empty list, not all rows.
                    transactionList = new List<CeftTransaction>();
                }
            }
            else if (!string.IsNullOrEmpty(request.status))
            {
                transactionList = _dbContext.CeftTransactions.Where(x => x.created_at >= request.from_date).Where(x => x.created_at <= request.to_date).Where(x => x.ceft_payment_status == request.status).ToList();
            }

            else if (!string.IsNullOrEmpty(request.account_type))
            {
                transactionList = _dbContext.CeftTransactions.Where(x => x.created_at >= request.from_date).Where(x => x.created_at <= request.to_date).Where(x => x.account_type == request.account_type).ToList();
            }
            else
            {
                transactionList = _dbContext.CeftTransactions.Where(x => x.created_at >= request.from_date).Where(x => x.created_at <= request.to_date).ToList();
            }
            // Users are fetched in one query using the distinct user ids found on the listed rows.
            var transactionUserIds = transactionList.Select(t => t.user_table_id).Distinct();
            users = _dbContext.MobileUsers.Where(u => transactionUserIds.Contains(u.id)).ToList();

            // Country codes on the loaded rows become country names, or "-" when no country
            // matches, before they are returned.
            foreach (CeftTransaction item in transactionList)
            {
                Country country = countryList.Where(x => x.code == item.country).FirstOrDefault();
                item.country = country != null ? country.name : "-";
            }

            return Task.FromResult<BaseResponse>(new CEFTTransactionResponse(transactionList, countryList, users, ResponseCode.SUCCESS, HttpStatusCode.OK));
        }

        

    }

    
}
