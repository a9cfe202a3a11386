/*
 * Issues and checks one-time codes for mobile clients, manages each user's device rows, and serves
 * a few read-only lookups. A client first exchanges an encrypted payload for a token that holds
 * the payload and the time the token was issued. SendOTP1 and SendOTP2 decrypt that token, reject
 * it once it is older than the resend window, and throttle repeat sends per device and type. They
 * then deliver the code by email and SMS and store an OtpRequest row whose timestamp string is the
 * key VerifyOTP later looks up. SaveDevice, SaveDeviceKeys and CheckDevice first resolve the user
 * by uid or by either value ConvertNIC returns, then work on that user's MobileDevices rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ApplicationCore.Common;
using ApplicationCore.Common.Data;
using ApplicationCore.Common.Utils;
using WelreRix.Data;
using WelreRix.Models.Mobile;
using WelreRix.Persistance;
using WelreRix.Requests.Mobile;
using WelreRix.Responses;
using WelreRix.Responses.Mobile;
using Email;
using Logger_.NET_;
using SMS.Dialog;

namespace WelreRix.Services.Mobile
{
    class MobileGeneralService : IMobileGeneralService
    {
        /// <summary>
        /// Every method stages its changes on this context and writes them with one
        /// SaveChangesAsync once all edits for the request are in place.
        /// </summary>
        private IApplicationDBContext _dbContext;
        private EmailManagerService _emailManager;
        private DialogSMSService _dialogSMSService;
        private Log _log;

        public MobileGeneralService(IApplicationDBContext dBContext, EmailManagerService emailManager, DialogSMSService dialogSMSService, Log log)
        {
            _dbContext = dBContext;
            _emailManager = emailManager;
            _dialogSMSService = dialogSMSService;
            _log = log;
        }

        /// <summary>
        /// Decrypts the client payload with OTPSecretKey using AES-CBC, appends "~" and the current
        /// timestamp, and re-encrypts the result with AppSecretKey; the output is the _token that
        /// SendOTP1 and SendOTP2 split on "~". Any failure to decrypt or encrypt lands in the catch
        /// and is answered with 422 "Invalid request".
        /// </summary>
        public async Task<BaseResponse> GetOTPToken(OTPTokenRequest request)
        {
            try
            {
                // Both secret keys are used with every hyphen removed, and AppSecretKey is
                // stripped the same way wherever it is used, so encryption here and decryption in
                // the send methods see the same key string.
                var decryptedPayload = SupportUtils.DecryptStringAESCBC(AppSettings.OTPSecretKey.Replace("-", ""), request.payload);
                // For example, payload "abc" at timestamp 900000 gives "abc~900000". The payload
                // must not contain "~", because the send methods take element 0 of the split as
                // device_uuid and element 1 as the issue time.
                var tokenData = $"{decryptedPayload}~{SupportUtils.GetCurrentTimestamp()}";
                var encryptedToken = SupportUtils.EncryptStringAES(AppSettings.AppSecretKey.Replace("-", ""), tokenData);

                return await BaseResponse.GenerateResponseAsync(new GetOTPTokenResponse(encryptedToken), Constants.RESPONSE_CODE_SUCCESS, System.Net.HttpStatusCode.OK);
            }
            catch (Exception e)
            {
                _log.Error("GetOTPToken", e.Message);
                return await BaseResponse.GenerateResponseAsync(new MessageResponse("Invalid request"), Constants.RESPONSE_CODE_FAILED, System.Net.HttpStatusCode.UnprocessableEntity);
            }

        }

        /// <summary>
        /// Sends a code to the email and contact number given in the request, with no user lookup.
        /// The steps run in this order: token age check, per-device throttle, email, SMS, then the
        /// stored row. A throttled or stale request sends nothing and stores nothing.
        /// </summary>
        public async Task<BaseResponse> SendOTP1(MobileOtpRequest1 request)
        {
            try
            {
                // A token without "~" makes the index [1] below throw; the outer catch then
                // answers "OTP sending failed".
                var decryptedTokenData = SupportUtils.DecryptStringAES(AppSettings.AppSecretKey.Replace("-", ""), request._token)
                .Split("~");
                var otp = SupportUtils.GenerateOTP();
                var timestamp = $"{SupportUtils.GetCurrentTimestamp()}";
                // This evaluates to 300000 milliseconds. It is stored as valid_duration, and
                // VerifyOTP compares elapsed milliseconds against it.
                var validDurationMiliSecs = (int)TimeSpan.FromMilliseconds(300000).TotalMilliseconds;
                var encryptedCurentTimestamp = long.Parse(decryptedTokenData?[1]);
                // Both timestamps are in milliseconds, and integer division truncates to whole
                // minutes. For example, now 1000000 and issued 820000 give 180000 ms, which is 3.
                var diffMins = (long.Parse(timestamp) - encryptedCurentTimestamp) / 60000;

                // OTPResendDuration is in seconds. With 120 the limit is 2 minutes, so the 3 above
                // is rejected, while 179999 ms truncates to 2 and passes. With a setting under 60
                // the limit becomes 0, so any token a full minute old fails.
                if (diffMins > AppSettings.OTPResendDuration / 60)
                {
                    return BaseResponse.GenerateResponse(
                        new MessageCodeResponse("Invalid Request", Constants.RESPONSE_CODE_FAILED_OTP_RESEND_ERROR),
                        Constants.RESPONSE_CODE_FAILED_OTP_RESEND_ERROR,
                        System.Net.HttpStatusCode.UnprocessableEntity);
                }

                var otpRequest = new OtpRequest
                {
                    type = request.type,
                    otp = otp,
                    timestamp = timestamp,
                    valid_duration = validDurationMiliSecs,
                    device_uuid = decryptedTokenData?[0],
                };

                // Finds the newest earlier request for the same device and type, ordered by
                // created_at, to enforce the resend interval.
                var existingOtpRequest = _dbContext.OtpRequests
                    .Where(x => (x.device_uuid == otpRequest.device_uuid)
                    && (x.type == otpRequest.type))
                    .OrderByDescending(x => x.created_at).FirstOrDefault();

                if (existingOtpRequest != null)
                {
                    // Uses local DateTime.Now against created_at. With OTPResendDuration 120, a
                    // previous row 45 seconds old causes a rejection.
                    if (DateTime.Now.Subtract(existingOtpRequest.created_at).TotalSeconds < AppSettings.OTPResendDuration)
                    {
                        return BaseResponse.GenerateResponse(
                            new MessageCodeResponse("Invalid Request", Constants.RESPONSE_CODE_FAILED_OTP_RESEND_ERROR_EXCEED_LATEST_OTP_RESEND_DURATION),
                            Constants.RESPONSE_CODE_FAILED_OTP_RESEND_ERROR_EXCEED_LATEST_OTP_RESEND_DURATION,
                            System.Net.HttpStatusCode.UnprocessableEntity);
                    }
                }

                var emailSubject = "Your DorriNix One Time Password (OTP) Confirmation";
                var emailMessage = EmailProvider.OtpEmail(otp);

                // Email and SMS each have their own try, so a failure in one still lets the other
                // run and the row be saved. The caller then still receives success, and the
                // failure appears only in the log.
                try
                {
                    _emailManager.SendEmail(request.email, emailSubject, emailMessage);
                }
                catch (Exception exception)
                {
                    _log.Error("SendEmail Exception", exception);
                }

                try
                {
                    var smsMessage = $"Please use the OTP: {otp} to complete your action.";
                    // The same timestamp string that keys the stored row is passed to the SMS
                    // service.
                    _dialogSMSService.SendSMS(request.contact_no, timestamp, smsMessage);
                }
                catch (Exception exception)
                {
                    _log.Error("SendSMS Exception", exception);
                }

                // The row is saved only after both sends were attempted. Its timestamp is the
                // value the client must send back to VerifyOTP.
                _dbContext.OtpRequests.Add(otpRequest);
                await _dbContext.SaveChangesAsync();

                return BaseResponse.GenerateResponse(
                         new GetOTPResponse(timestamp, AppSettings.OTPResendDuration, Constants.RESPONSE_CODE_SUCCESS),
                         Constants.RESPONSE_CODE_SUCCESS,
                         System.Net.HttpStatusCode.OK);
            }
            catch (Exception exception)
            {
                // Anything thrown outside the inner tries, such as bad token data or a failed
                // save, ends here and is answered with HTTP 200 carrying the failure codes.
                _log.Error("SendOtp1 Exception", exception);
                return BaseResponse.GenerateResponse(new MessageCodeResponse("OTP sending failed", Constants.RESPONSE_CODE_FAILED_OTP_SENDING_ERROR),
                    Constants.RESPONSE_CODE_FAILED,
                    System.Net.HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Follows the same flow as SendOTP1, but the recipients come from the stored user record,
        /// and the user's email is also written to the row. Its outer catch answers with 500.
        /// </summary>
        public async Task<BaseResponse> SendOTP2(MobileOtpRequest2 request)
        {
            try
            {
                // ConvertNIC must return at least two elements, since both [0] and [1] are read.
                // The user matches on uid or on either converted value.
                var nics = ApplicationCore.Common.Utils.SupportUtils.ConvertNIC(request.uid);

                var user = _dbContext.MobileUsers.Where(x => x.uid == request.uid || x.nic == nics[0] || x.nic == nics[1]).FirstOrDefault();

                // The token is decrypted before the null check below, so a bad token for an
                // unknown user still ends in the outer catch rather than "user not found".
                var decryptedTokenData = SupportUtils.DecryptStringAES(AppSettings.AppSecretKey.Replace("-", ""), request._token)
                .Split("~");

                if (user == null)
                {
                    return BaseResponse.GenerateResponse(new MessageCodeResponse("A user with given uid not found", Constants.RESPONSE_CODE_FAILURE), Constants.RESPONSE_CODE_FAILURE, System.Net.HttpStatusCode.UnprocessableEntity);
                }

                var otp = ApplicationCore.Common.Utils.SupportUtils.GenerateOTP();
                var timestamp = $"{ApplicationCore.Common.Utils.SupportUtils.GetCurrentTimestamp()}";
                var validDurationMiliSecs = (int)TimeSpan.FromMilliseconds(300000).TotalMilliseconds;

                var encryptedCurentTimestamp = long.Parse(decryptedTokenData?[1]);
                var diffMins = (long.Parse(timestamp) - encryptedCurentTimestamp) / 60000;

                if (diffMins > AppSettings.OTPResendDuration / 60)
                {
                    return BaseResponse.GenerateResponse(
                        new MessageCodeResponse("Invalid Request", Constants.RESPONSE_CODE_FAILED_OTP_RESEND_ERROR),
                        Constants.RESPONSE_CODE_FAILED_OTP_RESEND_ERROR,
                        System.Net.HttpStatusCode.UnprocessableEntity);
                }

                var otpRequest = new OtpRequest
                {
                    type = request.type,
                    otp = otp,
                    timestamp = timestamp,
                    valid_duration = validDurationMiliSecs,
                    device_uuid = decryptedTokenData?[0],
                    email = user.email
                };


                var existingOtpRequest = _dbContext.OtpRequests
                    .Where(x => (x.device_uuid == otpRequest.device_uuid)
                    && (x.type == otpRequest.type))
                    .OrderByDescending(x => x.created_at).FirstOrDefault();

                if (existingOtpRequest != null)
                {
                    if (DateTime.Now.Subtract(existingOtpRequest.created_at).TotalSeconds < AppSettings.OTPResendDuration)
                    {
                        return BaseResponse.GenerateResponse(
                            new MessageCodeResponse("Invalid Request", Constants.RESPONSE_CODE_FAILED_OTP_RESEND_ERROR_EXCEED_LATEST_OTP_RESEND_DURATION),
                            Constants.RESPONSE_CODE_FAILED_OTP_RESEND_ERROR_EXCEED_LATEST_OTP_RESEND_DURATION,
                            System.Net.HttpStatusCode.UnprocessableEntity);
                    }
                }


                var emailSubject = "Your DorriNix One Time Password (OTP) Confirmation";
                var emailMessage = EmailProvider.OtpEmail(otp);

                try
                {
                    _emailManager.SendEmail(user.email, emailSubject, emailMessage);
                }
                catch (Exception exception)
                {
                    _log.Error("SendEmail Exception", exception);
                }

                try
                {
                    var smsMessage = $"Please use the OTP: {otp} to complete your action.";
                    // Dial code and phone number are joined with no separator, so both must
                    // already be stored in the form the SMS service expects.
                    var dialNoPrimary = $"{user.dial_code}{user.phone_no}";

                    _dialogSMSService.SendSMS(dialNoPrimary, timestamp, smsMessage);
                }
                catch (Exception exception)
                {
                    _log.Error("SendSMS Exception", exception);
                }

                _dbContext.OtpRequests.Add(otpRequest);
                await _dbContext.SaveChangesAsync();

                return BaseResponse.GenerateResponse(
                         new GetOTPResponse(timestamp, AppSettings.OTPResendDuration, Constants.RESPONSE_CODE_SUCCESS),
                         Constants.RESPONSE_CODE_SUCCESS,
                         System.Net.HttpStatusCode.OK);
            }
            catch (Exception exception)
            {
                _log.Error("SendOtp2 Exception", exception);

                return BaseResponse.GenerateResponse(new MessageCodeResponse("OTP sending failed", Constants.RESPONSE_CODE_FAILED_OTP_SENDING_ERROR),
                    Constants.RESPONSE_CODE_FAILED,
                    System.Net.HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Has no try/catch, so database or parse errors propagate to the caller. The row is
        /// matched on the timestamp alone.
        /// </summary>
        public async Task<BaseResponse> VerifyOTP(MobileOtpVerificationRequest request)
        {
            var otpRequest = _dbContext.OtpRequests.FirstOrDefault(x => x.timestamp == request.timestamp);

            // disabled is set to 1 once a row expires or is used successfully, so either state is
            // reported as not found.
            if (otpRequest == null || otpRequest.disabled == 1)
            {
                return BaseResponse.GenerateResponse(new MessageCodeResponse("No OTP request found!", Constants.RESPONSE_CODE_FAILED_NO_OTP_FOUND), Constants.RESPONSE_CODE_FAILED_NO_OTP_FOUND, System.Net.HttpStatusCode.UnprocessableEntity);
            }

            var otpTimestamp = long.Parse(otpRequest.timestamp);

            // For example, a row stamped 1000000 checked at 1300001 is 300001 ms old, which
            // exceeds 300000 and expires it. At exactly 300000 ms the row is still valid.
            if (ApplicationCore.Common.Utils.SupportUtils.GetCurrentTimestamp() - otpTimestamp > otpRequest.valid_duration)
            {
                // The row is disabled on expiry, so later attempts get "No OTP request found!"
                // instead of "expired".
                _dbContext.OtpRequests
                    .Where(x => x.timestamp == request.timestamp).First().disabled = 1;

                await _dbContext.SaveChangesAsync();

                return BaseResponse.GenerateResponse(new MessageCodeResponse("OTP request expired!", Constants.RESPONSE_CODE_FAILED_OTP_EXPIRED), Constants.RESPONSE_CODE_FAILED_OTP_EXPIRED, System.Net.HttpStatusCode.UnprocessableEntity);
            }

            // A match disables the row, so each code verifies at most once. A mismatch leaves the
            // row enabled, allowing retries until expiry.
            if (request.otp == otpRequest.otp)
            {
                _dbContext.OtpRequests
                    .Where(x => x.timestamp == request.timestamp).First().disabled = 1;
                await _dbContext.SaveChangesAsync();

                return BaseResponse.GenerateResponse(new MessageCodeResponse("OTP validation success!", Constants.RESPONSE_CODE_SUCCESS), Constants.RESPONSE_CODE_SUCCESS, System.Net.HttpStatusCode.OK);
            }

            return BaseResponse.GenerateResponse(new MessageCodeResponse("Invalid OTP!", Constants.RESPONSE_CODE_FAILED_OTP_INVALID), Constants.RESPONSE_CODE_FAILED_OTP_INVALID, System.Net.HttpStatusCode.UnprocessableEntity);
        }

        /// <summary>
        /// Upserts the device identified by device_uuid for the resolved user. Devices load oldest
        /// last_login_at first, so devices[0] is the one replaced when the user is at the limit.
        /// </summary>
        public async Task<BaseResponse> SaveDevice(MobileSaveDeviceRequest request)
        {
            try
            {
                var nics = ApplicationCore.Common.Utils.SupportUtils.ConvertNIC(request.uid);

                var user = _dbContext.MobileUsers.Where(x => x.uid == request.uid || x.nic == nics[0] || x.nic == nics[1]).FirstOrDefault();
                if (user == null)
                {
                    return BaseResponse.GenerateResponse(new MessageCodeResponse("A user with given uid not found", Constants.RESPONSE_CODE_FAILURE), Constants.RESPONSE_CODE_FAILURE, System.Net.HttpStatusCode.UnprocessableEntity);
                }

                // Ascending order matters: the eviction below relies on the first element being
                // the least recently logged-in device.
                var devices = _dbContext.MobileDevices.Where(x => x.uid == user.uid).OrderBy(x => x.last_login_at).ToList();

                var existingDevice = devices.Where(x => x.device_uuid == request.device_uuid).FirstOrDefault();

                var mobileDevice = new MobileDevice
                {
                    uid = user.uid,
                    device_uuid = request.device_uuid,
                    device_name = request.device_name,
                    device_alias = request.device_alias,
                    last_location = request.last_location,
                    last_login_at = request.last_login_at
                };

                // A token is copied only when non-empty, here and on update, so an empty token
                // never overwrites a stored one.
                if (!string.IsNullOrEmpty(request.device_token))
                {
                    mobileDevice.device_token = request.device_token;
                }

                if (existingDevice == null)
                {
                    MobileDevice deviceToBeRemoved = null;

                    // Eviction happens only when the count equals MaxDevicesPerUser exactly. For
                    // example, with a limit of 3 and 3 rows, the oldest is removed and the new one
                    // added in the same save.
                    if (devices.Count == AppSettings.MaxDevicesPerUser)
                    {
                        deviceToBeRemoved = devices[0];
                    }

                    if (deviceToBeRemoved != null)
                    {
                        _dbContext.MobileDevices.Remove(deviceToBeRemoved);
                    }

                    _dbContext.MobileDevices.Add(mobileDevice);
                    await _dbContext.SaveChangesAsync();
                }
                else
                {
                    if (!string.IsNullOrEmpty(request.device_token))
                    {
                        existingDevice.device_token = request.device_token;
                    }
                    // These fields are overwritten unconditionally, even with null or empty
                    // request values.
                    existingDevice.device_name = request.device_name;
                    existingDevice.device_alias = request.device_alias;
                    existingDevice.last_location = request.last_location;
                    existingDevice.last_login_at = request.last_login_at;

                    _dbContext.MobileDevices.Update(existingDevice);
                    await _dbContext.SaveChangesAsync();
                }

                return BaseResponse.GenerateResponse(new MessageResponse("Device saved successfully"), Constants.RESPONSE_CODE_SUCCESS, System.Net.HttpStatusCode.OK);
            }
            catch (Exception e)
            {
                // Rethrows with the original stack, so errors reach the caller unchanged.
                throw;
            }
        }

        /// <summary>
        /// Requires a device row created earlier by SaveDevice. request.value is two parts joined
        /// by "~": the first is RSA-decrypted into the communication key, which then AES-decrypts
        /// the second part into the device key.
        /// </summary>
        public async Task<BaseResponse> SaveDeviceKeys(MobileSaveDeviceKeysRequest request)
        {
            try
            {
                var nics = ApplicationCore.Common.Utils.SupportUtils.ConvertNIC(request.uid);

                var user = _dbContext.MobileUsers.Where(x => x.uid == request.uid || x.nic == nics[0] || x.nic == nics[1]).FirstOrDefault();
                if (user == null)
                {
                    return BaseResponse.GenerateResponse(new MessageCodeResponse("A user with given uid not found", Constants.RESPONSE_CODE_FAILURE), Constants.RESPONSE_CODE_FAILURE, System.Net.HttpStatusCode.UnprocessableEntity);
                }

                var mobileDevice = _dbContext.MobileDevices.Where(x => x.uid == user.uid).Where(x => x.device_uuid == request.device_uuid).FirstOrDefault();

                if (mobileDevice == null)
                {
                    return BaseResponse.GenerateResponse(new MessageCodeResponse("Device has not saved", Constants.RESPONSE_CODE_FAILURE), Constants.RESPONSE_CODE_FAILURE, System.Net.HttpStatusCode.UnprocessableEntity);
                }

                try
                {
                    // Any failure here, such as a missing "~", a failed decryption or a failed
                    // save, is answered with KEY_SAVING_ERROR instead of throwing.
                    var keysPair = request.value.Split("~");
                    var communicationKey = SupportUtils.DecryptRSA(keysPair[0]);
                    var deviceKey = SupportUtils.DecryptStringAES(communicationKey, keysPair[1]);

                    mobileDevice.communication_key = communicationKey;
                    mobileDevice.device_key = deviceKey;
                    await _dbContext.SaveChangesAsync();

                    return BaseResponse.GenerateResponse(new MessageCodeResponse("Keys are saved successfully", Constants.RESPONSE_CODE_SUCCESS), Constants.RESPONSE_CODE_SUCCESS, System.Net.HttpStatusCode.OK);
                }
                catch (Exception)
                {

                    return BaseResponse.GenerateResponse(new MessageCodeResponse("Keys are not saved successfully", Constants.RESPONSE_CODE_FAILED_KEY_SAVING_ERROR), Constants.RESPONSE_CODE_FAILED_KEY_SAVING_ERROR, System.Net.HttpStatusCode.UnprocessableEntity);

                }
            }
            catch (Exception e)
            {
                throw;
            }
        }

        /// <summary>
        /// Reports whether the device is registered for the user, and all outcomes use HTTP 200. A
        /// found device also reports whether device_key and device_token are set, which shows
        /// whether SaveDeviceKeys and a token have been applied.
        /// </summary>
        public async Task<BaseResponse> CheckDevice(MobileDeviceCheckRequest request)
        {
            try
            {
                var nics = ApplicationCore.Common.Utils.SupportUtils.ConvertNIC(request.uid);

                var user = _dbContext.MobileUsers.Where(x => x.uid == request.uid || x.nic == nics[0] || x.nic == nics[1]).FirstOrDefault();
                if (user == null)
                {
                    return BaseResponse.GenerateResponse(new MessageCodeResponse("A user with given uid not found", Constants.RESPONSE_CODE_FAILURE), Constants.RESPONSE_CODE_FAILURE, System.Net.HttpStatusCode.UnprocessableEntity);
                }

                var devices = _dbContext.MobileDevices.Where(x => x.uid == user.uid).ToList();

                var existingDevice = devices.Where(x => x.device_uuid == request.device_uuid).FirstOrDefault();

                // For an unknown device with a limit of 3: 0 rows gives NO_DEVICE_FOUND, 2 rows
                // gives DEVICE_NOT_SAVED, and 3 or more gives DEVICE_LIMIT_EXCEEDED. SaveDevice
                // would instead replace the oldest row at exactly 3.
                if (existingDevice == null)
                {
                    if (devices.Count < AppSettings.MaxDevicesPerUser)
                    {
                        if (devices.Count == 0)
                        {
                            return await BaseResponse.GenerateResponseAsync(new GetDeviceResponse(Constants.RESPONSE_CODE_FAILED_NO_DEVICE_FOUND, "Device not found"), Constants.RESPONSE_CODE_FAILED_NO_DEVICE_FOUND, System.Net.HttpStatusCode.OK);
                        }

                        return await BaseResponse.GenerateResponseAsync(new GetDeviceResponse(Constants.RESPONSE_CODE_FAILED_DEVICE_NOT_SAVED, "Device not found"), Constants.RESPONSE_CODE_FAILED_DEVICE_NOT_SAVED, System.Net.HttpStatusCode.OK);
                    }

                    return BaseResponse.GenerateResponse(new GetDeviceResponse(Constants.RESPONSE_CODE_FAILED_DEVICE_LIMIT_EXCEEDED, "Device not found"), Constants.RESPONSE_CODE_FAILED_DEVICE_LIMIT_EXCEEDED, System.Net.HttpStatusCode.OK);
                }

                return BaseResponse.GenerateResponse(new GetDeviceResponse(Constants.RESPONSE_CODE_SUCCESS, "Device found", (!string.IsNullOrEmpty(existingDevice.device_key)), (!string.IsNullOrEmpty(existingDevice.device_token))), Constants.RESPONSE_CODE_SUCCESS, System.Net.HttpStatusCode.OK);
            }
            catch (Exception e)
            {
                throw;
            }


        }

        /// <summary>
        /// Returns every security question row with no filtering.
        /// </summary>
        public async Task<BaseResponse> GetSecurityQuestions(BaseRequest request)
        {
            return await BaseResponse.GenerateResponseAsync(new GetSecurityQuestionResponse(_dbContext.SecurityQuestions.ToList()), Constants.RESPONSE_CODE_SUCCESS, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Every currency gets the same min_value 10 and max_value 1000000 from this projection
        /// rather than from the table.
        /// </summary>
        public async Task<BaseResponse> GetAllCurrencies(BaseRequest request)
        {
            return await BaseResponse.GenerateResponseAsync(new GetAllCurrencyResponse(_dbContext.Currencies.Select(currency => new
            {
                currency.Id,
                currency.symbol,
                currency.name,
                currency.symbol_native,
                currency.decimal_digits,
                currency.rounding,
                currency.code,
                currency.name_plural,
                min_value = 10,
                max_value = 1000000
            })), Constants.RESPONSE_CODE_SUCCESS, System.Net.HttpStatusCode.OK);
        }

        public async Task<BaseResponse> GetCountries(BaseRequest request)
        {
            return await BaseResponse.GenerateResponseAsync(new GetAllCountriesResponse(_dbContext.Countries.ToList()), Constants.RESPONSE_CODE_SUCCESS, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Returns the configuration object held in AppSettings as-is.
        /// </summary>
        public async Task<BaseResponse> GetConfigurations(BaseRequest request)
        {
            return await BaseResponse.GenerateResponseAsync(new GetConfigurationResponse(AppSettings.PusherConfiguration), Constants.RESPONSE_CODE_SUCCESS, System.Net.HttpStatusCode.OK);
        }

        /// <summary>
        /// Builds the OTP email with a fixed literal code and sends it to a fixed address. A send
        /// failure returns the exception message with 500.
        /// </summary>
        public async Task<BaseResponse> SendTestMail()
        {
            var emailMessage = EmailProvider.OtpEmail("Pissek");
            var emailSubject = "Your DorriNix One Time Password (OTP) Confirmation";

            try
            {
                _emailManager.SendEmail("test.recipient@mail.example", emailSubject, emailMessage);

                return BaseResponse.GenerateResponse(new MessageResponse("Success"), Constants.RESPONSE_CODE_SUCCESS, System.Net.HttpStatusCode.OK);
            }
            catch (Exception e)
            {
                _log.Error("SendEmail Exception", e);

                return BaseResponse.GenerateResponse(new MessageResponse(e.Message), Constants.RESPONSE_CODE_FAILED, System.Net.HttpStatusCode.InternalServerError);
            }
        }

    }
}
