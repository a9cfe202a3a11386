using WelreRix.Requests.Backend;
using WelreRix.Requests.Mobile;
using ApplicationCore.Common;

namespace WelreRix.Services.Mobile
{
    /// <summary>
    /// Declares app-version operations: CheckVersion takes a MobileVersionCheckRequest, while List,
    /// Create and Approval use backend request types.
    /// </summary>
    public interface IAppVersionService
    {
        Task<BaseResponse> CheckVersion(MobileVersionCheckRequest request);
        
        Task<BaseResponse> List(BaseRequest request);
        Task<BaseResponse> Create(AppVersionCreateRequest request);
        Task<BaseResponse> Approval(ApprovalRequest request);
    }
}
