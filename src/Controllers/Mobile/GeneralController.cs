/*
 * Exposes OTP, device and reference data endpoints under api/mobile/general, with each POST action
 * forwarding to IMobileGeneralService through Reply. None of them carries MobileAuthorize. The OTP
 * and device actions pass their posted request, while security-questions, currencies, countries
 * and configurations take no body and pass Caller.
 */
using ApplicationCore.Common;
using Microsoft.AspNetCore.Mvc;
using WelreRix.Annotations;
using WelreRix.Requests.Mobile;
using WelreRix.Services.Mobile;

namespace WelreRix.Controllers.Mobile
{
    /// <summary>
    /// OTP, devices and reference data, called before the app has a token.
    /// </summary>
    [Route("api/mobile/general")]
    public class GeneralController : WelreRixController
    {
        private readonly IMobileGeneralService _generalService;

        public GeneralController(IMobileGeneralService service)
        {
            _generalService = service;
        }

        /// <summary>
        /// The otp-token, send-otp1, send-otp2 and verify-otp actions each bind a distinct request
        /// type, so each step's body is shaped and bound separately.
        /// </summary>
        [HttpPost("otp-token")]
        public Task<IActionResult> OtpToken(OTPTokenRequest request) => Reply(_generalService.GetOTPToken(request));

        [HttpPost("send-otp1")]
        public Task<IActionResult> SendOtp1(MobileOtpRequest1 request) => Reply(_generalService.SendOTP1(request));

        [HttpPost("send-otp2")]
        public Task<IActionResult> SendOtp2(MobileOtpRequest2 request) => Reply(_generalService.SendOTP2(request));

        [HttpPost("verify-otp")]
        public Task<IActionResult> VerifyOtp(MobileOtpVerificationRequest request) => Reply(_generalService.VerifyOTP(request));

        /// <summary>
        /// Device details and device keys are saved by two separate actions with separate request
        /// types.
        /// </summary>
        [HttpPost("save-device")]
        public Task<IActionResult> SaveDevice(MobileSaveDeviceRequest request) => Reply(_generalService.SaveDevice(request));

        [HttpPost("save-device-keys")]
        public Task<IActionResult> SaveDeviceKeys(MobileSaveDeviceKeysRequest request) => Reply(_generalService.SaveDeviceKeys(request));

        [HttpPost("check-device")]
        public Task<IActionResult> CheckDevice(MobileDeviceCheckRequest request) => Reply(_generalService.CheckDevice(request));

        /// <summary>
        /// Caller is passed even though no MobileAuthorize is applied to this action; the same
        /// holds for the three reference actions below.
        /// </summary>
        [HttpPost("security-questions")]
        public Task<IActionResult> SecurityQuestions() => Reply(_generalService.GetSecurityQuestions(Caller));

        [HttpPost("currencies")]
        public Task<IActionResult> Currencies() => Reply(_generalService.GetAllCurrencies(Caller));

        [HttpPost("countries")]
        public Task<IActionResult> Countries() => Reply(_generalService.GetCountries(Caller));

        [HttpPost("configurations")]
        public Task<IActionResult> Configurations() => Reply(_generalService.GetConfigurations(Caller));
    }
}
