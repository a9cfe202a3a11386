/*
 * Declares backend authentication. IsAuthenticated checks a user id and token pair and yields a
 * plain bool, unlike the two BaseResponse operations.
 */
using WelreRix.Requests.Backend;
using ApplicationCore.Common;

namespace WelreRix.Services.Backend
{
    public interface IAuthService
    {
        Task<bool> IsAuthenticated(long userId, string token);
        Task<BaseResponse> Authenticate(AuthenticateRequest request);
        Task<BaseResponse> RefreshJwtToken(BaseRequest request);
    }
}
