using WelreRix.Requests.Mobile;
using ApplicationCore.Common;

namespace WelreRix.Services.Mobile
{
    /// <summary>
    /// Declares mobile user operations: unique-field and status checks, registration, initial
    /// PIN-change data, and three PIN-change steps. Each step has its own request type,
    /// MobilePINChangeRequest1 to 3, and every operation returns a BaseResponse task.
    /// </summary>
    public interface IMobileUserService
    {
        Task<BaseResponse> CheckUniqueFields(MobileCheckUniqueFieldsRequest request);
        Task<BaseResponse> CheckUserStatus(MobileCheckUserStatusRequest request);
        Task<BaseResponse> Register(MobileRegisterRequest request);
        Task<BaseResponse> InitialPINChangeData(MobileInitialPINChangeRequest request);
        Task<BaseResponse> PINChange1(MobilePINChangeRequest1 request);
        Task<BaseResponse> PINChange2(MobilePINChangeRequest2 request);
        Task<BaseResponse> PINChange3(MobilePINChangeRequest3 request);
    }
}
