using WelreRix.Requests.Mobile;
using ApplicationCore.Common;

namespace WelreRix.Services.Mobile
{
    /// <summary>
    /// Declares general mobile operations. These cover the OTP flow through GetOTPToken, SendOTP1,
    /// SendOTP2 and VerifyOTP, and device save, key save and check. They also cover reference
    /// lookups for security questions, currencies, countries and configurations. Most take typed
    /// requests, and every operation returns a BaseResponse task.
    /// </summary>
    public interface IMobileGeneralService
    {
        Task<BaseResponse> GetOTPToken(OTPTokenRequest request);
        /// <summary>
        /// SendOTP1 and SendOTP2 take different request types, MobileOtpRequest1 and
        /// MobileOtpRequest2.
        /// </summary>
        Task<BaseResponse> SendOTP1(MobileOtpRequest1 request);
        Task<BaseResponse> SendOTP2(MobileOtpRequest2 request);
        Task<BaseResponse> VerifyOTP(MobileOtpVerificationRequest request);
        Task<BaseResponse> SaveDevice(MobileSaveDeviceRequest request);
        Task<BaseResponse> SaveDeviceKeys(MobileSaveDeviceKeysRequest request);
        Task<BaseResponse> CheckDevice(MobileDeviceCheckRequest request);
        Task<BaseResponse> GetSecurityQuestions(BaseRequest request);
        Task<BaseResponse> GetAllCurrencies(BaseRequest request);
        Task<BaseResponse> GetCountries(BaseRequest request);
        Task<BaseResponse> GetConfigurations(BaseRequest request);
        /// <summary>
        /// The only member here with no parameters.
        /// </summary>
        Task<BaseResponse> SendTestMail();
    }
}
