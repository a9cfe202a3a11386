/*
 * Books doctor appointments for mobile users through an external channelling API, charges the
 * user's saved card through a payment gateway, and manages each user's saved patients. Each lookup
 * method fetches a token from _echannellingAPIService and calls one endpoint. It either wraps the
 * returned data or answers UnprocessableEntity. Booking saves a PENDING EchannellingTransaction,
 * prices it with _commissionEngine, charges the card, and completes the booking only after a
 * successful charge, voiding the charge if completion fails. The 3DS variant splits this in two:
 * BookAppointment3DS opens a session, and PaymentCallback3DS finishes the booking later using the
 * transaction id.
 */
using System.Net;
using EChannelling;
using EChannelling.Helpers.Requests;
using EChannelling.Helpers.Responses;
using WelreRix.Data;
using WelreRix.Persistance;
using WelreRix.Responses.Backend;
using WelreRix.Responses.Mobile;
using WelreRix.Requests.Backend;
using WelreRix.Requests.Mobile;
using DirectPay;
using DirectPay.IPG;
using DirectPay.IPG.Models;
using Microsoft.EntityFrameworkCore;
using Logger_.NET_;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using WelreRix.Models.Transaction;
using DirectPay.Helpers.Responses;
using WelreRix.Services.Backend;
using WelreRix.Models.Mobile;
using Innofactor.EfCoreJsonValueConverter;
using Microsoft.Extensions.Configuration;
using static System.Net.Mime.MediaTypeNames;
using DirectPay.Helpers.Responses.Models;
using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace WelreRix.Services.Mobile
{
    /// <summary>
    /// Keeps no per-request state of its own; every method works through the injected services, and
    /// database writes go through the shared _dbContext, whose SaveChangesAsync flushes every
    /// change tracked on it at that moment.
    /// </summary>
    class EChannellingService : IEChannellingService
    {
        /// <summary>
        /// Database context for channelling transactions, saved patients, mobile users, KYC rows
        /// and countries; entities read through it are tracked, which is why plain property
        /// assignments such as remaining_tran_count = 0 reach the database on the next
        /// SaveChangesAsync.
        /// </summary>
        private IApplicationDBContext _dbContext;
        /// <summary>
        /// Client for the channelling API; each call returns a result whose StatusCode is compared
        /// with 200 and whose Data is cast to the success type of that endpoint, or read as JSON on
        /// failure.
        /// </summary>
        private EChannellingAPIService _echannellingAPIService;
        /// <summary>
        /// Supplies the numeric part of each booking's trace string.
        /// </summary>
        private ISequenceGenerator _sequenceGenerator;
        /// <summary>
        /// Payment gateway client for direct card charges, 3DS sessions and voids; its results use
        /// a lowercase statusCode and data, and data is cast to ErrorData whenever statusCode is
        /// not 200.
        /// </summary>
        private DPIPGService _dpIPGService;
        /// <summary>
        /// Turns an LKR total plus currency, card brand and provider bank into the amount actually
        /// charged, along with the exchange rate, gateway rate, gateway commission and bank charge
        /// that are stored on the transaction.
        /// </summary>
        private ICommissionEngine _commissionEngine;
        /// <summary>
        /// Used only in the 3DS paths, to record exceptions that are caught there and not rethrown.
        /// </summary>
        private Log _log;
        /// <summary>
        /// All six dependencies are stored as given; none are checked here, so a missing one only
        /// shows up when a method first uses it.
        /// </summary>
        public EChannellingService(IApplicationDBContext dBContext, ISequenceGenerator sequenceGenerator, EChannellingAPIService eChannellingAPIService, Log log, DPIPGService dpIPGService, ICommissionEngine commissionEngine)
        {
            _dbContext = dBContext;
            _sequenceGenerator = sequenceGenerator;
            _echannellingAPIService = eChannellingAPIService;
            _log = log;
            _dpIPGService = dpIPGService;
            _commissionEngine = commissionEngine;
        }

        /// <summary>
        /// Returns the hospital and specialization maps the app needs before searching. Both lists
        /// are fetched with the same token, and the response is built only when both calls return
        /// 200, so the caller never receives partial data. An empty or null token yields code
        /// 36866; every other lookup in this class reports a token failure as 36865.
        /// </summary>
        public async Task<BaseResponse> GetInitialData(BaseRequest request)
        {
            // The token is requested on every call to this method rather than kept in a field.
            var eToken = _echannellingAPIService.GetToken();
            if (!String.IsNullOrEmpty(eToken))
            {
                // The two calls run one after the other; the second is still made even if the
                // first has failed, because both results are checked only together below.
                var resSpc = _echannellingAPIService.GetSpecializations(eToken);
                var resHos = _echannellingAPIService.GetHospitals(eToken);
                if (resSpc.StatusCode == 200 && resHos.StatusCode == 200)
                {
                    // These casts expect Data to hold the endpoint's success type whenever
                    // StatusCode is 200; any other type would throw InvalidCastException.
                    var spcRes = (ECSuccessGetSpecializationData)resSpc.Data;
                    var hosRes = (ECSuccessGetHospitalData)resHos.Data;

                    return new EChannellingInitialDataResponse(hosRes.hosMap, spcRes.specialityMap, ResponseCode.SUCCESS, HttpStatusCode.OK);
                }
                else
                {
                    // The numeric code is sent twice, once in the body and once cast to
                    // ResponseCode, so clients can read it from either place.
                    return await BaseResponse.GenerateResponseAsync(new { Message = "Failed to get initial data", Code = 36865 }, (ResponseCode)36865, HttpStatusCode.UnprocessableEntity);
                }
            }
            else
            {
                return await BaseResponse.GenerateResponseAsync(new { Message = "Failed to get token", Code = 36866 }, (ResponseCode)36866, HttpStatusCode.UnprocessableEntity);
            }
        }

        /// <summary>
        /// Searches doctors by hospital, specialization and name, and returns the API's resultMap
        /// unchanged.
        /// </summary>
        public async Task<BaseResponse> GetDoctorList(EChannellingDoctorListRequest request)
        {
            string token = _echannellingAPIService.GetToken();
            if (!String.IsNullOrEmpty(token))
            {
                // The date is sent as an empty string and page and offset as "0", so callers
                // cannot choose a date or a page through this method.
                var req = new ECGetDoctorListRequest
                {
                    hosID = request.HospitalID,
                    specID = request.SpecializationID,
                    date = "",
                    name = request.Name,
                    page = "0",
                    offset = "0",
                };

                var res = _echannellingAPIService.GetDoctorList(token, req);
                if (res.StatusCode == 200)
                {
                    var docRes = (ECSucessDoctorListData)res.Data;
                    return new EChannellingDoctorListResponse(docRes.resultMap, ResponseCode.SUCCESS, HttpStatusCode.OK);
                }
                else
                {
                    return await BaseResponse.GenerateResponseAsync(new { Message = "Failed to get doctor list", Code = 36865 }, (ResponseCode)36865, HttpStatusCode.UnprocessableEntity);
                }
            }
            else
            {
                return await BaseResponse.GenerateResponseAsync(new { Message = "Failed to get token", Code = 36865 }, (ResponseCode)36865, HttpStatusCode.UnprocessableEntity);
            }
        }

        /// <summary>
        /// Lists a doctor's sessions at a hospital, with date, page and offset fixed to "", "0" and
        /// "0" as in the doctor search.
        /// </summary>
        public async Task<BaseResponse> GetSessionList(EChannellingSessionsRequest request)
        {
            string token = _echannellingAPIService.GetToken();
            if (!String.IsNullOrEmpty(token))
            {
                var req = new ECGetSessionListRequest
                {
                    hosID = request.HospitalID,
                    specID = request.SpecializationID,
                    docNo = request.DoctorNo,
                    date = "",
                    page = "0",
                    offset = "0"
                };

                var res = _echannellingAPIService.GetSessionsList(token, req);
                if (res.StatusCode == 200)
                {
                    // The whole ECSuccessSessionData object, not only a result map, is handed to
                    // EChannellingSessionResponse.
                    var data = (ECSuccessSessionData)res.Data;

                    return new EChannellingSessionResponse(data, ResponseCode.SUCCESS, HttpStatusCode.OK);
                }
                else
                {
                    return await BaseResponse.GenerateResponseAsync(new { Message = "Failed to get session list", Code = 36865 }, (ResponseCode)36865, HttpStatusCode.UnprocessableEntity);
                }
            }
            else
            {
                return await BaseResponse.GenerateResponseAsync(new { Message = "Failed to get token", Code = 36865 }, (ResponseCode)36865, HttpStatusCode.UnprocessableEntity);
            }
        }

        /// <summary>
        /// Asks the API for the next appointment number in a doctor's session at a hospital.
        /// </summary>
        public async Task<BaseResponse> NextAppointmnetNumber(EChannellingNextAppointmentRequest request)
        {
            string token = _echannellingAPIService.GetToken();
            if (!String.IsNullOrEmpty(token))
            {

                var req = new ECGetNextAppointmentRequest
                {
                    hosID = request.HospitalID,
                    docNo = request.DoctorNo,
                    date = request.Date.ToString("dd-MM-yyyy"),
                    time = request.Time
                };

                var res = _echannellingAPIService.NextAppointmnetNumber(token, req);
                if (res.StatusCode == 200)
                {
                    var data = (ECSuccessAppointmentData)res.Data;
                    // Unlike the lookups above, which use dedicated response types, this one
                    // passes resultMap through the generic response builder.
                    return await BaseResponse.GenerateResponseAsync(data.resultMap, ResponseCode.SUCCESS, HttpStatusCode.OK);
                }
                else
                {
                    return await BaseResponse.GenerateResponseAsync(new { Message = "Failed to get appointment data", Code = 36865 }, (ResponseCode)36865, HttpStatusCode.UnprocessableEntity);
                }
            }
            else
            {
                return await BaseResponse.GenerateResponseAsync(new { Message = "Failed to get token", Code = 36865 }, (ResponseCode)36865, HttpStatusCode.UnprocessableEntity);
            }
        }

        /// <summary>
        /// Loads the current appointment for a session and, in the same response, a price breakdown
        /// from GetApproxymate. The doctor and hospital charges the API returns are combined with
        /// the caller's card details, so the app sees both the appointment data and what the card
        /// would be charged. Its failure responses carry a plain string body, not the Message and
        /// Code object the other lookups return.
        /// </summary>
        public async Task<BaseResponse> GetAppointmentData(EChannellingGetAppointmentDataRequest request)
        {
            string token = _echannellingAPIService.GetToken();
            if (!String.IsNullOrEmpty(token))
            {
                var req = new ECGetCurrentAppointmentRequest
                {
                    hosID = request.HospitalID.ToString(),
                    docNo = request.DoctorID,
                    date = request.TheDate,
                    time = request.StartTime
                };

                var res = _echannellingAPIService.GetCurrentAppointment(token, req);
                if (res.StatusCode == 200)
                {
                    var data = (ECSuccessCurrentAppointmentData)res.Data;
                    var finalRes = await this.GetApproxymate(new EChannellingGetApproxymateRequest
                    {
                        cardID = request.cardID,
                        DoctorCharge = data.resultMap.doctorCharge,
                        HospitalCharge = data.resultMap.hospiCharge,
                        EchCharge = data.resultMap.hospiCharge * 0.2,
                        CardBrand = request.CardBrand,
                        ProviderBankCode = request.ProviderBankCode,
                        CurrencyCode = request.CurrencyCode,
                    });
                    // finalRes is a complete BaseResponse and is placed inside this body as a
                    // whole, next to the appointment data.
                    return await BaseResponse.GenerateResponseAsync(new { data = data.resultMap, finalRes = finalRes }, ResponseCode.SUCCESS, HttpStatusCode.OK);
                }
                else
                {
                    // The message string itself becomes the body here, unlike the anonymous
                    // Message/Code objects used by the other lookups.
                    return await BaseResponse.GenerateResponseAsync("Failed to get appointment data", (ResponseCode)36865, HttpStatusCode.UnprocessableEntity);
                }
            }
            else
            {
                return await BaseResponse.GenerateResponseAsync("Failed to get token", (ResponseCode)36865, HttpStatusCode.UnprocessableEntity);
            }
        }

        /// <summary>
        /// Prices a booking without saving anything. It sums the three LKR charges and asks the
        /// commission engine what the card would be charged. Every value is returned as a string:
        /// commission is the engine's additional_charge_lkr and amount is its charge_amount. For
        /// example, charges of 1000, 2500 and 200 send 3700 as amount_lkr, and the response reports
        /// those three charges alongside whatever the engine derives from 3700.
        /// </summary>
        public async Task<BaseResponse> GetApproxymate(EChannellingGetApproxymateRequest request)
        {
            // The charges are added as doubles, so fractional values pass through unrounded.
            var total = request.HospitalCharge + request.DoctorCharge + request.EchCharge;
            // This is the only commission request in the class that includes cardID; the booking
            // methods build theirs without it.
            var commReq = new EChannellingInitialCommisionDeductionData
            {
                cardID = request.cardID,
                amount_lkr = total,
                currency = request.CurrencyCode,
                cardBrand = request.CardBrand,
                providerBankCode = request.ProviderBankCode,
            };

            var res = await this._commissionEngine.EChannellingCommissionDeduction(commReq);

            return await BaseResponse.GenerateResponseAsync(new
            {
                currency_code = request.CurrencyCode,
                hospital_charge = request.HospitalCharge.ToString(),
                doctor_charge = request.DoctorCharge.ToString(),
                ech_charge = request.EchCharge.ToString(),
                commission = res.additional_charge_lkr.ToString(),
                amount = res.charge_amount.ToString(),
            }, ResponseCode.SUCCESS, HttpStatusCode.OK);
        }

        /// <summary>
        /// Books with a direct card charge within one request. A PENDING transaction is saved first
        /// under a new trace, so every later outcome updates an existing row. The method then
        /// prices the charge and charges the card, and only if the gateway reports SUCCESS does it
        /// complete the booking using request.Reference. If completion fails after a successful
        /// charge, that charge is voided. Every return path saves the row with neither status left
        /// PENDING.
        /// </summary>
        public async Task<BaseResponse> BookAppointment(EChannellingBookingRequest request)
        {
            string sPrefix = SequenceGenerator.SequencePrefixes.ECHANNELLING;
            long seq = await _sequenceGenerator.Nextval(SequenceGenerator.Sequences.ECHANNELLING_SEQUENCE);
            // The trace is the prefix immediately followed by the sequence number, with no
            // separator or padding: sequence 42 gives the prefix followed by 42.
            String sequence = sPrefix + seq.ToString();


            var transaction = new EchannellingTransaction();

            transaction.currency_code = request.CurrencyCode;
            // Title and name are joined with a single space, so an empty title still leaves a
            // leading space.
            transaction.patient_name = request.Title + " " + request.PatientName;
            transaction.patient_no = request.PatientNo.ToString();
            transaction.patient_mobile = request.PhoneNumber;
            transaction.hospital_id = request.HospitalID;
            transaction.hospital_name = request.HospitalName;
            transaction.doctor_id = request.DoctorID;
            transaction.doctor_name = request.DoctorName;
            transaction.appointment_day = request.TheDay;
            transaction.appointment_date = request.TheDate;
            transaction.appointment_no = request.AppointmentNo;
            // start_time starts as the caller's arrival time and is replaced by the API's given
            // time if the booking completes.
            transaction.start_time = request.ArriveTime;

            transaction.trace = sequence;
            transaction.card_brand = request.CardBrand;
            transaction.card_payment_status = TransactionStatus.PENDING;
            transaction.ec_booking_status = TransactionStatus.PENDING;
            // Local server time, like every timestamp this class sets on transactions.
            transaction.initiated_time = DateTime.Now;


            // Find looks up by primary key, so Auth.Id is the MobileUsers key; the user's country
            // and wallet are copied onto the transaction and the card payment.
            var mobileUser = _dbContext.MobileUsers.Find(request.Auth.Id);

            transaction.country = mobileUser.country;
            transaction.user_type = UserTypes.MOBILE;
            transaction.user_table_id = mobileUser.id;

            _dbContext.EchannellingTransactions.Add(transaction);
            // Saved before any external call, so a row exists for this trace even if the token,
            // the payment or the booking step fails.
            await _dbContext.SaveChangesAsync();

            // If the token comes back empty, everything inside the block is skipped and the method
            // falls through to the service-error handling at the end.
            var token = _echannellingAPIService.GetToken();

            if (!String.IsNullOrEmpty(token))
            {
                #region Process commission decuctions
                // The gross LKR total; it is stored as total_lkr, while the card is charged
                // commissionRes.charge_amount instead.
                double totalAmt = request.HospitalCharge + request.DoctorCharge + request.EchCharge;

                var initialCommReq = new EChannellingInitialCommisionDeductionData()
                {
                    amount_lkr = totalAmt,
                    currency = request.CurrencyCode,
                    cardBrand = request.CardBrand,
                    providerBankCode = request.ProviderBankCode,
                };

                var commissionRes = await this._commissionEngine.EChannellingCommissionDeduction(initialCommReq);

                // The pricing details are stored so the charge can be broken down later, as
                // GetFinalTransactionStatus does with ipg_commission, bank_charge and
                // exchange_rate_lkr.
                transaction.exchange_rate_lkr = commissionRes.exchange_rate_lkr;
                transaction.ipg_rate = commissionRes.ipg_rate;
                transaction.ipg_commission = commissionRes.ipg_commission;
                transaction.bank_charge = commissionRes.bank_charge;

                transaction.total_lkr = totalAmt;
                transaction.hospital_charge_lkr = request.HospitalCharge;
                transaction.doctor_charge_lkr = request.DoctorCharge;
                transaction.ec_charge_lkr = request.EchCharge;
                transaction.amount = commissionRes.charge_amount;
                _dbContext.EchannellingTransactions.Update(transaction);
                await _dbContext.SaveChangesAsync();
                #endregion  


                // The amount is sent as the double's default string form, and the trace is reused
                // as the gateway's sequence number, which ties the charge to this row.
                var initialCardPaymentRequest = new InitialCardPaymentData()
                {
                    cardID = request.CardId,
                    walletID = mobileUser.wallet_id,
                    sequenceNo = sequence,
                    amount = transaction.amount.ToString(),
                    currency = request.CurrencyCode,
                    submerchant = Submerchants.ECHANNELLING,
                };

                // A 200 from the gateway means it answered, not that the charge went through; that
                // is decided by transaction.status below.
                var paymentRes = _dpIPGService.DoCardPayment(initialCardPaymentRequest);

                if (paymentRes.statusCode == 200)
                {
                    var success_card_payment_data = (SuccessCardPaymentData)paymentRes.data;
                    if (success_card_payment_data.transaction.status == "SUCCESS")
                    {
                        transaction.card_payment_status = TransactionStatus.SUCCESS;
                        transaction.card_payment_description = success_card_payment_data.transaction.description;
                        transaction.card_payment_time = DateTime.Now;
                        // The gateway transaction id is kept because the void further down needs
                        // it.
                        transaction.ipg_transaction_id = success_card_payment_data.transaction.id.ToString();
                        _dbContext.EchannellingTransactions.Update(transaction);
                        await _dbContext.SaveChangesAsync();

                        // Complete booking
                        var bookingRes = _echannellingAPIService.CompleteBooking(token, request.Reference);
                        // request.Reference is passed to CompleteBooking only after the money has
                        // been taken, so no booking is confirmed for an unpaid charge.
                        if (bookingRes.StatusCode == 200)
                        {
                            var bookingData = (ECSuccessCompleteBookingData)bookingRes.Data;

                            // The API's patient number and given time replace the values the
                            // caller sent, and its refNo becomes ec_transaction_id, which is
                            // returned to the app as trx_no.
                            transaction.patient_no = bookingData.appointment.patientNo.ToString();
                            transaction.start_time = bookingData.appointment.givenTime.ToString();
                            transaction.ec_booking_status = TransactionStatus.SUCCESS;
                            transaction.ec_transaction_id = bookingData.appointment.refNo;
                            transaction.ec_booking_time = DateTime.Now;
                            _dbContext.EchannellingTransactions.Update(transaction);
                            await _dbContext.SaveChangesAsync();

                            // commission_charge carries transaction.amount, the full amount
                            // charged to the card, while total_charge is the LKR sum before
                            // commission.
                            return await BaseResponse.GenerateResponseAsync(new
                            {
                                card_brand = request.CardBrand,
                                patient_mobile = request.PhoneNumber,
                                patient_name = transaction.patient_name,
                                patient_no = transaction.patient_no,
                                patient_time = transaction.start_time,
                                patient_date = transaction.appointment_date,
                                hospital_charge = transaction.hospital_charge_lkr,
                                doctor_charge = transaction.doctor_charge_lkr,
                                ech_charge = transaction.ec_charge_lkr,
                                commission_charge = transaction.amount,
                                total_charge = transaction.total_lkr,
                                seq_number = transaction.trace,
                                trx_no = transaction.ec_transaction_id,
                                timestamp = transaction.initiated_time
                            }, ResponseCode.SUCCESS, HttpStatusCode.OK);
                        }
                        else
                        {
                            // On failure, Data is read as JSON and its message property becomes
                            // the booking description; the failure body is expected to contain
                            // that property.
                            var x = JObject.FromObject(bookingRes.Data);
                            transaction.ec_booking_status = TransactionStatus.FAILED;
                            transaction.ec_booking_description = x["message"].ToString();
                            transaction.ec_booking_time = DateTime.Now;

                            var desc = "Echannelling failed to place booking for sequence : " + sequence;

                            // The card has already been charged, so the charge is voided with a
                            // description that includes the trace, letting the gateway record be
                            // matched to this row.
                            var voidRes = _dpIPGService.VoidPayment(transaction.ipg_transaction_id, desc, Submerchants.ECHANNELLING);
                            // Either outcome of the void is recorded: on 200 the void status text
                            // and void transaction id, otherwise the gateway's error message and
                            // code. The app receives the same booking failure in both cases.
                            if (voidRes.statusCode == 200)
                            {
                                var void_data = (SuccessVoidRefundData)voidRes.data;
                                transaction.ipg_void_description = void_data.status;
                                transaction.ipg_void_status = TransactionStatus.SUCCESS;
                                transaction.ipg_void_tran_id = void_data.transactionId;
                                transaction.ipg_void_payment_time = DateTime.Now;
                            }
                            else
                            {
                                var data = (ErrorData)voidRes.data;
                                transaction.ipg_void_message = data.message;
                                transaction.ipg_void_status = TransactionStatus.FAILED;
                                transaction.ipg_void_code = data.code;
                                transaction.ipg_void_payment_time = DateTime.Now;
                            }
                            _dbContext.EchannellingTransactions.Update(transaction);
                            await _dbContext.SaveChangesAsync();

                            return await BaseResponse.GenerateResponseAsync(new { Message = "Booking failed", Code = 36865 }, (ResponseCode)36865, HttpStatusCode.UnprocessableEntity);
                        }
                    }
                    else if (success_card_payment_data.transaction.status == "BLOCKED")
                    {
                        // BLOCKED gets its own code, 36866, so the app can tell the user the card
                        // itself is unusable; every other non-SUCCESS status falls to the generic
                        // card failure with 36867.
                        transaction.card_payment_status = TransactionStatus.FAILED;
                        transaction.ec_booking_status = TransactionStatus.FAILED;
                        transaction.card_payment_description = success_card_payment_data.transaction.description;
                        transaction.ec_booking_description = "Card payment failed";
                        transaction.card_payment_time = DateTime.Now;
                        _dbContext.EchannellingTransactions.Update(transaction);
                        await _dbContext.SaveChangesAsync();

                        return await BaseResponse.GenerateResponseAsync(new { Message = "This card cannot be used to perform transactions", Code = 36866 }, (ResponseCode)36866, HttpStatusCode.UnprocessableEntity);
                    }
                    else
                    {
                        transaction.card_payment_status = TransactionStatus.FAILED;
                        transaction.ec_booking_status = TransactionStatus.FAILED;
                        transaction.card_payment_description = success_card_payment_data.transaction.description;
                        transaction.ec_booking_description = "Card payment failed";
                        transaction.card_payment_time = DateTime.Now;
                        _dbContext.EchannellingTransactions.Update(transaction);
                        await _dbContext.SaveChangesAsync();

                        return await BaseResponse.GenerateResponseAsync(new { Message = "Card payment failed", Code = 36867 }, (ResponseCode)36867, HttpStatusCode.UnprocessableEntity);
                    }
                }
                else
                {
                    // A non-200 reply means the gateway call itself failed; data then holds
                    // ErrorData, whose message is stored as the payment description.
                    var data = (ErrorData)paymentRes.data;
                    transaction.card_payment_status = TransactionStatus.FAILED;
                    transaction.ec_booking_status = TransactionStatus.FAILED;
                    transaction.card_payment_description = data.message;
                    transaction.ec_booking_description = "Card payment failed";
                    transaction.card_payment_time = DateTime.Now;
                    _dbContext.EchannellingTransactions.Update(transaction);
                    await _dbContext.SaveChangesAsync();

                    return await BaseResponse.GenerateResponseAsync(new { Message = "Card payment failed", Code = 36867 }, (ResponseCode)36867, HttpStatusCode.UnprocessableEntity);
                }
            }

            // Reached only when the token was empty, because every branch inside the token check
            // returns.
            transaction.card_payment_status = TransactionStatus.FAILED;
            transaction.ec_booking_status = TransactionStatus.FAILED;
            transaction.card_payment_description = "EChannelling service error";
            transaction.ec_booking_description = "EChannelling service error";
            transaction.card_payment_time = DateTime.Now;
            _dbContext.EchannellingTransactions.Update(transaction);
            await _dbContext.SaveChangesAsync();

            return await BaseResponse.GenerateResponseAsync(new { Message = "Booking failed", Code = 36865 }, (ResponseCode)36865, HttpStatusCode.UnprocessableEntity);
        }
        /// <summary>
        /// Starts a 3DS card payment for a booking instead of charging the card directly. It checks
        /// the user's KYC state and remaining transaction count, saves a PENDING transaction that
        /// already holds request.Reference as ec_transaction_id, prices it, and asks the gateway
        /// for a 3DS session whose tranId is this row's id. The gateway's reply goes back to the
        /// app, and PaymentCallback3DS later completes the booking using that id.
        /// </summary>
        public async Task<BaseResponse> BookAppointment3DS(EChannellingBookingRequest request)
        {
            var un = _dbContext.MobileUsers.Find(request.Auth.Id);
            // Only the first KYC row found for the user is considered.
            var kyc = await _dbContext.Kycs.Where(x => x.user_table_id == request.Auth.Id).FirstOrDefaultAsync();
            // A user whose KYC is still PENDING can book only while remaining_tran_count is not
            // zero; PaymentCallback3DS sets the count to 0 after a successful charge.
            if (kyc.status == KycStatus.PENDING && un.remaining_tran_count == 0)
            {
                return BaseResponse.GenerateResponse(new { Message = "No enough transactions to proceed" }, (ResponseCode)37120, HttpStatusCode.BadRequest);
            }

            long seq = await _sequenceGenerator.Nextval(SequenceGenerator.Sequences.ECHANNELLING_SEQUENCE);
            // The trace is "ECH" followed by the sequence number, so sequence 42 gives ECH42.
            String sequence = "ECH" + seq.ToString();


            var transaction = new EchannellingTransaction();

            transaction.currency_code = request.CurrencyCode;
            transaction.patient_name = request.Title + " " + request.PatientName;
            transaction.patient_no = request.PatientNo.ToString();
            transaction.patient_mobile = request.PhoneNumber;
            transaction.hospital_id = request.HospitalID;
            transaction.hospital_name = request.HospitalName;
            transaction.doctor_id = request.DoctorID;
            transaction.doctor_name = request.DoctorName;
            transaction.appointment_day = request.TheDay;
            transaction.appointment_date = request.TheDate;
            transaction.appointment_no = request.AppointmentNo;
            transaction.start_time = request.ArriveTime;

            transaction.trace = sequence;
            transaction.card_brand = request.CardBrand;
            transaction.card_payment_status = TransactionStatus.PENDING;
            transaction.ec_booking_status = TransactionStatus.PENDING;
            transaction.initiated_time = DateTime.Now;
            // The reference is stored now because the callback receives only the transaction id
            // and reads it back from here to complete the booking; if the booking succeeds it is
            // replaced by the API's refNo.
            transaction.ec_transaction_id = request.Reference;


            var mobileUser = _dbContext.MobileUsers.Find(request.Auth.Id);

            transaction.country = mobileUser.country;
            transaction.user_type = UserTypes.MOBILE;
            transaction.user_table_id = mobileUser.id;

            _dbContext.EchannellingTransactions.Add(transaction);
            // The row is saved before the payload is built, and the payload sends transaction.id
            // as tranId.
            await _dbContext.SaveChangesAsync();

            #region Process commission deV
            double totalAmt = request.HospitalCharge + request.DoctorCharge + request.EchCharge;

            var initialCommReq = new EChannellingInitialCommisionDeductionData()
            {
                amount_lkr = totalAmt,
                currency = request.CurrencyCode,
                cardBrand = request.CardBrand,
                providerBankCode = request.ProviderBankCode,
            };

            var commissionRes = await this._commissionEngine.EChannellingCommissionDeduction(initialCommReq);

            transaction.exchange_rate_lkr = commissionRes.exchange_rate_lkr;
            transaction.ipg_rate = commissionRes.ipg_rate;
            transaction.ipg_commission = commissionRes.ipg_commission;
            transaction.bank_charge = commissionRes.bank_charge;

            transaction.total_lkr = totalAmt;
            transaction.hospital_charge_lkr = request.HospitalCharge;
            transaction.doctor_charge_lkr = request.DoctorCharge;
            transaction.ec_charge_lkr = request.EchCharge;
            // These pricing fields reach the database only through the save after the session call
            // below.
            transaction.amount = commissionRes.charge_amount;
            #endregion

            // Currency and amount come from the commission result, not the request, so the session
            // is opened for the priced amount; the CVV is passed to the gateway and never assigned
            // to the transaction.
            var payload = new InitialGet3DSPaymentPayloadData()
            {
                tranType = "echannelling",
                email = request.Auth.Username,
                tranId = transaction.id,
                card_id = request.CardId,
                wallet_id = mobileUser.wallet_id,
                trace_no = sequence,
                currency = commissionRes.currency_code,
                amount = commissionRes.charge_amount.ToString(),
                cvv = request.Cvv
            };

            BaseResponse resp;
            try
            {
                var resDP = _dpIPGService.Get3DSSession(payload);

                // The gateway's whole reply is forwarded, and its statusCode becomes this
                // response's HTTP status even though the response code is SUCCESS.
                resp = BaseResponse.GenerateResponse(resDP, ResponseCode.SUCCESS, (HttpStatusCode)resDP.statusCode);

            }
            catch (Exception e)
            {
                // An exception marks only the booking as FAILED while card_payment_status stays
                // PENDING, so a later callback for this id is not rejected as already processed.
                _log.Error("Exception", e);
                transaction.ec_booking_status = TransactionStatus.FAILED;
                transaction.ec_booking_time = DateTime.Now;
                resp = BaseResponse.GenerateResponse(new { Message = "CEFT 3DS payment failed!" }, (ResponseCode)38144, HttpStatusCode.InternalServerError);
            }
            // Saved on both paths, which also writes the pricing fields set above.
            _dbContext.EchannellingTransactions.Update(transaction);
            await _dbContext.SaveChangesAsync();
            return resp;
        }

        /// <summary>
        /// Finishes a 3DS booking once the gateway reports the payment outcome for transaction id.
        /// A row whose card_payment_status is no longer PENDING is rejected, so only the first
        /// callback acts. On SUCCESS it records the charge, clears the user's remaining_tran_count,
        /// saves, then completes the booking with the stored reference and voids the charge if
        /// completion fails. BLOCKED, any other status, and an unparseable payload fail both
        /// statuses. The final state is saved once at the end.
        /// </summary>
        public async Task<BaseResponse> PaymentCallback3DS(long id, string payload)
        {
            _3DSPaymentServerResponse server_response_obj = null;
            try
            {
                // A payload that fails to parse is only logged: server_response_obj stays null,
                // and the null branch below records the payment as an invalid response.
                server_response_obj = Newtonsoft.Json.JsonConvert.DeserializeObject<_3DSPaymentServerResponse>(payload);
            }
            catch (Exception e)
            {
                _log.Error("3ds payment response exception", e);
            }

            var transaction = _dbContext.EchannellingTransactions.Find(id);
            // Any later callback for the same id stops here once the first one has moved the
            // status off PENDING.
            if (transaction.card_payment_status != TransactionStatus.PENDING)
            {
                return BaseResponse.GenerateResponse(new { message = "Transaction already processed" }, ResponseCode.AlreadyActedOn, System.Net.HttpStatusCode.UnprocessableEntity);
            }
            // The user is loaded through the tracked context so that the remaining_tran_count
            // change below is written by the next save.
            var un = _dbContext.MobileUsers.Find(transaction.user_table_id);
            // The token is fetched before the outcome is known, so it is requested even for failed
            // payments.
            var token = _echannellingAPIService.GetToken();
            BaseResponse resp;
            if (server_response_obj is not null)
            {
                if (server_response_obj.status == "SUCCESS")
                {
                    transaction.card_payment_status = TransactionStatus.SUCCESS;
                    transaction.card_payment_description = server_response_obj.transaction.description;
                    transaction.card_payment_time = DateTime.Now;
                    transaction.ipg_transaction_id = server_response_obj.transaction.id.ToString();
                    // Using up the allowance here is what blocks further BookAppointment3DS calls
                    // from users whose KYC is still PENDING.
                    un.remaining_tran_count = 0;
                    _dbContext.EchannellingTransactions.Update(transaction);
                    // Saving at this point records the successful charge before the booking call,
                    // so the charge stays on record even if completion fails afterwards.
                    await _dbContext.SaveChangesAsync();

                    // Complete booking
                    var bookingRes = _echannellingAPIService.CompleteBooking(token, transaction.ec_transaction_id);
                    // Completion uses the reference that BookAppointment3DS stored in
                    // ec_transaction_id.
                    if (bookingRes.StatusCode == 200)
                    {
                        var bookingData = (ECSuccessCompleteBookingData)bookingRes.Data;

                        transaction.patient_no = bookingData.appointment.patientNo.ToString();
                        transaction.start_time = bookingData.appointment.givenTime.ToString();
                        transaction.ec_booking_status = TransactionStatus.SUCCESS;
                        // From here on ec_transaction_id holds the API's refNo instead of the
                        // original reference.
                        transaction.ec_transaction_id = bookingData.appointment.refNo;
                        transaction.ec_booking_time = DateTime.Now;

                        resp = BaseResponse.GenerateResponse(new
                        {
                            card_brand = transaction.card_brand,
                            patient_mobile = transaction.patient_mobile,
                            patient_name = transaction.patient_name,
                            patient_no = transaction.patient_no,
                            patient_time = transaction.start_time,
                            patient_date = transaction.appointment_date,
                            hospital_charge = transaction.hospital_charge_lkr,
                            doctor_charge = transaction.doctor_charge_lkr,
                            ech_charge = transaction.ec_charge_lkr,
                            commission_charge = transaction.amount,
                            total_charge = transaction.total_lkr,
                            seq_number = transaction.trace,
                            trx_no = transaction.ec_transaction_id,
                            timestamp = transaction.initiated_time
                        }, ResponseCode.SUCCESS, HttpStatusCode.OK);
                    }
                    else
                    {
                        // As in BookAppointment, the failure body's message property becomes the
                        // booking description before the charge is voided.
                        var x = JObject.FromObject(bookingRes.Data);
                        transaction.ec_booking_status = TransactionStatus.FAILED;
                        transaction.ec_booking_description = x["message"].ToString();
                        transaction.ec_booking_time = DateTime.Now;

                        var desc = "Echannelling failed to place booking for sequence : " + transaction.trace;

                        // The void description carries the stored trace, because this method has
                        // no request object to take it from.
                        var voidRes = _dpIPGService.VoidPayment(transaction.ipg_transaction_id, desc, Submerchants.ECHANNELLING);
                        if (voidRes.statusCode == 200)
                        {
                            var void_data = (SuccessVoidRefundData)voidRes.data;
                            transaction.ipg_void_description = void_data.status;
                            transaction.ipg_void_status = TransactionStatus.SUCCESS;
                            transaction.ipg_void_tran_id = void_data.transactionId;
                            transaction.ipg_void_payment_time = DateTime.Now;
                        }
                        else
                        {
                            var data = (ErrorData)voidRes.data;
                            transaction.ipg_void_message = data.message;
                            transaction.ipg_void_status = TransactionStatus.FAILED;
                            transaction.ipg_void_code = data.code;
                            transaction.ipg_void_payment_time = DateTime.Now;
                        }
                        // Unlike BookAppointment, this branch and the ones below only set fields
                        // and build the response; the single save after the if/else writes them.
                        resp = BaseResponse.GenerateResponse(new { Message = "Booking failed", Code = 36865 }, (ResponseCode)36865, HttpStatusCode.UnprocessableEntity);
                    }
                }
                else if (server_response_obj.status == "BLOCKED")
                {
                    transaction.card_payment_status = TransactionStatus.FAILED;
                    transaction.ec_booking_status = TransactionStatus.FAILED;
                    transaction.card_payment_description = server_response_obj.transaction.description;
                    transaction.card_payment_time = DateTime.Now;
                    // Here BLOCKED returns code 36865 and other statuses 36866, a different pair
                    // from the 36866 and 36867 that BookAppointment uses.
                    resp = BaseResponse.GenerateResponse(new { Message = "This card cannot be used to perform transactions", Code = 36865 }, (ResponseCode)36865, HttpStatusCode.UnprocessableEntity);
                }
                else
                {
                    transaction.card_payment_status = TransactionStatus.FAILED;
                    transaction.ec_booking_status = TransactionStatus.FAILED;
                    transaction.card_payment_description = server_response_obj.transaction.description;
                    transaction.card_payment_time = DateTime.Now;
                    resp = BaseResponse.GenerateResponse(new { Message = "Card deduction failed!", Code = 36866 }, (ResponseCode)36866, HttpStatusCode.UnprocessableEntity);
                }
            }
            else
            {
                transaction.card_payment_status = TransactionStatus.FAILED;
                transaction.ec_booking_status = TransactionStatus.FAILED;
                // The fixed text "Invalid response" marks rows whose callback payload could not be
                // read.
                transaction.card_payment_description = "Invalid response";
                transaction.card_payment_time = DateTime.Now;
                resp = BaseResponse.GenerateResponse(new { Message = "Card deduction failed!", Code = 36866 }, (ResponseCode)36866, HttpStatusCode.UnprocessableEntity);
            }
            _dbContext.EchannellingTransactions.Update(transaction);
            await _dbContext.SaveChangesAsync();
            return resp;
        }

        /// <summary>
        /// Returns the stored booking summary for a transaction, but only if it belongs to the
        /// caller; filtering on user_table_id means another user's transaction id is reported as
        /// not found.
        /// </summary>
        public async Task<BaseResponse> GetFinalTransactionStatus(GetFinalTransactionStatusRequest request)
        {
            var trx = _dbContext.EchannellingTransactions.Where(x => x.id == request.TransactionId && x.user_table_id == request.Auth.Id).FirstOrDefault();
            if (trx == null)
            {
                return BaseResponse.GenerateResponse(new { message = "Transaction not found" }, ResponseCode.NotFound, System.Net.HttpStatusCode.UnprocessableEntity);
            }
            return await BaseResponse.GenerateResponseAsync(new
            {
                card_brand = trx.card_brand,
                patient_mobile = trx.patient_mobile,
                patient_name = trx.patient_name,
                patient_no = trx.patient_no,
                patient_time = trx.start_time,
                patient_date = trx.appointment_date,
                hospital_charge = trx.hospital_charge_lkr.ToString(),
                doctor_charge = trx.doctor_charge_lkr.ToString(),
                ech_charge = trx.ec_charge_lkr.ToString(),
                commission_charge = Math.Round((trx.ipg_commission + trx.bank_charge) * trx.exchange_rate_lkr, 2).ToString(),
                comm_and_tax = trx.amount.ToString(),
                total_charge = trx.total_lkr.ToString(),
                seq_number = trx.trace,
                trx_no = trx.ec_transaction_id,
                timestamp = trx.initiated_time,
                status = trx.ec_booking_status
            }, ResponseCode.SUCCESS, HttpStatusCode.OK);
        }

        /// <summary>
        /// Adds a saved patient for the caller unless a non-deleted patient with the same name
        /// already exists for that user. Deleted patients do not block a name from being reused,
        /// but disabled ones do, because only deleted is checked.
        /// </summary>
        public async Task<BaseResponse> SavePatient(EChannellingSavePatientRequest request)
        {
            var patient = new EchannellingPatient();
            patient.name = request.name;
            patient.title = request.title;
            patient.uid = request.uid;
            patient.mobile_number = request.mobile_number;
            patient.email = request.email;
            patient.user_table_id = request.Auth.Id;
            bool isPatientExists = false;

            // The duplicate check is limited to the caller's own patients, so different users may
            // save patients with the same name.
            isPatientExists = _dbContext.EchannellingPatients.Where(x => x.user_table_id == request.Auth.Id).Where(x => x.name == request.name).Where(x => x.deleted == 0).FirstOrDefault() != null;

            if (!isPatientExists)
            {
                _dbContext.EchannellingPatients.Add(patient);
                await _dbContext.SaveChangesAsync();
            }


            if (isPatientExists)
            {
                return BaseResponse.GenerateResponse(new { Message = "Patient name already exists", Code = 36865 }, (ResponseCode)36865, HttpStatusCode.UnprocessableEntity);
            }
            else
            {
                // The patient is returned after saving, so the app receives the stored entity.
                return BaseResponse.GenerateResponse(new { patient = patient }, ResponseCode.SUCCESS, HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Lists the caller's patients that are neither disabled nor deleted.
        /// </summary>
        public async Task<BaseResponse> GetPatients(BaseRequest request)
        {
            var res = _dbContext.EchannellingPatients.Where(x => x.disabled == 0).Where(x => x.deleted == 0).Where(x => x.user_table_id == request.Auth.Id).ToList();
            return await BaseResponse.GenerateResponseAsync(new { patients = res }, ResponseCode.SUCCESS, HttpStatusCode.OK);
        }


        /// <summary>
        /// Partially updates one of the caller's patients: only non-empty fields overwrite stored
        /// values, so no field can be cleared through this method. The name check excludes the
        /// patient itself, so resubmitting its current name passes. A name clash returns 36865
        /// without the patient being looked up, and an id that does not belong to the caller
        /// returns 37120.
        /// </summary>
        public async Task<BaseResponse> EditPatient(EChannellingEditPatientRequest request)
        {
            // 37120 = Patient don't exist
            EchannellingPatient patient = null;

            var nameExists = _dbContext.EchannellingPatients.Where(x => x.user_table_id == request.Auth.Id).Where(x => x.name == request.name).Where(x => x.deleted == 0).Where(x => x.id != request.id).Any();
            if (!nameExists)
            {
                // Ownership is enforced by filtering on user_table_id, and deleted patients can
                // still be found and edited.
                patient = _dbContext.EchannellingPatients.Where(x => x.user_table_id == request.Auth.Id).Where(x => x.id == request.id).FirstOrDefault();
                if (patient != null)
                {
                    if (!String.IsNullOrEmpty(request.name))
                    {
                        patient.name = request.name;
                    }
                    if (!String.IsNullOrEmpty(request.mobile_number))
                    {
                        patient.mobile_number = request.mobile_number;
                    }
                    if (!String.IsNullOrEmpty(request.email))
                    {
                        patient.email = request.email;
                    }
                    if (!String.IsNullOrEmpty(request.title))
                    {
                        patient.title = request.title;
                    }
                    if (!String.IsNullOrEmpty(request.uid))
                    {
                        patient.uid = request.uid;
                    }
                    // The patient was loaded through the tracked context, so SaveChangesAsync
                    // writes the changed properties without an explicit Update.
                    await _dbContext.SaveChangesAsync();
                }
            }

            if (nameExists)
            {
                return await BaseResponse.GenerateResponseAsync(new { Message = "Patient name already exists" }, (ResponseCode)36865, HttpStatusCode.UnprocessableEntity);
            }
            else if (patient == null)
            {
                return await BaseResponse.GenerateResponseAsync(new { Message = "Patient not found" }, (ResponseCode)37120, HttpStatusCode.UnprocessableEntity);
            }
            else
            {
                return await BaseResponse.GenerateResponseAsync(new { patient = patient }, ResponseCode.SUCCESS, HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Soft-deletes a patient by setting deleted to 1. This hides it from GetPatients and frees
        /// its name for SavePatient and EditPatient, while the row stays in the table. Deleting an
        /// already deleted patient still succeeds, because the lookup does not filter on deleted.
        /// </summary>
        public async Task<BaseResponse> DeletePatient(EChannellingDeletePatientRequest request)
        {
            // 37120 = Patient don't exist
            var patient = _dbContext.EchannellingPatients.Where(x => x.user_table_id == request.Auth.Id).Where(x => x.id == request.patientId).FirstOrDefault();

            if (patient != null)
            {
                patient.deleted = 1;
                await _dbContext.SaveChangesAsync();
            }

            if (patient == null)
            {
                return await BaseResponse.GenerateResponseAsync(new { Message = "Patient not found" }, (ResponseCode)37120, HttpStatusCode.UnprocessableEntity);
            }
            else
            {
                return await BaseResponse.GenerateResponseAsync(new { patient = patient }, ResponseCode.SUCCESS, HttpStatusCode.OK);
            }
        }


        /// <summary>
        /// Reports transactions created between from_date and to_date inclusive, optionally
        /// narrowed to one user by uid and to one country code. An unknown uid gives an empty list
        /// rather than an error. Each transaction's country code is then replaced by the country's
        /// name, or "-" if no country matches. The list is returned together with all countries and
        /// the users who own the listed transactions.
        /// </summary>
        public async Task<BaseResponse> GetEchannellingTransactions(EchannellingTransactionsRequest request)
        {
            List<EchannellingTransaction> transactions;
            List<MobileUser> users = new List<MobileUser>();
            // All countries are loaded once and matched in memory inside the loop below.
            var countries = _dbContext.Countries.ToList();
            // This lookup runs even when user_uid is empty; its result is used only in the uid
            // branch.
            var user = _dbContext.MobileUsers.Where(x => x.uid == request.user_uid).FirstOrDefault();
            if (!String.IsNullOrEmpty(request.user_uid))
            {
                if (user != null)
                {
                    if (!String.IsNullOrEmpty(request.country_code))
                    {
                        transactions = await _dbContext.EchannellingTransactions.Where(x => x.user_table_id == user.id).Where(x => x.created_at >= request.from_date).Where(x => x.created_at <= request.to_date).Where(x => x.country == request.country_code).ToListAsync();
                    }
                    else
                    {
                        transactions = await _dbContext.EchannellingTransactions.Where(x => x.user_table_id == user.id).Where(x => x.created_at >= request.from_date).Where(x => x.created_at <= request.to_date).ToListAsync();
                    }
                }
                else
                {
                    // A uid with no matching user yields an empty list, so the user and country
                    // lookups below return nothing extra.
                    transactions = new List<EchannellingTransaction>();
                }

            }
            else if (!String.IsNullOrEmpty(request.country_code))
            {
                transactions = _dbContext.EchannellingTransactions.Where(x => x.created_at >= request.from_date).Where(x => x.created_at <= request.to_date).Where(x => x.country == request.country_code).ToList();
            }
            else
            {
                transactions = _dbContext.EchannellingTransactions.Where(x => x.created_at >= request.from_date).Where(x => x.created_at <= request.to_date).ToList();
            }

            // The distinct owner ids let all owning users be fetched in a single query filtered by
            // those ids.
            var transactionUserIds = transactions.Select(t => t.user_table_id).Distinct();

            users = _dbContext.MobileUsers
            .Where(u => transactionUserIds.Contains(u.id))
            .ToList();

            foreach (var item in transactions)
            {
                var co = countries.Where(x => x.code == item.country).FirstOrDefault();
                // The name replaces the code on the loaded entities themselves, so the response
                // carries country names in the country field.
                item.country = co != null ? co.name : "-";
            }
            // The full country list is returned alongside the transactions, even though their
            // codes have already been replaced by names.
            return new GetEchannellingTransactionsResponse(transactions, countries, users, ResponseCode.SUCCESS, HttpStatusCode.OK);
        }
    }
}
