/*
 * Sells Thyaga gift vouchers to mobile users and charges their cards through the DirectPay IPG
 * service, storing purchase attempts in ThyagaTransaction rows that each later step updates. A
 * purchase gets a trace from the sequence generator, is saved as PENDING, priced by the commission
 * engine and placed with Thyaga; then the card is charged and the Thyaga order confirmed, and the
 * charge is voided if confirmation fails. PlaceOrder does all of this in one call. PlaceOrder3DS
 * stops after placing the order and opening a 3DS session, and PaymentCallback3DS finishes the
 * charge, confirmation and void when the gateway posts back with the row id. The remaining methods
 * list products, quote prices and read stored transactions.
 */
using WelreRix.Data;
using WelreRix.Models.Mobile;
using WelreRix.Models.Transaction;
using WelreRix.Persistance;
using WelreRix.Requests.Mobile;
using WelreRix.Responses.Backend;
using WelreRix.Services.Backend;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using DirectPay;
using DirectPay.Helpers.Responses;
using DirectPay.Helpers.Responses.Models;
using DirectPay.IPG;
using DirectPay.IPG.Models;
using Logger_.NET_;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System.Net;
using Thyaga;
using Thyaga.Helpers.Requests;
using Thyaga.Helpers.Responses;

namespace WelreRix.Services.Mobile
{
    /// <summary>
    /// The class keeps no per-request data of its own; each method builds or loads its own
    /// transaction entity and response through the injected services.
    /// </summary>
    internal class ThyagaService : IThyagaService
    {
        /// <summary>
        /// Database context for every read and write; entities found or added through it in a
        /// method are written by that method's next SaveChangesAsync.
        /// </summary>
        private IApplicationDBContext _dbContext;
        /// <summary>
        /// Prices a purchase: from the LKR amount the beneficiary should receive it yields the card
        /// charge amount together with the exchange rate, IPG rate, IPG commission and bank charge
        /// copied onto the transaction.
        /// </summary>
        private ICommissionEngine _commissionEngine;
        /// <summary>
        /// Supplies the numeric part of each trace, which is appended to the THYAGA prefix.
        /// </summary>
        private ISequenceGenerator _sequenceGenerator;
        /// <summary>
        /// Voucher provider client for the product list, order placement and order confirmation;
        /// its calls are not awaited, and results are read through StatusCode and Data.
        /// </summary>
        private ThyagaAPIService _thyagaAPIService;
        /// <summary>
        /// Card gateway client for direct charges, 3DS sessions and voids; its responses carry
        /// statusCode and a data object whose concrete type differs between success and error.
        /// </summary>
        private DPIPGService _dpIPGService;
        private Log _log;

        public ThyagaService(IApplicationDBContext dBContext, ICommissionEngine commissionEngine, ISequenceGenerator sequenceGenerator,
                             ThyagaAPIService thyagaAPIService, DPIPGService dpIPGService, Log log)
        {
            _dbContext = dBContext;
            _commissionEngine = commissionEngine;
            _sequenceGenerator = sequenceGenerator;
            _thyagaAPIService = thyagaAPIService;
            _dpIPGService = dpIPGService;
            _log = log;
        }

        /// <summary>
        /// Fetches the provider's catalogue and reshapes each product into a ThyagaProduct for the
        /// app; the call's Data is cast straight to ThyagaProductsResponse before its products list
        /// is iterated.
        /// </summary>
        public async Task<BaseResponse> GetProducts(BaseRequest request)
        {
            ThyagaProductsResponse response = (ThyagaProductsResponse)_thyagaAPIService.GetProducts().Data;

            List<ThyagaProduct> products = new List<ThyagaProduct>();

            foreach (ThyagaProductsResponse.Product product in response.products)
            {
                // image takes the first theme's thumbnail, or an empty string when the product has
                // no themes; a product with three themes shows themes[0]'s thumbnail, while all
                // three are still passed on in themes.
                ThyagaProduct obj = new ThyagaProduct
                {
                    id = product.id,
                    title = product.title,
                    description = product.description,
                    slug = product.slug,
                    image = product.themes.Count > 0 ? product.themes[0].thumbnail : "",
                    featured = product.featured,
                    themes = product.themes
                };

                products.Add(obj);
            }

            // Wrapping the list in an anonymous object makes the payload carry a products property
            // rather than a bare array.
            return await BaseResponse.GenerateResponseAsync(new
            {
                products
            }, ResponseCode.SUCCESS);
        }

        /// <summary>
        /// Quotes a price without saving anything: the commission engine works out what the card
        /// would be charged in currencyCode so the beneficiary gets amount_lkr. charge_amount is
        /// returned as amount and the requested LKR value is echoed as receive_amount_lkr; no
        /// sequence number or transaction row is created.
        /// </summary>
        public async Task<BaseResponse> GetApproximates(ThyagaGetApproximatesRequest request)
        {
            ThyagaFinalCommisionDeductionData commissionData = await _commissionEngine.ThyagaCommissionDeduction(new ThyagaInitialCommisionDeductionData()
            {
                cardID = request.cardID,
                amount_lkr = request.amount_lkr,
                currency = request.currencyCode,
                cardBrand = request.cardBrand,
                providerBankCode = request.providerBankCode
            });

            return await BaseResponse.GenerateResponseAsync(new
            {
                amount = commissionData.charge_amount,
                currency = request.currencyCode,
                receive_amount_lkr = request.amount_lkr
            }, ResponseCode.SUCCESS);
        }

        /// <summary>
        /// Completes a voucher purchase in one request without 3DS. The order of steps is: save the
        /// PENDING row, price it, place the Thyaga order, charge the card, save, confirm the order,
        /// and void the charge if confirmation fails. The card is charged only after Thyaga accepts
        /// the order, so a rejected order never reaches the gateway, and the finally block writes
        /// whatever state the row reached.
        /// </summary>
        public async Task<BaseResponse> PlaceOrder(ThyagaPlaceOrderRequest request)
        {
            // Each branch below assigns this; it stays null only if none of them did.
            BaseResponse? resp = null;
            string prefix = SequenceGenerator.SequencePrefixes.THYAGA;
            // If Nextval returns 1052 the trace is the THYAGA prefix followed by 1052; the same
            // trace is stored on the row, sent to Thyaga as sequence and to the gateway as
            // sequenceNo, so all three records share it.
            long id = await _sequenceGenerator.Nextval(SequenceGenerator.Sequences.THYAGA_SEQUENCE);
            string sequence = prefix + id.ToString();

            // Both statuses start as PENDING and later branches move each one separately, so a row
            // with card SUCCESS and thyaga FAILED marks a charge that went on to the void step.
            ThyagaTransaction transaction = new ThyagaTransaction()
            {
                message = request.message,
                mobile_number = request.mobileNumber,
                product_id = request.productId,
                receiver_name = request.receiverName,
                send_at = request.sendAt,
                send_later = request.sendLater,
                sender_name = request.senderName,
                theme_id = request.themeId,
                via_email = request.viaEmail,
                via_sms = request.viaSms,
                trace = sequence,
                card_brand = request.cardBrand,
                currency_code = request.currencyCode,
                card_payment_status = TransactionStatus.PENDING,
                thyaga_payment_status = TransactionStatus.PENDING,
                initiated_time = DateTime.Now
            };

            // The user comes from the authenticated id, not from the request body; country, table
            // id and wallet id are all taken from this record.
            var user = _dbContext.MobileUsers.Find(request.Auth.Id);

            transaction.country = user.country;
            transaction.user_type = UserTypes.MOBILE;
            transaction.user_table_id = user.id;
            _dbContext.ThyagaTransactions.Add(transaction);
            // Saving before any external call gives the attempt a stored row, so even a request
            // that later throws leaves its trace in the table.
            await _dbContext.SaveChangesAsync();

            var commissionRequest = new ThyagaInitialCommisionDeductionData()
            {
                amount_lkr = request.amount,
                currency = request.currencyCode,
                cardBrand = request.cardBrand,
                providerBankCode = request.providerBankCode
            };
            // request.amount is the LKR value the beneficiary receives, while charge_amount is
            // what the card pays in currencyCode; the rates and charges that link the two are
            // copied onto the row.
            var commissionData = await _commissionEngine.ThyagaCommissionDeduction(commissionRequest);

            transaction.exchange_rate_lkr = commissionData.exchange_rate_lkr;
            transaction.ipg_rate = commissionData.ipg_rate;
            transaction.ipg_commission = commissionData.ipg_commission;
            transaction.bank_charge = commissionData.bank_charge;
            // Two amounts are kept: beneficiary_received_amount_lkr is the voucher value sent to
            // Thyaga, amount is the card charge sent to the gateway as a string.
            transaction.beneficiary_received_amount_lkr = request.amount;
            transaction.amount = commissionData.charge_amount;

            var initialCardPaymentData = new InitialCardPaymentData
            {
                cardID = request.cardId,
                walletID = user.wallet_id,
                sequenceNo = sequence,
                currency = request.currencyCode,
                amount = transaction.amount.ToString(),
                submerchant = Submerchants.TPCL
            };

            // Every call to Thyaga or the gateway sits inside this try, so an exception, including
            // a short mobile number or a failed cast, becomes a SYSTEM_ERROR response while the
            // finally still saves the row.
            try
            {
                // Formats to millisecond precision with the invariant culture so separators don't
                // depend on server locale; the quoted Z is a literal character and the DateTime
                // value is written as it is, with no time-zone conversion.
                string sendAtFormatted = request.sendAt.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'", System.Globalization.CultureInfo.InvariantCulture);
                // mobileNumber keeps characters 1 through 9 of the input and prefixes +94, so a
                // ten-character number with a leading 0 such as 07XXXXXXXX becomes +947XXXXXXXX;
                // an input shorter than ten characters makes Substring throw into the catch below.
                var placeOrderRequest = new PlaceOrderRequest
                {
                    sequence = sequence,
                    amount = request.amount,
                    message = request.message,
                    mobileNumber = "+94" + request.mobileNumber.Substring(1, 9),
                    email = request.email,
                    productId = request.productId,
                    receiverName = request.receiverName,
                    sendAt = sendAtFormatted,
                    sendLater = request.sendLater,
                    senderName = request.senderName,
                    themeId = request.themeId,
                    viaEmail = request.viaEmail,
                    viaSms = request.viaSms
                };

                // Thyaga must accept the order first: both HTTP 200 and status SUCCESSFUL are
                // needed before the card is touched.
                var placeOrderResp = _thyagaAPIService.PlaceOrder(placeOrderRequest);

                if (placeOrderResp.StatusCode == 200)
                {
                    var successPlaceOrderData = (ThyagaPlaceOrderResponse)placeOrderResp.Data;

                    if (successPlaceOrderData.status == "SUCCESSFUL")
                    {
                        // The card is charged only now, after the order exists at Thyaga, with the
                        // trace as the gateway sequence number.
                        DPSIBaseResponse ipgResp = _dpIPGService.DoCardPayment(initialCardPaymentData);

                        if (ipgResp.statusCode == 200)
                        {
                            // On statusCode 200 data holds SuccessCardPaymentData, but the
                            // transaction status inside it still decides the outcome: SUCCESS,
                            // BLOCKED or anything else.
                            SuccessCardPaymentData successData = (SuccessCardPaymentData)ipgResp.data;

                            if (successData.transaction.status == "SUCCESS")
                            {
                                transaction.card_payment_status = TransactionStatus.SUCCESS;
                                transaction.card_payment_description = successData.transaction.description;
                                transaction.card_payment_time = DateTime.Now;
                                transaction.ipg_transaction_id = successData.transaction.id.ToString();

                                // Saving the successful charge before ConfirmOrder keeps a record
                                // that money was taken even if the confirmation call throws; the
                                // catch then answers SYSTEM_ERROR and the finally saves again with
                                // the card still marked SUCCESS.
                                await _dbContext.SaveChangesAsync();

                                // The purchaseId returned when the order was placed ties this
                                // confirmation to that order; the sender name and card brand go as
                                // payeeName and paymentType.
                                var confirmOrderReq = new ConfirmOrderRequest()
                                {
                                    payeeName = request.senderName,
                                    paymentType = request.cardBrand,
                                    purchaseId = successPlaceOrderData.purchaseId
                                };

                                // fatalErrors stays true when confirmation completes; each failure
                                // branch sets it false, and false is what triggers the void below.
                                var fatalErrors = true;

                                var confirmOrderResp = _thyagaAPIService.ConfirmOrder(confirmOrderReq);

                                // Confirmation counts only with HTTP 200 and status COMPLETE; the
                                // purchase id and voucher id from this reply are then stored on
                                // the row.
                                if (confirmOrderResp.StatusCode == 200)
                                {
                                    var successConfirmOrderData = (ThyagaConfirmOrderResponse)confirmOrderResp.Data;

                                    if (successConfirmOrderData.status == "COMPLETE")
                                    {
                                        transaction.thyaga_payment_status = TransactionStatus.SUCCESS;
                                        transaction.thyaga_transaction_id = successConfirmOrderData.purchaseId;
                                        transaction.thyaga_voucher_id = successConfirmOrderData.voucherId;
                                        transaction.thyaga_payment_time = DateTime.Now;

                                        // The success payload is read back from the row, so amount
                                        // is the card charge and reveive_amount_lkr the
                                        // beneficiary's LKR value, both sent as strings.
                                        resp = BaseResponse.GenerateResponse(new
                                        {
                                            card_transaction_id = transaction.trace,
                                            card_type = request.cardBrand,
                                            benefeciaty_first_name = transaction.receiver_name,
                                            benefeciaty_contact = transaction.mobile_number,
                                            thyaga_transaction_id = transaction.thyaga_transaction_id,
                                            amount = transaction.amount.ToString(),
                                            reveive_amount_lkr = transaction.beneficiary_received_amount_lkr.ToString(),
                                            date = transaction.initiated_time
                                        }, ResponseCode.SUCCESS);
                                    }
                                    else
                                    {
                                        transaction.thyaga_payment_status = TransactionStatus.FAILED;
                                        transaction.thyaga_payment_time = DateTime.Now;
                                        fatalErrors = false;
                                    }
                                }
                                else
                                {
                                    // A non-200 confirmation reply is handled the same way as a
                                    // status other than COMPLETE.
                                    transaction.thyaga_payment_status = TransactionStatus.FAILED;
                                    transaction.thyaga_payment_time = DateTime.Now;
                                    fatalErrors = false;
                                }

                                // When confirmation fails the charge is voided with the gateway
                                // transaction id saved above; the void result is recorded on the
                                // row, but the caller gets the same THYAGA_GENERAL_ERROR_STATE
                                // response whether the void works or not.
                                if (!fatalErrors)
                                {
                                    string remarks = "Thyaga failed to comfirm order for sequence : " + sequence;
                                    var voidPaymentResp = _dpIPGService.VoidPayment(transaction.ipg_transaction_id, remarks, Submerchants.TPCL);

                                    if (voidPaymentResp.statusCode == 200)
                                    {
                                        // A 200 void reply carries SuccessVoidRefundData, whose
                                        // status string is stored as the void description.
                                        SuccessVoidRefundData successVoidData = (SuccessVoidRefundData)voidPaymentResp.data;

                                        transaction.ipg_void_description = successVoidData.status;
                                        transaction.ipg_void_status = TransactionStatus.SUCCESS;
                                        transaction.ipg_void_tran_id = successVoidData.transactionId;
                                        transaction.ipg_void_payment_time = DateTime.Now;
                                    }
                                    else
                                    {
                                        // Any other void reply is read as ErrorData, and its
                                        // message and code are stored on the row.
                                        ErrorData failedVoidData = (ErrorData)voidPaymentResp.data;

                                        transaction.ipg_void_message = failedVoidData.message;
                                        transaction.ipg_void_status = TransactionStatus.FAILED;
                                        transaction.ipg_void_code = failedVoidData.code;
                                        transaction.ipg_void_payment_time = DateTime.Now;
                                    }

                                    resp = BaseResponse.GenerateResponse(new
                                    {
                                        message = "Failed to confirm order",
                                        code = (int)ResponseCode.THYAGA_GENERAL_ERROR_STATE
                                    }, ResponseCode.THYAGA_GENERAL_ERROR_STATE, HttpStatusCode.UnprocessableEntity);
                                }
                            }
                            else if (successData.transaction.status == "BLOCKED")
                            {
                                // A BLOCKED card fails both statuses, as no confirmation follows
                                // on this path; the gateway's description is kept and the app
                                // receives IPG_CARD_BLOCKED.
                                transaction.card_payment_status = TransactionStatus.FAILED;
                                transaction.thyaga_payment_status = TransactionStatus.FAILED;
                                transaction.card_payment_description = successData.transaction.description;
                                transaction.card_payment_time = DateTime.Now;

                                resp = BaseResponse.GenerateResponse(new
                                {
                                    message = "This card cannot be used to perform transactions",
                                    code = (int)ResponseCode.IPG_CARD_BLOCKED
                                }, ResponseCode.IPG_CARD_BLOCKED, HttpStatusCode.UnprocessableEntity);
                            }
                            else
                            {
                                // Any other card status ends the same way but reports
                                // IPG_UNKNOWN_ERROR.
                                transaction.card_payment_status = TransactionStatus.FAILED;
                                transaction.thyaga_payment_status = TransactionStatus.FAILED;
                                transaction.card_payment_description = successData.transaction.description;
                                transaction.card_payment_time = DateTime.Now;

                                resp = BaseResponse.GenerateResponse(new
                                {
                                    message = "Card deduction failed!",
                                    code = (int)ResponseCode.IPG_UNKNOWN_ERROR
                                }, ResponseCode.IPG_UNKNOWN_ERROR, HttpStatusCode.UnprocessableEntity);
                            }
                        }
                        else
                        {
                            // A non-200 charge reply carries ErrorData, whose message becomes the
                            // card description.
                            ErrorData errorData = (ErrorData)ipgResp.data;

                            transaction.card_payment_status = TransactionStatus.FAILED;
                            transaction.thyaga_payment_status = TransactionStatus.FAILED;
                            transaction.card_payment_description = errorData.message;
                            transaction.card_payment_time = DateTime.Now;

                            resp = BaseResponse.GenerateResponse(new
                            {
                                message = "Card deduction failed!",
                                code = (int)ResponseCode.IPG_UNKNOWN_ERROR
                            }, ResponseCode.IPG_UNKNOWN_ERROR, HttpStatusCode.UnprocessableEntity);
                        }
                    }
                    else
                    {
                        // An order Thyaga didn't accept leaves card_payment_status PENDING because
                        // the card was never charged; only the Thyaga status becomes FAILED.
                        transaction.thyaga_payment_status = TransactionStatus.FAILED;
                        transaction.thyaga_payment_time = DateTime.Now;

                        resp = BaseResponse.GenerateResponse(new
                        {
                            message = "Failed to place order",
                            code = (int)ResponseCode.THYAGA_GENERAL_ERROR_STATE
                        }, ResponseCode.THYAGA_GENERAL_ERROR_STATE, HttpStatusCode.UnprocessableEntity);
                    }
                }
                else
                {
                    // Same outcome when the place-order call itself does not return 200.
                    transaction.thyaga_payment_status = TransactionStatus.FAILED;
                    transaction.thyaga_payment_time = DateTime.Now;

                    resp = BaseResponse.GenerateResponse(new
                    {
                        message = "Failed to place order",
                        code = (int)ResponseCode.THYAGA_GENERAL_ERROR_STATE
                    }, ResponseCode.THYAGA_GENERAL_ERROR_STATE, HttpStatusCode.UnprocessableEntity);
                }
            }
            catch (Exception ex)
            {
                // ToString() here is the service's inherited one, which gives its type name as the
                // log source.
                _log.Error(ToString(), ex);

                resp = BaseResponse.GenerateResponse(new
                {
                    message = "Thyaga payment failed!"
                }, ResponseCode.SYSTEM_ERROR, HttpStatusCode.InternalServerError);
            }
            finally
            {
                // Runs on every way out of the try, exceptions included, so the row is written
                // with the latest statuses; Update marks the whole entity as modified.
                _dbContext.ThyagaTransactions.Update(transaction);
                await _dbContext.SaveChangesAsync();
            }

            // Fallback for the case where no branch assigned a response.
            if (resp == null)
            {
                resp = BaseResponse.GenerateResponse(new
                {
                    message = "Thyaga payment failed!"
                }, ResponseCode.THYAGA_UNKNOWN_ERROR, HttpStatusCode.UnprocessableEntity);
            }

            return resp;
        }

        /// <summary>
        /// First half of the 3DS purchase: prices the order, checks the KYC allowance, saves the
        /// row, places the Thyaga order and asks the gateway for a 3DS session. The card is not
        /// charged and the order not confirmed here; the row is left with card_payment_status
        /// PENDING and the Thyaga purchaseId stored, which PaymentCallback3DS relies on.
        /// </summary>
        public async Task<BaseResponse> PlaceOrder3DS(ThyagaPlaceOrderRequest request)
        {
            MobileUser? user = null;
            string prefix = SequenceGenerator.SequencePrefixes.THYAGA;
            // The sequence is drawn before the KYC check, so a request rejected there still uses
            // up a number.
            long id = await _sequenceGenerator.Nextval(SequenceGenerator.Sequences.THYAGA_SEQUENCE);
            string sequence = prefix + id.ToString();

            ThyagaTransaction transaction = new ThyagaTransaction()
            {
                message = request.message,
                mobile_number = request.mobileNumber,
                product_id = request.productId,
                receiver_name = request.receiverName,
                send_at = request.sendAt,
                send_later = request.sendLater,
                sender_name = request.senderName,
                theme_id = request.themeId,
                via_email = request.viaEmail,
                via_sms = request.viaSms,
                trace = sequence,
                card_brand = request.cardBrand,
                currency_code = request.currencyCode,
                card_payment_status = TransactionStatus.PENDING,
                thyaga_payment_status = TransactionStatus.PENDING,
                initiated_time = DateTime.Now
            };

            var commissionRequest = new ThyagaInitialCommisionDeductionData()
            {
                amount_lkr = request.amount,
                currency = request.currencyCode,
                cardBrand = request.cardBrand,
                providerBankCode = request.providerBankCode
            };
            // Pricing runs before the user lookup and KYC check, so the commission engine is
            // called even for a request the check then rejects.
            var commissionData = await _commissionEngine.ThyagaCommissionDeduction(commissionRequest);

            transaction.exchange_rate_lkr = commissionData.exchange_rate_lkr;
            transaction.ipg_rate = commissionData.ipg_rate;
            transaction.ipg_commission = commissionData.ipg_commission;
            transaction.bank_charge = commissionData.bank_charge;
            transaction.beneficiary_received_amount_lkr = request.amount;
            transaction.amount = commissionData.charge_amount;

            user = _dbContext.MobileUsers.Find(request.Auth.Id);

            // Takes the first KYC record for the user.
            var kyc = _dbContext.Kycs.Where(x => x.user_table_id == user.id).FirstOrDefault();

            // A user whose KYC is still PENDING may go on only while remaining_tran_count is not
            // zero; at zero the request ends here with BadRequest before the row is added, so
            // nothing is saved for it. PaymentCallback3DS sets the count to zero after a
            // successful charge.
            if (kyc.status == KycStatus.PENDING && user.remaining_tran_count == 0)
            {
                return BaseResponse.GenerateResponse(new
                {
                    message = "No enough transactions to proceed"
                }, ResponseCode.KYC_EXCEEDED_TRANSACTION_COUNT, HttpStatusCode.BadRequest);
            }

            transaction.country = user.country;
            transaction.user_type = UserTypes.MOBILE;
            transaction.user_table_id = user.id;
            _dbContext.ThyagaTransactions.Add(transaction);
            // Saved here so transaction.id has its stored value before it is read into tranId;
            // that id is the same key PaymentCallback3DS uses to find the row.
            await _dbContext.SaveChangesAsync();

            // Same date format and +94 rewrite as in PlaceOrder; here they run outside any try, so
            // a short mobile number throws out of the method after the row is already saved.
            string sendAtFormatted = request.sendAt.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'", System.Globalization.CultureInfo.InvariantCulture);
            var placeOrderRequest = new PlaceOrderRequest
            {
                sequence = sequence,
                amount = request.amount,
                message = request.message,
                mobileNumber = "+94" + request.mobileNumber.Substring(1, 9),
                email = request.email,
                productId = request.productId,
                receiverName = request.receiverName,
                sendAt = sendAtFormatted,
                sendLater = request.sendLater,
                senderName = request.senderName,
                themeId = request.themeId,
                viaEmail = request.viaEmail,
                viaSms = request.viaSms
            };

            // Payload for the gateway's 3DS session: amount and currency are the commission
            // engine's charge values, the CVV comes from the request, and tranType marks it as a
            // thyaga transaction.
            var requestPayload = new InitialGet3DSPaymentPayloadData()
            {
                tranType = "thyaga",
                email = request.Auth.Username,
                tranId = transaction.id,
                card_id = request.cardId,
                wallet_id = user.wallet_id,
                trace_no = sequence,
                currency = commissionData.currency_code,
                amount = commissionData.charge_amount.ToString(),
                cvv = request.Cvv
            };

            BaseResponse resp;

            // The order is placed with Thyaga before the 3DS session, so a session is only
            // requested for an order Thyaga accepted.
            var placeOrderResp = _thyagaAPIService.PlaceOrder(placeOrderRequest);

            if (placeOrderResp.StatusCode == 200)
            {
                var successPlaceOrderData = (ThyagaPlaceOrderResponse)placeOrderResp.Data;

                if (successPlaceOrderData.status == "SUCCESSFUL")
                {
                    try
                    {
                        // The purchaseId is stored now because the callback needs it to confirm
                        // the order; a later confirmation overwrites it with the purchaseId that
                        // ConfirmOrder returns.
                        transaction.thyaga_transaction_id = successPlaceOrderData.purchaseId;

                        var ipgResp = _dpIPGService.Get3DSSession(requestPayload);

                        // The gateway response is returned whole as the payload and its statusCode
                        // becomes the HTTP status, so a gateway error status passes through while
                        // the response code still reads IPG_3DS_INITIATION_SUCCESS.
                        resp = BaseResponse.GenerateResponse(ipgResp, ResponseCode.IPG_3DS_INITIATION_SUCCESS, (HttpStatusCode)ipgResp.statusCode);
                    }
                    catch (Exception ex)
                    {
                        _log.Error("Exception", ex);

                        // A gateway exception fails only the Thyaga status; the card status stays
                        // PENDING since no charge was made here.
                        transaction.thyaga_payment_status = TransactionStatus.FAILED;
                        transaction.thyaga_payment_time = DateTime.Now;

                        resp = BaseResponse.GenerateResponse(new
                        {
                            message = "Thyaga 3DS payment failed!"
                        }, ResponseCode.SYSTEM_ERROR, HttpStatusCode.InternalServerError);
                    }
                }
                else
                {
                    // These failures answer with HTTP 500, where PlaceOrder answers the same cases
                    // with 422.
                    transaction.thyaga_payment_status = TransactionStatus.FAILED;
                    transaction.thyaga_payment_time = DateTime.Now;

                    resp = BaseResponse.GenerateResponse(new
                    {
                        message = "Failed to place order",
                        code = (int)ResponseCode.THYAGA_GENERAL_ERROR_STATE
                    }, ResponseCode.THYAGA_GENERAL_ERROR_STATE, HttpStatusCode.InternalServerError);
                }
            }
            else
            {
                transaction.thyaga_payment_status = TransactionStatus.FAILED;
                transaction.thyaga_payment_time = DateTime.Now;

                resp = BaseResponse.GenerateResponse(new
                {
                    message = "Failed to place order",
                    code = (int)ResponseCode.THYAGA_GENERAL_ERROR_STATE
                }, ResponseCode.THYAGA_GENERAL_ERROR_STATE, HttpStatusCode.InternalServerError);
            }

            // A single save at the end records the order outcome; the KYC return above leaves
            // before this point.
            _dbContext.ThyagaTransactions.Update(transaction);
            await _dbContext.SaveChangesAsync();

            return resp;
        }

        /// <summary>
        /// Finishes a 3DS purchase when the gateway posts back: id is the ThyagaTransaction row id
        /// and payload the gateway's JSON result. On SUCCESS it records the charge, confirms the
        /// Thyaga order with the purchaseId stored by PlaceOrder3DS, and voids the charge if
        /// confirmation fails. Only a row whose card status is still PENDING is processed, so a
        /// repeated callback gets AlreadyActedOn and changes nothing.
        /// </summary>
        public async Task<BaseResponse> PaymentCallback3DS(long id, string payload)
        {
            _3DSPaymentServerResponse? paymentResp = null;
            BaseResponse? resp = null;

            try
            {
                // Malformed JSON is only logged; paymentResp stays null and the row is then failed
                // with the "Invalid response" description.
                paymentResp = JsonConvert.DeserializeObject<_3DSPaymentServerResponse>(payload);
            }
            catch (Exception ex)
            {
                _log.Error("3ds payment response exception", ex);
            }

            var thyagaTransaction = _dbContext.ThyagaTransactions.Find(id);
            if (thyagaTransaction.card_payment_status != TransactionStatus.PENDING)
            {
                return BaseResponse.GenerateResponse(new { message = "Transaction already processed" }, ResponseCode.AlreadyActedOn, System.Net.HttpStatusCode.UnprocessableEntity);
            }
            // The owning user is loaded so a successful charge can reset its remaining transaction
            // count.
            var user = _dbContext.MobileUsers.Find(thyagaTransaction.user_table_id);

            if (paymentResp != null)
            {
                if (paymentResp.status == "SUCCESS")
                {
                    thyagaTransaction.card_payment_status = TransactionStatus.SUCCESS;
                    thyagaTransaction.card_payment_description = paymentResp.transaction.description;
                    thyagaTransaction.card_payment_time = DateTime.Now;
                    thyagaTransaction.ipg_transaction_id = paymentResp.transaction.id.ToString();

                    // Zeroing the count links to the KYC check in PlaceOrder3DS: a user still in
                    // KYC PENDING can't start another 3DS purchase after this; the change is
                    // written by the SaveChangesAsync at the end.
                    user.remaining_tran_count = 0;

                    // payeeName and paymentType come from the row because the callback has no
                    // original request; purchaseId is the one PlaceOrder3DS stored.
                    var confirmOrderReq = new ConfirmOrderRequest()
                    {
                        payeeName = thyagaTransaction.sender_name,
                        paymentType = thyagaTransaction.card_brand,
                        purchaseId = thyagaTransaction.thyaga_transaction_id
                    };

                    // Same meaning as in PlaceOrder: true means confirmed, false triggers the
                    // void.
                    var fatalErrors = true;

                    var confirmOrderResp = _thyagaAPIService.ConfirmOrder(confirmOrderReq);

                    if (confirmOrderResp.StatusCode == 200)
                    {
                        var successConfirmOrderData = (ThyagaConfirmOrderResponse)confirmOrderResp.Data;

                        if (successConfirmOrderData.status == "COMPLETE")
                        {
                            thyagaTransaction.thyaga_payment_status = TransactionStatus.SUCCESS;
                            thyagaTransaction.thyaga_transaction_id = successConfirmOrderData.purchaseId;
                            thyagaTransaction.thyaga_voucher_id = successConfirmOrderData.voucherId;
                            thyagaTransaction.thyaga_payment_time = DateTime.Now;

                            resp = BaseResponse.GenerateResponse(new
                            {
                                card_transaction_id = thyagaTransaction.trace,
                                card_type = thyagaTransaction.card_brand,
                                benefeciaty_first_name = thyagaTransaction.receiver_name,
                                benefeciaty_contact = thyagaTransaction.mobile_number,
                                thyaga_transaction_id = thyagaTransaction.thyaga_transaction_id,
                                amount = thyagaTransaction.amount.ToString(),
                                reveive_amount_lkr = thyagaTransaction.beneficiary_received_amount_lkr.ToString(),
                                date = thyagaTransaction.initiated_time
                            }, ResponseCode.SUCCESS);
                        }
                        else
                        {
                            thyagaTransaction.thyaga_payment_status = TransactionStatus.FAILED;
                            thyagaTransaction.thyaga_payment_time = DateTime.Now;
                            fatalErrors = false;
                        }
                    }
                    else
                    {
                        thyagaTransaction.thyaga_payment_status = TransactionStatus.FAILED;
                        thyagaTransaction.thyaga_payment_time = DateTime.Now;
                        fatalErrors = false;
                    }

                    if (!fatalErrors)
                    {
                        string remarks = "Thyaga failed to comfirm order for sequence : " + thyagaTransaction.trace;
                        // Voids with the gateway transaction id just taken from the callback
                        // payload; the caller gets THYAGA_GENERAL_ERROR_STATE whether the void
                        // succeeds or not.
                        var voidPaymentResp = _dpIPGService.VoidPayment(thyagaTransaction.ipg_transaction_id, remarks, Submerchants.TPCL);

                        if (voidPaymentResp.statusCode == 200)
                        {
                            SuccessVoidRefundData successVoidData = (SuccessVoidRefundData)voidPaymentResp.data;

                            thyagaTransaction.ipg_void_description = successVoidData.status;
                            thyagaTransaction.ipg_void_status = TransactionStatus.SUCCESS;
                            thyagaTransaction.ipg_void_tran_id = successVoidData.transactionId;
                            thyagaTransaction.ipg_void_payment_time = DateTime.Now;
                        }
                        else
                        {
                            ErrorData failedVoidData = (ErrorData)voidPaymentResp.data;

                            thyagaTransaction.ipg_void_message = failedVoidData.message;
                            thyagaTransaction.ipg_void_status = TransactionStatus.FAILED;
                            thyagaTransaction.ipg_void_code = failedVoidData.code;
                            thyagaTransaction.ipg_void_payment_time = DateTime.Now;
                        }

                        resp = BaseResponse.GenerateResponse(new
                        {
                            message = "Failed to confirm order",
                            code = (int)ResponseCode.THYAGA_GENERAL_ERROR_STATE
                        }, ResponseCode.THYAGA_GENERAL_ERROR_STATE, HttpStatusCode.UnprocessableEntity);
                    }
                }
                else if (paymentResp.status == "BLOCKED")
                {
                    // BLOCKED and every other card status fail both statuses and keep the
                    // gateway's description, differing only in the response code sent back.
                    thyagaTransaction.card_payment_status = TransactionStatus.FAILED;
                    thyagaTransaction.thyaga_payment_status = TransactionStatus.FAILED;
                    thyagaTransaction.card_payment_description = paymentResp.transaction.description;
                    thyagaTransaction.card_payment_time = DateTime.Now;

                    resp = BaseResponse.GenerateResponse(new
                    {
                        message = "This card cannot be used to perform transactions",
                        code = (int)ResponseCode.IPG_CARD_BLOCKED
                    }, ResponseCode.IPG_CARD_BLOCKED, HttpStatusCode.UnprocessableEntity);
                }
                else
                {
                    thyagaTransaction.card_payment_status = TransactionStatus.FAILED;
                    thyagaTransaction.thyaga_payment_status = TransactionStatus.FAILED;
                    thyagaTransaction.card_payment_description = paymentResp.transaction.description;
                    thyagaTransaction.card_payment_time = DateTime.Now;

                    resp = BaseResponse.GenerateResponse(new
                    {
                        message = "Card deduction failed!",
                        code = (int)ResponseCode.IPG_UNKNOWN_ERROR
                    }, ResponseCode.IPG_UNKNOWN_ERROR, HttpStatusCode.UnprocessableEntity);
                }
            }
            else
            {
                // With no parsed payload both statuses are failed and the app receives
                // IPG_CARD_BLOCKED together with the card deduction message.
                thyagaTransaction.card_payment_status = TransactionStatus.FAILED;
                thyagaTransaction.thyaga_payment_status = TransactionStatus.FAILED;
                thyagaTransaction.card_payment_description = "Invalid response";
                thyagaTransaction.card_payment_time = DateTime.Now;

                resp = BaseResponse.GenerateResponse(new
                {
                    message = "Card deduction failed!",
                    code = (int)ResponseCode.IPG_CARD_BLOCKED
                }, ResponseCode.IPG_CARD_BLOCKED, HttpStatusCode.UnprocessableEntity);
            }

            // One save writes the transaction and the user's count change above.
            _dbContext.ThyagaTransactions.Update(thyagaTransaction);
            await _dbContext.SaveChangesAsync();

            if (resp == null)
            {
                resp = BaseResponse.GenerateResponse(new
                {
                    message = "Thyaga payment failed!",
                    code = (int)ResponseCode.IPG_UNKNOWN_ERROR
                }, ResponseCode.IPG_UNKNOWN_ERROR, HttpStatusCode.UnprocessableEntity);
            }

            return resp;
        }

        /// <summary>
        /// Returns the stored outcome of one transaction. The query matches both the row id and the
        /// caller's id, so a row belonging to another user gets the same NotFound reply as a
        /// missing one; status is the Thyaga payment status, not the card status.
        /// </summary>
        public async Task<BaseResponse> GetFinalTransactionStatus(GetFinalTransactionStatusRequest request)
        {
            var transaction = _dbContext.ThyagaTransactions.Where(x => x.id == request.TransactionId && x.user_table_id == request.Auth.Id).FirstOrDefault();
            if (transaction == null)
            {
                return BaseResponse.GenerateResponse(new { message = "Transaction not found" }, ResponseCode.NotFound, System.Net.HttpStatusCode.UnprocessableEntity);
            }

            return await BaseResponse.GenerateResponseAsync(new
            {
                card_transaction_id = transaction.trace,
                card_type = transaction.card_brand,
                benefeciaty_first_name = transaction.receiver_name,
                benefeciaty_contact = transaction.mobile_number,
                thyaga_transaction_id = transaction.thyaga_transaction_id,
                amount = transaction.amount.ToString(),
                reveive_amount_lkr = transaction.beneficiary_received_amount_lkr.ToString(),
                date = transaction.initiated_time,
                status = transaction.thyaga_payment_status
            }, ResponseCode.SUCCESS);
        }

        /// <summary>
        /// Lists transactions in a date window, optionally narrowed to one user by uid and to one
        /// country code, and returns them with all countries and the users who own them. Both
        /// bounds are inclusive, so a row whose created_at equals to_date is included, while one a
        /// moment later is not.
        /// </summary>
        public async Task<BaseResponse> GetThyagaTransactions(ThyagaGetTransactionsRequest request)
        {
            List<Models.Mobile.Country> countries;
            List<Models.Mobile.MobileUser> users = new List<Models.Mobile.MobileUser>();

            countries = await _dbContext.Countries.ToListAsync();

            // The user is looked up before the uid is checked; when user_uid is empty this result
            // plays no part in the filtering.
            Models.Mobile.MobileUser? user = _dbContext.MobileUsers.Where(x => x.uid == request.user_uid).FirstOrDefault();

            List<ThyagaTransaction> transactions;

            if (!string.IsNullOrEmpty(request.user_uid))
            {
                if (user != null)
                {
                    if (!string.IsNullOrEmpty(request.country_code))
                    {
                        transactions = _dbContext.ThyagaTransactions.Where(x => x.user_table_id == user.id && x.created_at >= request.from_date && x.created_at <= request.to_date && x.country == request.country_code).ToList();
                    }
                    else
                    {
                        transactions = _dbContext.ThyagaTransactions.Where(x => x.user_table_id == user.id && x.created_at >= request.from_date && x.created_at <= request.to_date).ToList();
                    }
                }
                else
                {
                    // A uid that matches no user yields an empty list rather than falling back to
                    // every user's transactions.
                    transactions = new List<ThyagaTransaction>();
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(request.country_code))
                {
                    transactions = _dbContext.ThyagaTransactions.Where(x => x.created_at >= request.from_date && x.created_at <= request.to_date && x.country == request.country_code).ToList();
                }
                else
                {
                    transactions = _dbContext.ThyagaTransactions.Where(x => x.created_at >= request.from_date && x.created_at <= request.to_date).ToList();
                }
            }

            // Distinct ids keep the Contains list short: five transactions from two users load
            // just those two users.
            IEnumerable<long> transactionUserIds = transactions.Select(t => t.user_table_id).Distinct();

            users = _dbContext.MobileUsers
                   .Where(u => transactionUserIds.Contains(u.id))
                   .ToList();

            // Replaces each row's country code with the country's name, or "-" when the code is
            // not among the loaded countries; this edits the loaded entities in memory, and no
            // save follows in this method.
            foreach (var item in transactions)
            {
                var c = countries.Where(x => x.code == item.country).FirstOrDefault();
                item.country = c != null ? c.name : "-";
            }

            return new GetThyagaTransactionsResponse(transactions, countries, users, ResponseCode.SUCCESS, HttpStatusCode.OK);
        }
    }
}
