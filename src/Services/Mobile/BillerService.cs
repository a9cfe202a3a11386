/*
 * Serves the mobile bill-payment features: it relays biller categories, billers and account checks
 * from the biller API, prices a payment through the commission engine, charges the user's card
 * through the IPG service, pays the biller, and keeps each user's saved billers. Every payment is
 * first stored as a BillTransaction with PENDING card and bill statuses under a trace built from
 * the bill sequence. Later steps update that same row and save it again. BillPayment runs the
 * whole charge-then-pay flow in one call, while BillPayment3DS stores the row and opens a 3DS
 * session that PaymentCallback3DS later finishes for that row's id. When the card is charged but
 * the biller payment fails and a status check does not confirm it, the card payment is voided.
 */
using WelreRix.Data;
using WelreRix.Models.Mobile;
using WelreRix.Models.Transaction;
using WelreRix.Persistance;
using WelreRix.Requests.Backend;
using WelreRix.Requests.Mobile;
using WelreRix.Responses.Backend;
using WelreRix.Responses.Mobile;
using WelreRix.Services.Backend;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using DirectPay;
using DirectPay.Biller;
using DirectPay.Helpers.Responses;
using DirectPay.Helpers.Responses.Models;
using DirectPay.IPG;
using DirectPay.IPG.Models;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Logger_.NET_;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace WelreRix.Services.Mobile
{
    /// <summary>
    /// Implements IBillerService. Each public method returns a BaseResponse whose ResponseCode and
    /// HTTP status tell the caller which outcome was reached.
    /// </summary>
    internal class BillerService : IBillerService
    {
        /// <summary>
        /// Shared database context. Every method reads through it, and the payment methods save the
        /// same tracked BillTransaction several times as it moves through its statuses.
        /// </summary>
        private IApplicationDBContext _dbContext;
        /// <summary>
        /// Biller API client used for categories, billers, account validation, bill payment and
        /// payment-status checks. Its calls return a DPSIBaseResponse whose data type depends on
        /// statusCode: a 200 carries a success type and any other status carries ErrorData.
        /// </summary>
        private BillerAPIService _billerAPIService;
        /// <summary>
        /// IPG client that charges cards, opens 3DS sessions, voids card payments and reads wallet
        /// balances.
        /// </summary>
        private DPIPGService _dpIPGService;
        /// <summary>
        /// Supplies the numeric part of each bill trace.
        /// </summary>
        private ISequenceGenerator _sequenceGenerator;
        /// <summary>
        /// Turns an amount, currency, biller and card details into the charged amount and the fee
        /// and LKR figures stored on a transaction.
        /// </summary>
        private ICommissionEngine _commissionEngine;
        /// <summary>
        /// Receives the exceptions caught during payment calls and during 3DS payload parsing.
        /// </summary>
        private Log _log;
        /// <summary>
        /// All collaborators are supplied by the caller and kept for the life of this instance. No
        /// other state is held, so every method depends only on its request and the database.
        /// </summary>
        public BillerService(IApplicationDBContext dBContext, BillerAPIService billerAPIService, DPIPGService dpIPGService, ISequenceGenerator sequenceGenerator, ICommissionEngine commissionEngine, Log log)
        {
            _dbContext = dBContext;
            _billerAPIService = billerAPIService;
            _dpIPGService = dpIPGService;
            _sequenceGenerator = sequenceGenerator;
            _commissionEngine = commissionEngine;
            _log = log;
        }
        /// <summary>
        /// Fetches categories from the biller API. A 200 status means the data is
        /// SuccessCategoryData. Any other status is read as ErrorData, and its message is returned
        /// with ERROR_SYSTEM_ERROR and 422. The request argument is not read.
        /// </summary>
        public async Task<BaseResponse> GetBillCategories(BaseRequest request)
        {
            DPSIBaseResponse response = _billerAPIService.GetBillCatogories();

            if (response.statusCode == 200)
            {
                SuccessCategoryData data = (SuccessCategoryData)response.data;
                foreach (SuccessCategoryData.CategoryDatum categoryDatum in data.categoryData)
                {
                    // The logo path is built from the category value, so a category "water" gets
                    // "/Images/Bill/Categories/water.png". The list items are changed in place
                    // before being returned.
                    categoryDatum.logo = "/Images/Bill/Categories/" + categoryDatum.category + ".png";
                }
                return await BaseResponse.GenerateResponseAsync(new { categories = data.categoryData }, ResponseCode.SUCCESS, HttpStatusCode.OK);
            }
            else
            {
                ErrorData _data = (ErrorData)response.data;
                return await BaseResponse.GenerateResponseAsync(new { error = _data.message, code = (int)ResponseCode.ERROR_SYSTEM_ERROR }, ResponseCode.ERROR_SYSTEM_ERROR, HttpStatusCode.UnprocessableEntity);
            }
        }
        /// <summary>
        /// Follows the same pattern as GetBillCategories, filtered by request.categoryId. On
        /// success the whole SuccessBillerData is wrapped in a GetBillersResponse rather than an
        /// anonymous object.
        /// </summary>
        public async Task<BaseResponse> GetBillers(MobileGetBillersRequest request)
        {
            DPSIBaseResponse response = _billerAPIService.GetBillers(request.categoryId);

            if (response.statusCode == 200)
            {
                SuccessBillerData data = (SuccessBillerData)response.data;

                foreach (SuccessBillerData.BillerDatum billerDatum in data.billerData)
                {
                    // Each biller gets a logo path from its code, so code "ABC" gives
                    // "/Images/Bill/Billers/ABC.png". Every biller response in this class uses the
                    // same path format.
                    billerDatum.providerImage = "/Images/Bill/Billers/" + billerDatum.billerCode + ".png";
                }
                return new GetBillersResponse(data, ResponseCode.SUCCESS, HttpStatusCode.OK);
            }
            else
            {
                ErrorData _data = (ErrorData)response.data;
                return await BaseResponse.GenerateResponseAsync(new { error = _data.message, code = (int)ResponseCode.ERROR_SYSTEM_ERROR }, ResponseCode.ERROR_SYSTEM_ERROR, HttpStatusCode.UnprocessableEntity);
            }
        }
        /// <summary>
        /// Reads the wallet id of the authenticated mobile user and returns the balance the IPG
        /// service reports for it, with SUCCESS and 200 when both calls complete.
        /// </summary>
        public async Task<BaseResponse> GetWalletBalance(BaseRequest request)
        {
            string walletId = _dbContext.MobileUsers.Find(request.Auth.Id).wallet_id;
            return await BaseResponse.GenerateResponseAsync(new { walletBalance = await _dpIPGService.GetMobileWalletBalance(walletId) }, ResponseCode.SUCCESS, HttpStatusCode.OK);

        }
        /// <summary>
        /// Reports only whether the biller API accepted the account number. A 200 gives validate
        /// true and any other status gives validate false. Both are sent as SUCCESS with 200, so
        /// callers must read the flag rather than the HTTP status.
        /// </summary>
        public async Task<BaseResponse> ValidateAccount(MobileBillerAccountValidateRequest request)
        {
            DPSIBaseResponse response = _billerAPIService.ValidateAccount(request.biller_code,request.account_number);
            if (response.statusCode == 200)
            {
                return await BaseResponse.GenerateResponseAsync(new { validate = true }, ResponseCode.SUCCESS, HttpStatusCode.OK);
            }
            else
            {
                return await BaseResponse.GenerateResponseAsync(new { validate = false }, ResponseCode.SUCCESS, HttpStatusCode.OK);
            }
        }
        /// <summary>
        /// Quotes a payment without storing anything. The commission engine call that the payment
        /// methods also make is run on the request values. The charge amount, charge currency, LKR
        /// exchange rate and the amount the biller will receive are returned next to the requested
        /// amount.
        /// </summary>
        public async Task<BaseResponse> GetApproximates(BillerGetApproximatesRequest request)
        {
            BillerInitialCommisionDeductionData initialData = new BillerInitialCommisionDeductionData()
            {
                cardID = request.cardID,
                amount = request.amount,
                currency = request.currencyCode,
                billerCode = request.billerCode,
                cardBrand = request.cardBrand,
                providerBankCode = request.providerBankCode
            };

            BillerFinalCommisionDeductionData commissionData = await _commissionEngine.BillerCommissionDeduction(initialData);

            return await BaseResponse.GenerateResponseAsync(new
            {
                initial_amount = request.amount,
                transaction_amount = commissionData.charge_amount,
                currency_code = commissionData.currency_code,
                exchange_rate_lkr = commissionData.exchange_rate_lkr,
                beneficiary_recieved_amount_lkr = commissionData.beneficiary_received_amount_lkr,
            }, ResponseCode.SUCCESS, HttpStatusCode.OK);
        }
        /// <summary>
        /// Runs a complete non-3DS payment in one call. The trace is allocated, the commission is
        /// computed and the KYC limit is checked before the PENDING row is saved, so a refused
        /// request leaves no row but still uses up a sequence value. The card is charged next. Only
        /// a successful charge leads to the biller payment, and a failed biller payment that the
        /// status check does not confirm leads to a void. After the first save, the row is updated
        /// and saved once more at the end whatever happens.
        /// </summary>
        public async Task<BaseResponse> BillPayment(MobileBillPaymentRequest request)
        {
            MobileUser _user = null;
            BaseResponse response = null;
            //generate sequence
            string BILL = SequenceGenerator.SequencePrefixes.BILL;
            var seqLong = await _sequenceGenerator.Nextval(SequenceGenerator.Sequences.BILL_SEQUENCE);
            // The trace is the BILL prefix followed by the next sequence value, so a Nextval of
            // 1052 gives the prefix text with "1052" appended. The same trace goes to the IPG as
            // the sequence number, to the biller as the payment reference, and to the status
            // check.
            string sequence = BILL + seqLong;
            //Create BillTransaction
            BillTransaction billTransaction = new BillTransaction();
            billTransaction.account_number = request.AccountNumber;
            billTransaction.currency_code = request.CurrencyCode;
            billTransaction.biller_code = request.BillerCode;
            billTransaction.biller_name = request.BillerName;
            billTransaction.nickname = request.Nickname;
            billTransaction.amount = request.Amount;
            billTransaction.trace = sequence;
            billTransaction.card_brand = request.CardBrand;
            // Both statuses start as PENDING. Later branches move each one to SUCCESS or FAILED on
            // its own, so a row can show a charged card next to a failed bill.
            billTransaction.card_payment_status = TransactionStatus.PENDING;
            billTransaction.bill_payment_status = TransactionStatus.PENDING;
            billTransaction.initiated_time = System.DateTime.Now;

            // The commission input carries the requested amount and currency. Its output replaces
            // them on the row, so amount and currency_code store what the card is charged, not
            // what the user entered.
            BillerInitialCommisionDeductionData initialData = new BillerInitialCommisionDeductionData()
            {
                amount = request.Amount,
                currency = request.CurrencyCode,
                billerCode = request.BillerCode,
                cardBrand = request.CardBrand,
                providerBankCode = request.ProviderBankCode
            };

            BillerFinalCommisionDeductionData commissionData = await _commissionEngine.BillerCommissionDeduction(initialData);

            billTransaction.amount = commissionData.charge_amount;
            billTransaction.currency_code = commissionData.currency_code;

            _user = _dbContext.MobileUsers.Find(request.Auth.Id);
            // Users whose first KYC record is PENDING and who have no remaining transactions are
            // refused with 400. For example, a pending-KYC user with remaining_tran_count 1 passes
            // this check. The successful card charge below then sets the count to 0, so the next
            // attempt is refused while KYC stays PENDING.
            if(_dbContext.Kycs.Where(x=>x.user_table_id == _user.id).FirstOrDefault().status== KycStatus.PENDING && _user.remaining_tran_count==0)
            {
                response = BaseResponse.GenerateResponse(new
                {
                    error = "No enough transactions to proceed"
                }, ResponseCode.ERROR_MOBILE_NO_ENOUGH_TRANSACTIONS, HttpStatusCode.BadRequest);
                return response;
            }
            


            // Country and owner are copied from the user, and GetBillerTransactions filters by
            // these fields.
            billTransaction.country = _user.country;
            //set user type and table id
            billTransaction.user_type = UserTypes.MOBILE;
            billTransaction.user_table_id = _user.id;
            //savechanges
            _dbContext.BillTransactions.Add(billTransaction);
            // This first save inserts the PENDING row, so a record exists before the card is
            // charged even if a later call throws.
            await _dbContext.SaveChangesAsync();

            //deduct amount from card , pay recived amount to biller
            InitialCardPaymentData initialCardPaymentData = new InitialCardPaymentData()
            {
                cardID = request.CardID,
                walletID = _user.wallet_id,
                sequenceNo = sequence,
                currency = commissionData.currency_code,
                amount = commissionData.charge_amount.ToString(),
                submerchant = Submerchants.Cylaria
            };
            // Every IPG and biller API call sits inside this try. An exception at any point is
            // logged and turned into a 500 bill-payment failure. The row keeps whatever statuses
            // were set before the throw and is still saved below.
            try
            {
                // A non-200 status means the data is ErrorData. A 200 still needs its transaction
                // status read: only "SUCCESS" counts as a charge, while "BLOCKED" or any other
                // value is a card failure.
                DPSIBaseResponse cardPaymentResponse = _dpIPGService.DoCardPayment(initialCardPaymentData);
                if(cardPaymentResponse.statusCode == 200)
                {
                    SuccessCardPaymentData successData =(SuccessCardPaymentData)cardPaymentResponse.data;
                    if (successData.transaction.status == "SUCCESS")
                    {
                        billTransaction.card_payment_status = TransactionStatus.SUCCESS;
                        billTransaction.card_payment_description = successData.transaction.description;
                        billTransaction.card_payment_time = System.DateTime.Now;
                        billTransaction.ipg_transaction_id = successData.transaction.id.ToString();
                        // Clearing the remaining transaction count is what makes the KYC check
                        // above refuse this pending-KYC user's next payment.
                        _user.remaining_tran_count = 0;

                        // Saves the card success and the cleared count before the biller is
                        // called. If the biller call throws, the row already shows the card as
                        // charged and holds the IPG transaction id needed to find that charge.
                        await _dbContext.SaveChangesAsync();

                        // Fee and LKR figures are copied only after a successful charge and are
                        // persisted by the final save. Rows whose card charge failed therefore
                        // never carry them.
                        billTransaction.exchange_rate_lkr = commissionData.exchange_rate_lkr;
                        billTransaction.ipg_rate = commissionData.ipg_rate;
                        billTransaction.ipg_commission = commissionData.ipg_commission;
                        billTransaction.bank_charge =  commissionData.bank_charge;
                        billTransaction.refund_commission = commissionData.refund_commission;
                        billTransaction.beneficiary_received_amount_lkr = commissionData.beneficiary_received_amount_lkr;


                        // The biller is paid the LKR amount the commission engine says it
                        // receives, not the charged amount. The trace is reused as the reference
                        // that CheckPaymentStatus looks up.
                        DPSIBaseResponse billPaymentResponse = _billerAPIService.BillPayment(request.BillerCode, request.AccountNumber, commissionData.beneficiary_received_amount_lkr.ToString() ,sequence);
                        if (billPaymentResponse.statusCode == 200)
                        {
                            SuccessBillPaymentData billPaymentData = (SuccessBillPaymentData)billPaymentResponse.data;
                            billTransaction.bill_payment_status = TransactionStatus.SUCCESS;
                            billTransaction.bill_transaction_id = billPaymentData.transactionId.ToString();
                            billTransaction.bill_payment_time = System.DateTime.Now;
                            // initial_amount and full_amount both show the charged amount here,
                            // because billTransaction.amount was overwritten with charge_amount.
                            // The amount field is the LKR sum the biller receives.
                            response = BaseResponse.GenerateResponse(new
                            {
                                currency_code = billTransaction.currency_code,
                                card_brand = request.CardBrand,
                                initial_amount = billTransaction.amount.ToString(),
                                amount = billTransaction.beneficiary_received_amount_lkr.ToString(),
                                full_amount = commissionData.charge_amount.ToString(),
                                full_currency_code = commissionData.currency_code,
                                trace_no = billTransaction.trace,
                                billerName = billTransaction.biller_name,
                                billerCode = billTransaction.biller_code,
                                billerNickName = billTransaction.nickname,
                                accountNumber = request.AccountNumber,
                                billerLogo = "/Images/Bill/Billers/" + billTransaction.biller_code + ".png",
                                initialTime = billTransaction.initiated_time
                            }, ResponseCode.SUCCESS, HttpStatusCode.OK);

                        }
                        else
                        {
                            // A non-200 from BillPayment is not taken as proof of failure, so the
                            // trace is checked with the biller before any void. The ErrorData
                            // message is kept for the failure record.
                            ErrorData errorData = (ErrorData)billPaymentResponse.data;
                            DPSIBaseResponse bpsResp = _billerAPIService.CheckPaymentStatus(sequence);

                            // A failStatus of true means the payment is treated as done. It turns
                            // false when the status check itself returns a non-200 or reports
                            // anything other than "SUCCESS".
                            bool failStatus = true;
                            if (bpsResp.statusCode == 200)
                            {
                                SuccessCheckPaymentData checkPaymentData = (SuccessCheckPaymentData)bpsResp.data;
                                if (checkPaymentData.transactionStatus == "SUCCESS")
                                {
                                    failStatus = true;
                                    billTransaction.bill_payment_status = TransactionStatus.SUCCESS;
                                    billTransaction.bill_transaction_id = checkPaymentData.transactionId.ToString();
                                    billTransaction.bill_payment_time = System.DateTime.Now;

                                    // This late-confirmed success returns a shorter body than the
                                    // direct success above, with no amounts or currency.
                                    response = BaseResponse.GenerateResponse(new
                                    {
                                        trace_no = billTransaction.trace,
                                        accountNumber = request.AccountNumber,
                                        billerName = billTransaction.biller_name,
                                        billerCode = billTransaction.biller_code,
                                        billerNickName = billTransaction.nickname,
                                        billerLogo = "/Images/Bill/Billers/" + billTransaction.biller_code + ".png"
                                    }, ResponseCode.SUCCESS, HttpStatusCode.OK);
                                }
                                else
                                {
                                    failStatus = false;
                                }

                            }
                            else
                            {
                                failStatus = false;
                            }
                            // This is the only place the charge is reversed. The void uses the IPG
                            // transaction id saved earlier, and its outcome, success or failure,
                            // is recorded in the ipg_void fields. The client gets the same
                            // bill-payment failure either way.
                            if (!failStatus)
                            {
                                billTransaction.bill_payment_status = TransactionStatus.FAILED;
                                billTransaction.bill_payment_description = errorData.message;
                                billTransaction.bill_payment_time = System.DateTime.Now;
                                string voidMessage = "Bill payment for sequence " + sequence + " failed!";
                                DPSIBaseResponse ipgVoidResponse = _dpIPGService.VoidPayment(billTransaction.ipg_transaction_id, voidMessage, Submerchants.Cylaria);
                                if (ipgVoidResponse.statusCode == 200)
                                {
                                    SuccessVoidRefundData voidData = (SuccessVoidRefundData)ipgVoidResponse.data;
                                    billTransaction.ipg_void_description = voidData.status;
                                    billTransaction.ipg_void_status = TransactionStatus.SUCCESS;
                                    billTransaction.ipg_void_tran_id = voidData.transactionId;
                                    billTransaction.ipg_void_payment_time = System.DateTime.Now;
                                }
                                else
                                {
                                    ErrorData ipgVoidErr = (ErrorData)ipgVoidResponse.data;
                                    billTransaction.ipg_void_message = ipgVoidErr.message;
                                    billTransaction.ipg_void_status = TransactionStatus.FAILED;
                                    billTransaction.ipg_void_code = ipgVoidErr.code;
                                    billTransaction.ipg_void_payment_time = System.DateTime.Now;
                                }
                                response = BaseResponse.GenerateResponse(new { error = "Bill payment failed", code = (int)ResponseCode.ERROR_BILL_PAYMENT_FAILED }, ResponseCode.ERROR_BILL_PAYMENT_FAILED, HttpStatusCode.UnprocessableEntity);
                            }

                        }
                    }
                    else if(successData.transaction.status== "BLOCKED")
                    {
                        // Both statuses are marked FAILED because the biller is never called. The
                        // IPG description is kept as the reason.
                        billTransaction.card_payment_status = TransactionStatus.FAILED;
                        billTransaction.bill_payment_status = TransactionStatus.FAILED;
                        billTransaction.card_payment_description = successData.transaction.description;
                        billTransaction.card_payment_time = System.DateTime.Now;
                        response = BaseResponse.GenerateResponse(new { error = "This card cannot be used to perform transactions", code = (int)ResponseCode.ERROR_SYSTEM_CARD_ERROR }, ResponseCode.ERROR_SYSTEM_CARD_ERROR, HttpStatusCode.UnprocessableEntity);
                    }
                    else
                    {
                        // Any other transaction status counts as a failed deduction and uses a
                        // different error code from the BLOCKED case.
                        billTransaction.card_payment_status = TransactionStatus.FAILED;
                        billTransaction.bill_payment_status = TransactionStatus.FAILED;
                        billTransaction.card_payment_description = successData.transaction.description;
                        billTransaction.card_payment_time = System.DateTime.Now;
                        response = BaseResponse.GenerateResponse(new { error = "Card deduction failed!", code = (int)ResponseCode.ERROR_BILL_DEDUCTION_FROM_CARD_FAILED }, ResponseCode.ERROR_BILL_DEDUCTION_FROM_CARD_FAILED, HttpStatusCode.UnprocessableEntity);
                    }
                }
                else
                {
                    // A non-200 from the card payment call is read as ErrorData and recorded the
                    // same way as a declined charge.
                    ErrorData errorData = (ErrorData)cardPaymentResponse.data;
                    billTransaction.card_payment_status = TransactionStatus.FAILED;
                    billTransaction.bill_payment_status = TransactionStatus.FAILED;
                    billTransaction.card_payment_description = errorData.message;
                    billTransaction.card_payment_time = System.DateTime.Now;
                    response = BaseResponse.GenerateResponse(new { error = "Card deduction failed!", code = (int)ResponseCode.ERROR_BILL_DEDUCTION_FROM_CARD_FAILED }, ResponseCode.ERROR_BILL_DEDUCTION_FROM_CARD_FAILED, HttpStatusCode.UnprocessableEntity);
                }
            }
            catch (System.Exception ex)
            {
                // The exception is logged but not returned. The client sees only a generic failure
                // with 500.
                _log.Error("Exception", ex, false);
                response = BaseResponse.GenerateResponse(new { error = "Bill payment failed", code = (int)ResponseCode.ERROR_BILL_PAYMENT_FAILED }, ResponseCode.ERROR_BILL_PAYMENT_FAILED, HttpStatusCode.InternalServerError);
            }

            // The final save persists every status, fee and void field set above. Update marks the
            // whole entity as modified, so all of its columns are written.
            _dbContext.BillTransactions.Update(billTransaction);
            await _dbContext.SaveChangesAsync();
            // If no branch assigned a response, a generic bill-payment failure with 500 is
            // returned, so the method never returns null.
            if (response == null)
                response = BaseResponse.GenerateResponse(new { error = "Bill payment failed", code = (int)ResponseCode.ERROR_BILL_PAYMENT_FAILED }, ResponseCode.ERROR_BILL_PAYMENT_FAILED, HttpStatusCode.InternalServerError);

            return response;

        }
        /// <summary>
        /// First half of the 3DS flow. It prices the payment, applies the same KYC gate and stores
        /// the row as BillPayment does. It then asks the IPG for a 3DS session and passes that
        /// reply to the client. The biller is not paid here; the card result is handled by
        /// PaymentCallback3DS.
        /// </summary>
        public async Task<BaseResponse> BillPayment3DS(MobileBillPaymentRequest request)
        {
            MobileUser _user = null;
            string BILL = SequenceGenerator.SequencePrefixes.BILL;
            var seqLong = await _sequenceGenerator.Nextval(SequenceGenerator.Sequences.BILL_SEQUENCE);
            string sequence = BILL + seqLong;

            BillTransaction billTransaction = new BillTransaction();
            billTransaction.account_number = request.AccountNumber;
            billTransaction.currency_code = request.CurrencyCode;
            billTransaction.biller_code = request.BillerCode;
            billTransaction.biller_name = request.BillerName;
            billTransaction.nickname = request.Nickname;
            billTransaction.amount = request.Amount;
            billTransaction.trace = sequence;
            billTransaction.card_brand = request.CardBrand;
            billTransaction.card_payment_status = TransactionStatus.PENDING;
            billTransaction.bill_payment_status = TransactionStatus.PENDING;

            billTransaction.initiated_time = System.DateTime.Now;

            BillerInitialCommisionDeductionData initialData = new BillerInitialCommisionDeductionData()
            {
                amount = request.Amount,
                currency = request.CurrencyCode,
                billerCode = request.BillerCode,
                cardBrand = request.CardBrand,
                providerBankCode = request.ProviderBankCode
            };

            BillerFinalCommisionDeductionData commissionData = await _commissionEngine.BillerCommissionDeduction(initialData);

            // Unlike BillPayment, all commission figures are written before the first save.
            // PaymentCallback3DS has no commission data of its own and reads
            // beneficiary_received_amount_lkr and trace from this row.
            billTransaction.amount = commissionData.charge_amount;
            billTransaction.currency_code = commissionData.currency_code;
            billTransaction.exchange_rate_lkr = commissionData.exchange_rate_lkr;
            billTransaction.ipg_rate = commissionData.ipg_rate;
            billTransaction.ipg_commission = commissionData.ipg_commission;
            billTransaction.bank_charge = commissionData.bank_charge;
            billTransaction.refund_commission = commissionData.refund_commission;
            billTransaction.beneficiary_received_amount_lkr = commissionData.beneficiary_received_amount_lkr;

            _user = _dbContext.MobileUsers.Find(request.Auth.Id);

            // Applies the same KYC gate as BillPayment. Pending KYC with zero remaining
            // transactions is refused before any row is stored, though the sequence value is
            // already used.
            if (_dbContext.Kycs.Where(x=> x.user_table_id == _user.id).FirstOrDefault().status == KycStatus.PENDING && _user.remaining_tran_count == 0)
            {
                return BaseResponse.GenerateResponse(new
                {
                    error = "No enough transactions to proceed"
                }, ResponseCode.ERROR_MOBILE_NO_ENOUGH_TRANSACTIONS, HttpStatusCode.BadRequest);
            }

            billTransaction.country = _user.country;
            billTransaction.user_type = UserTypes.MOBILE;
            billTransaction.user_table_id = _user.id;
            _dbContext.BillTransactions.Add(billTransaction);
            // The row is saved before the payload is built because tranId sends
            // billTransaction.id, which is read after this save. PaymentCallback3DS looks rows up
            // by such an id.
            await _dbContext.SaveChangesAsync();

            // The payload carries the card id, CVV, wallet, trace and charged amount. The user's
            // username is sent as email, and tranType marks the session as a bill payment.
            InitialGet3DSPaymentPayloadData initialPayload = new InitialGet3DSPaymentPayloadData()
            {
                tranType = "bill",
                email = request.Auth.Username,
                tranId = billTransaction.id,
                card_id = request.CardID,
                wallet_id = _user.wallet_id,
                trace_no = sequence,
                currency = commissionData.currency_code,
                amount = commissionData.charge_amount.ToString(),
                cvv = request.Cvv
            };

            BaseResponse response;
            try
            {
                // The IPG reply is forwarded as the body, with its own statusCode as the HTTP
                // status. The response code is SUCCESS_3DS_REDIRECT whatever that status is, so a
                // 400 from the IPG reaches the client as 400 with SUCCESS_3DS_REDIRECT.
                DPSIBaseResponse _response = _dpIPGService.Get3DSSession(initialPayload);

                response = BaseResponse.GenerateResponse(_response, ResponseCode.SUCCESS_3DS_REDIRECT, (HttpStatusCode)_response.statusCode);
            }
            catch (System.Exception ex)
            {
                _log.Error("Exception", ex, false);

                // On an exception, the row's bill status is marked FAILED and saved, and
                // card_payment_status is left as PENDING.
                billTransaction.bill_payment_status = TransactionStatus.FAILED;
                billTransaction.bill_payment_time = System.DateTime.Now;

                _dbContext.BillTransactions.Update(billTransaction);
                await _dbContext.SaveChangesAsync();

                response = BaseResponse.GenerateResponse(new { error = "Bill 3DS payment failed!" }, ResponseCode.ERROR_3DS_REDIRECT, HttpStatusCode.InternalServerError);
            }
            return response;
        }
        /// <summary>
        /// Second half of the 3DS flow, called with a stored row id and the payment server's JSON.
        /// A row is processed only while card_payment_status is PENDING, so a repeated callback
        /// gets AlreadyActedOn instead of paying the biller twice. A SUCCESS status pays the biller
        /// with the amounts stored by BillPayment3DS, using the same status check and void fallback
        /// as BillPayment. Other statuses, or an unreadable payload, mark both statuses FAILED.
        /// Nothing is saved between the card result and the biller call; one save at the end writes
        /// everything.
        /// </summary>
        public async Task<BaseResponse> PaymentCallback3DS(long id, string payload)
        {
            _3DSPaymentServerResponse _response = null;
            BaseResponse response = null;
            try
            {
                // A payload that fails to parse is logged and leaves _response null. That case is
                // handled below as an invalid response rather than thrown.
                _response = JsonConvert.DeserializeObject<_3DSPaymentServerResponse>(payload);
            }
            catch (System.Exception ex)
            {
                _log.Error("3ds payment response exception", ex, false);
            }

            BillTransaction billTransaction = _dbContext.BillTransactions.Find(id);
            // Any card status other than PENDING, whether success or failure, counts as already
            // processed.
            if (billTransaction.card_payment_status != TransactionStatus.PENDING)
            {
                return BaseResponse.GenerateResponse(new { message = "Transaction already processed" }, ResponseCode.AlreadyActedOn, System.Net.HttpStatusCode.UnprocessableEntity);
            }
            // The user is found through the row's owner id, because this method receives no
            // authenticated request.
            MobileUser _user = _dbContext.MobileUsers.Find(billTransaction.user_table_id);

            Kyc _kyc = _dbContext.Kycs.Where(x => x.user_table_id== billTransaction.user_table_id).FirstOrDefault();
            if (_response != null)
            {
                if (_response.status == "SUCCESS")
                {
                    billTransaction.card_payment_status = TransactionStatus.SUCCESS;
                    billTransaction.card_payment_description = _response.transaction.description;
                    billTransaction.card_payment_time = System.DateTime.Now;
                    billTransaction.ipg_transaction_id = _response.transaction.id.ToString();
                    // Clearing the count here has the same effect on the KYC gate as in
                    // BillPayment. It is saved with everything else at the end.
                    _user.remaining_tran_count = 0;

                    // Every biller input comes from the stored row: the code, the account, the LKR
                    // amount computed in BillPayment3DS, and the trace as reference.
                    DPSIBaseResponse billPaymentResponse = _billerAPIService.BillPayment(billTransaction.biller_code, billTransaction.account_number, billTransaction.beneficiary_received_amount_lkr.ToString(), billTransaction.trace);
                    if (billPaymentResponse.statusCode == 200)
                    {
                        SuccessBillPaymentData billPaymentData = (SuccessBillPaymentData)billPaymentResponse.data;
                        billTransaction.bill_payment_status = TransactionStatus.SUCCESS;
                        billTransaction.bill_transaction_id = billPaymentData.transactionId.ToString();
                        billTransaction.bill_payment_time = System.DateTime.Now;

                        response = BaseResponse.GenerateResponse(new
                        {
                            currency_code = billTransaction.currency_code,
                            card_brand = billTransaction.card_brand,
                            initial_amount = billTransaction.amount.ToString(),
                            amount = billTransaction.beneficiary_received_amount_lkr.ToString(),
                            trace_no = billTransaction.trace,
                            biller_name = billTransaction.biller_name,
                            biller_code = billTransaction.biller_code,
                            nickname = billTransaction.nickname,
                            account_number = billTransaction.account_number,
                            biller_logo = "/Images/Bill/Billers/" + billTransaction.biller_code + ".png",
                            initial_time = billTransaction.initiated_time
                        }, ResponseCode.SUCCESS, HttpStatusCode.OK);
                    }
                    else
                    {
                        // As in BillPayment, a failed payment call is followed by a status check
                        // on the trace before deciding whether to void.
                        ErrorData errorData = (ErrorData)billPaymentResponse.data;
                        DPSIBaseResponse bpsResp = _billerAPIService.CheckPaymentStatus(billTransaction.trace);

                        bool failStatus = true;
                        if (bpsResp.statusCode == 200)
                        {
                            SuccessCheckPaymentData checkPaymentData = (SuccessCheckPaymentData)bpsResp.data;
                            if (checkPaymentData.transactionStatus == "SUCCESS")
                            {
                                failStatus = true;
                                billTransaction.bill_payment_status = TransactionStatus.SUCCESS;
                                billTransaction.bill_transaction_id = checkPaymentData.transactionId.ToString();
                                billTransaction.bill_payment_time = System.DateTime.Now;

                                // Unlike BillPayment, a late-confirmed success here returns the
                                // same full body as a direct success.
                                response = BaseResponse.GenerateResponse(new
                                {
                                    currency_code = billTransaction.currency_code,
                                    card_brand = billTransaction.card_brand,
                                    initial_amount = billTransaction.amount.ToString(),
                                    amount = billTransaction.beneficiary_received_amount_lkr.ToString(),
                                    trace_no = billTransaction.trace,
                                    biller_name = billTransaction.biller_name,
                                    biller_code = billTransaction.biller_code,
                                    nickname = billTransaction.nickname,
                                    account_number = billTransaction.account_number,
                                    biller_logo = "/Images/Bill/Billers/" + billTransaction.biller_code + ".png",
                                    initial_time = billTransaction.initiated_time
                                }, ResponseCode.SUCCESS, HttpStatusCode.OK);
                            }
                            else
                            {
                                failStatus = false;
                            }

                        }
                        else
                        {
                            failStatus = false;
                        }
                        // The void reverses the card charge using the IPG id taken from the
                        // callback payload above. The client gets the same failure response
                        // whether or not the void succeeds.
                        if (!failStatus)
                        {
                            billTransaction.bill_payment_status = TransactionStatus.FAILED;
                            billTransaction.bill_payment_description = errorData.message;
                            billTransaction.bill_payment_time = System.DateTime.Now;
                            string voidMessage = "Bill payment for sequence " + billTransaction.trace + " failed!";
                            DPSIBaseResponse ipgVoidResponse = _dpIPGService.VoidPayment(billTransaction.ipg_transaction_id, voidMessage, Submerchants.Cylaria);
                            if (ipgVoidResponse.statusCode == 200)
                            {
                                SuccessVoidRefundData voidData = (SuccessVoidRefundData)ipgVoidResponse.data;
                                billTransaction.ipg_void_description = voidData.status;
                                billTransaction.ipg_void_status = TransactionStatus.SUCCESS;
                                billTransaction.ipg_void_tran_id = voidData.transactionId;
                                billTransaction.ipg_void_payment_time = System.DateTime.Now;

                            }
                            else
                            {
                                ErrorData ipgVoidErr = (ErrorData)ipgVoidResponse.data;
                                billTransaction.ipg_void_message = ipgVoidErr.message;
                                billTransaction.ipg_void_status = TransactionStatus.FAILED;
                                billTransaction.ipg_void_code = ipgVoidErr.code;
                                billTransaction.ipg_void_payment_time = System.DateTime.Now;
                            }

                            response = BaseResponse.GenerateResponse(new { error = "Bill payment failed", code = (int)ResponseCode.ERROR_BILL_PAYMENT_FAILED }, ResponseCode.ERROR_BILL_PAYMENT_FAILED, HttpStatusCode.UnprocessableEntity);
                        }

                    }
                }
                else
                {
                    // BLOCKED and other statuses both mark the row FAILED and never reach the
                    // biller. They differ only in message and code, ERROR_SYSTEM_ERROR versus
                    // ERROR_SYSTEM_CARD_ERROR, which are not the codes BillPayment uses for the
                    // same cases.
                    if (_response.status == "BLOCKED")
                    {
                        billTransaction.card_payment_status = TransactionStatus.FAILED;
                        billTransaction.bill_payment_status = TransactionStatus.FAILED;
                        billTransaction.card_payment_description = _response.transaction.description;
                        billTransaction.card_payment_time = System.DateTime.Now;
                        response = BaseResponse.GenerateResponse(new { error = "This card cannot be used to perform transactions", code = (int)ResponseCode.ERROR_SYSTEM_ERROR }, ResponseCode.ERROR_SYSTEM_ERROR, HttpStatusCode.UnprocessableEntity);
                    }
                    else
                    {
                        billTransaction.card_payment_status = TransactionStatus.FAILED;
                        billTransaction.bill_payment_status = TransactionStatus.FAILED;
                        billTransaction.card_payment_description = _response.transaction.description;
                        billTransaction.card_payment_time = System.DateTime.Now;
                        response = BaseResponse.GenerateResponse(new { error = "Card deduction failed!", code = (int)ResponseCode.ERROR_SYSTEM_CARD_ERROR }, ResponseCode.ERROR_SYSTEM_CARD_ERROR, HttpStatusCode.UnprocessableEntity);
                    }
                }

            }
            else
            {
                // A null parse result, from bad JSON or a literal null, is recorded as "Invalid
                // response" with both statuses FAILED.
                billTransaction.card_payment_status = TransactionStatus.FAILED;
                billTransaction.bill_payment_status = TransactionStatus.FAILED;
                billTransaction.card_payment_description = "Invalid response";
                billTransaction.card_payment_time = System.DateTime.Now;
                response = BaseResponse.GenerateResponse(new { error = "Card deduction failed!", code = (int)ResponseCode.ERROR_SYSTEM_CARD_ERROR }, ResponseCode.ERROR_SYSTEM_CARD_ERROR, HttpStatusCode.UnprocessableEntity);
            }

            // This single save for the callback also writes the user's cleared transaction count,
            // because that user entity was loaded and is tracked by the same context.
            _dbContext.BillTransactions.Update(billTransaction);
            await _dbContext.SaveChangesAsync();
            // The fallback here answers 422, whereas BillPayment's fallback answers 500.
            if (response == null)
                response = BaseResponse.GenerateResponse(new { error = "Bill payment failed", code = (int)ResponseCode.ERROR_BILL_PAYMENT_FAILED }, ResponseCode.ERROR_BILL_PAYMENT_FAILED, HttpStatusCode.UnprocessableEntity);



            return response;
        }
        /// <summary>
        /// Returns the stored state of one bill transaction. The row must match both the id and the
        /// caller's auth id as owner; otherwise NotFound with 422 is returned. The status field
        /// reports bill_payment_status only.
        /// </summary>
        public async Task<BaseResponse> GetFinalTransactionStatus(GetFinalTransactionStatusRequest request)
        {
            BillTransaction billTransaction = _dbContext.BillTransactions.Where(x => x.id == request.TransactionId && x.user_table_id == request.Auth.Id).FirstOrDefault();
            if (billTransaction == null)
            {
                return BaseResponse.GenerateResponse(new { message = "Transaction not found" }, ResponseCode.NotFound, System.Net.HttpStatusCode.UnprocessableEntity);
            }
            return await BaseResponse.GenerateResponseAsync(
                new
                {
                    currency_code = billTransaction.currency_code,
                    card_brand = billTransaction.card_brand,
                    initial_amount = billTransaction.amount.ToString(),
                    amount = billTransaction.beneficiary_received_amount_lkr.ToString(),
                    trace_no = billTransaction.trace,
                    biller_name = billTransaction.biller_name,
                    biller_code = billTransaction.biller_code,
                    nickname = billTransaction.nickname,
                    account_number = billTransaction.account_number,
                    biller_logo = "/Images/Bill/Billers/" + billTransaction.biller_code + ".png",
                    initial_time = billTransaction.initiated_time,
                    status = billTransaction.bill_payment_status

                }, ResponseCode.SUCCESS, HttpStatusCode.OK);
        }
        /// <summary>
        /// Stores a biller under the caller's user type and id. Nickname and account number must
        /// each be unique among that user's saved billers. The nickname check is answered first, so
        /// a request that clashes on both gets ERROR_BILL_NICKNAME_USED. The same biller code may
        /// be saved several times with different accounts and nicknames.
        /// </summary>
        public async Task<BaseResponse> SaveBiller(BillerSaveRequest request)
        {
            SavedBiller billerData = new SavedBiller();
            billerData.user_type = request.Auth.UserType;
            billerData.user_table_id = request.Auth.Id;
            billerData.biller_code = request.biller_code;
            billerData.biller_name = request.biller_name;
            billerData.nickname = request.nickname;
            billerData.account_number = request.account_number;
            // request.validations is read directly for all four rules. The rules are stored so
            // they can be returned with the biller later.
            billerData.min_length = request.validations.minLength;
            billerData.max_length = request.validations.maxLength;
            billerData.is_number = request.validations.isNum;
            billerData.is_mobile = request.validations.isMobile;

            // Both lookups are scoped to the same user type and user id, so other users' saved
            // billers never cause a clash.
            var savedNickName = _dbContext.SavedBillers.Where(x => x.user_type == request.Auth.UserType).Where(x => x.user_table_id == request.Auth.Id).Where(x => x.nickname == request.nickname).FirstOrDefault();

            var savedAccountNumber = _dbContext.SavedBillers.Where(x => x.user_type == request.Auth.UserType).Where(x => x.user_table_id == request.Auth.Id).Where(x => x.account_number == request.account_number).FirstOrDefault();
            var isNickNameSaved = savedNickName != null;
            var isAccountNumberSaved = savedAccountNumber != null;

            if (isNickNameSaved)
            {
                return BaseResponse.GenerateResponse(new
                {
                    error = "Nickname already exists",
                    code = (int)ResponseCode.ERROR_BILL_NICKNAME_USED
                }, ResponseCode.ERROR_BILL_NICKNAME_USED, HttpStatusCode.UnprocessableEntity);
            }
            else if (isAccountNumberSaved)
            {
                return BaseResponse.GenerateResponse(new
                {
                    error = "Biller Account Number Already Exists",
                    code = (int)ResponseCode.ERROR_BILL_ACCOUNT_USED
                }, ResponseCode.ERROR_BILL_ACCOUNT_USED, HttpStatusCode.UnprocessableEntity);
            }
            // billerData.id is read after this save, so the response carries the key the database
            // assigned.
            _dbContext.SavedBillers.Add(billerData);
            await _dbContext.SaveChangesAsync();
            return BaseResponse.GenerateResponse(new
            {
                message = "Biller saved successfully",
                biller = new
                {
                    Id = billerData.id,
                    account_number = billerData.account_number,
                    biller_code = billerData.biller_code,
                    biller_name = billerData.biller_name,
                    biller_logo = "/Images/Bill/Billers/" + billerData.biller_code + ".png",
                    nickname = billerData.nickname,
                    validations = new BillerValidation()
                    {
                        minLength = billerData.min_length,
                        maxLength = billerData.max_length,
                        isNum = billerData.is_number,
                        isMobile = billerData.is_mobile
                    }
                }
            }, ResponseCode.SUCCESS, HttpStatusCode.OK);

        }
        /// <summary>
        /// Lists every biller saved by the caller, in the order the query returns them. Each entry
        /// is shaped like the SaveBiller response, with a logo path and its validation rules.
        /// </summary>
        public async Task<BaseResponse> SavedBillerList(BaseRequest request)
        {
            List<SavedBiller> savedBillers = _dbContext.SavedBillers.Where(x => x.user_type == request.Auth.UserType).Where(x => x.user_table_id == request.Auth.Id).ToList();
            List<dynamic> billerList = new List<dynamic>();
            foreach (SavedBiller biller in savedBillers)
            {
                billerList.Add(new
                {
                    Id = biller.id,
                    account_number = biller.account_number,
                    biller_code = biller.biller_code,
                    biller_name = biller.biller_name,
                    biller_logo = "/Images/Bill/Billers/" + biller.biller_code + ".png",
                    nickname = biller.nickname,
                    validations = new BillerValidation()
                    {
                        minLength = biller.min_length,
                        maxLength = biller.max_length,
                        isNum = biller.is_number,
                        isMobile = biller.is_mobile
                    }
                });
            }
            return await BaseResponse.GenerateResponseAsync(new
            {
                billers = billerList
            }, ResponseCode.SUCCESS, HttpStatusCode.OK); ;
        }
        /// <summary>
        /// Changes only the nickname and account number of one saved biller; the code, name and
        /// validation rules stay as stored. The uniqueness checks leave out the biller being
        /// edited, so resubmitting its current nickname or account passes. These checks run before
        /// the ownership lookup, so for an unknown id a clash is reported instead of NotFound.
        /// </summary>
        public async Task<BaseResponse> UpdateSavedBillers(BillerUpdateRequest request)
        {
            var savedNickName = _dbContext.SavedBillers.Where(x => x.user_type == request.Auth.UserType).Where(x => x.user_table_id == request.Auth.Id).Where(x => x.nickname == request.nickname).Where(x => x.id != request.Id).FirstOrDefault();

            var savedAccountNumber = _dbContext.SavedBillers.Where(x => x.user_type == request.Auth.UserType).Where(x => x.user_table_id == request.Auth.Id).Where(x => x.account_number == request.account_number).Where(x => x.id != request.Id).FirstOrDefault();
            var isNickNameSaved = savedNickName != null;
            var isAccountNumberSaved = savedAccountNumber != null;



            if (isNickNameSaved)
            {
                return BaseResponse.GenerateResponse(new
                {
                    error = "Nickename already exists",
                    code = (int)ResponseCode.ERROR_BILL_NICKNAME_USED
                }, ResponseCode.ERROR_BILL_NICKNAME_USED, HttpStatusCode.UnprocessableEntity);
            }
            else if (isAccountNumberSaved)
            {
                return BaseResponse.GenerateResponse(new
                {
                    error = "Biller Account Number Already Exists",
                    code = (int)ResponseCode.ERROR_BILL_ACCOUNT_USED
                }, ResponseCode.ERROR_BILL_ACCOUNT_USED, HttpStatusCode.UnprocessableEntity);
            }
            SavedBiller savedBiller = _dbContext.SavedBillers.Where(x => x.id == request.Id && x.user_type == request.Auth.UserType && x.user_table_id == request.Auth.Id).FirstOrDefault();
            if (savedBiller == null)
            {
                return BaseResponse.GenerateResponse(new { message = "Biller not found" }, ResponseCode.NotFound, HttpStatusCode.UnprocessableEntity);
            }
            savedBiller.account_number = request.account_number;
            savedBiller.nickname = request.nickname;

            // No Update call is needed here. savedBiller was loaded through the context, so its
            // changed properties are tracked and written by this save.
            await _dbContext.SaveChangesAsync();
            return BaseResponse.GenerateResponse(new
            {
                message = "Biller updated successfully",
                biller = new
                {
                    Id = savedBiller.id,
                    account_number = savedBiller.account_number,
                    biller_code = savedBiller.biller_code,
                    biller_name = savedBiller.biller_name,
                    biller_logo = "/Images/Bill/Billers/" + savedBiller.biller_code + ".png",
                    nickname = savedBiller.nickname,
                    validations = new BillerValidation()
                    {
                        minLength = savedBiller.min_length,
                        maxLength = savedBiller.max_length,
                        isNum = savedBiller.is_number,
                        isMobile = savedBiller.is_mobile
                    }
                }
            }, ResponseCode.SUCCESS, HttpStatusCode.OK);
        }
        /// <summary>
        /// Deletes a saved biller only if it belongs to the caller's user type and id. The response
        /// echoes the removed biller from the entity still held in memory.
        /// </summary>
        public async Task<BaseResponse> DeleteBiller(BillerDeleteRequest request)
        {
            SavedBiller savedBiller = _dbContext.SavedBillers.Where(x => x.id == request.Id && x.user_type == request.Auth.UserType && x.user_table_id == request.Auth.Id).FirstOrDefault();
            if (savedBiller == null)
            {
                return BaseResponse.GenerateResponse(new { message = "Biller not found" }, ResponseCode.NotFound, HttpStatusCode.UnprocessableEntity);
            }
            _dbContext.SavedBillers.Remove(savedBiller);
            await _dbContext.SaveChangesAsync();
            return BaseResponse.GenerateResponse(new
            {
                message = "Biller deleted successfully",
                biller = new
                {
                    Id = savedBiller.id,
                    account_number = savedBiller.account_number,
                    biller_code = savedBiller.biller_code,
                    biller_name = savedBiller.biller_name,
                    biller_logo = "/Images/Bill/Billers/" + savedBiller.biller_code + ".png",
                    nickname = savedBiller.nickname,
                    validations = new BillerValidation()
                    {
                        minLength = savedBiller.min_length,
                        maxLength = savedBiller.max_length,
                        isNum = savedBiller.is_number,
                        isMobile = savedBiller.is_mobile
                    }
                }
            }, ResponseCode.SUCCESS, HttpStatusCode.OK);
        }
        /// <summary>
        /// Lists bill transactions whose created_at falls between from_date and to_date, both ends
        /// included, optionally narrowed to one user by uid and to one country code. Results are
        /// returned with all countries and the users who own them.
        /// </summary>
        public async Task<BaseResponse> GetBillerTransactions(BillerGetTransactionsRequest request)
        {
            List<Country> countries = await _dbContext.Countries.ToListAsync();
            List<MobileUser> mobileUsers = new List<MobileUser>();
            // The user is looked up by uid before checking whether a uid was given. The result is
            // used only when user_uid is non-empty.
            MobileUser _user = _dbContext.MobileUsers.Where(x => x.uid == request.user_uid).FirstOrDefault();

            List<BillTransaction> billerTransactions;
            if (!string.IsNullOrEmpty(request.user_uid))
            {
                if (_user != null)
                {
                    if (!string.IsNullOrEmpty(request.country_code))
                    {
                        billerTransactions = _dbContext.BillTransactions.Where(x => x.user_table_id == _user.id).Where(x => x.created_at >= request.from_date).Where(x => x.created_at <= request.to_date).Where(x => x.country == request.country_code).ToList();
                    }
                    else
                    {
                        billerTransactions = _dbContext.BillTransactions.Where(x => x.user_table_id == _user.id).Where(x => x.created_at >= request.from_date).Where(x => x.created_at <= request.to_date).ToList();
                    }
                }
                else
                {
                    // A uid that matches no user yields an empty list rather than falling back to
                    // all users.
                    billerTransactions = new List<BillTransaction>();
                }

            }
            else
            {
                if (!string.IsNullOrEmpty(request.country_code))
                {
                    billerTransactions = _dbContext.BillTransactions.Where(x => x.created_at >= request.from_date).Where(x => x.created_at <= request.to_date).Where(x => x.country == request.country_code).ToList();
                }
                else
                {
                    billerTransactions = _dbContext.BillTransactions.Where(x => x.created_at >= request.from_date).Where(x => x.created_at <= request.to_date).ToList();
                }
            }

            // Owner ids are collected from the in-memory results, so only users who appear in the
            // list are loaded. For example, transactions by users 5, 5 and 9 load users 5 and 9.
            var transactionUserIds = billerTransactions.Select(t => t.user_table_id).Distinct();

            mobileUsers = _dbContext.MobileUsers.Where(u => transactionUserIds.Contains(u.id)).ToList();

            // Each country code on the returned entities is replaced by the country's name, or by
            // "-" when no Country row has that code. This change is not saved in this method.
            foreach (var item in billerTransactions)
            {
                var countryName = countries.Where(x => x.code == item.country).FirstOrDefault();
                item.country = countryName != null ? countryName.name : "-";
            }


            return new GetBillerTransactionsResponse(billerTransactions, countries, mobileUsers, ResponseCode.SUCCESS, HttpStatusCode.OK);
        }
    }
}
