using WelreRix.Requests.Mobile;
using ApplicationCore.Common;

namespace WelreRix.Services.Mobile
{
    /// <summary>
    /// Declares mobile authentication. IsAuthenticated yields a bool for a user id and token, while
    /// Authenticate, ValidatePIN and RefreshJwtToken return BaseResponse tasks.
    /// </summary>
    public interface IMobileAuthService
    {
        Task<bool> IsAuthenticated(long userId, string token);
        Task<BaseResponse> Authenticate(MobileAuthRequest request);
        Task<BaseResponse> ValidatePIN(MobileValidatePinRequest request);
        Task<BaseResponse> RefreshJwtToken(ApplicationCore.Common.BaseRequest request);
    }
}
