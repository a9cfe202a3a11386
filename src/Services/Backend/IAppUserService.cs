/*
 * Declares app-user administration: listing, enabling or disabling, approval, and holding users,
 * plus listing held users. Each operation takes its own request type and returns a BaseResponse
 * task.
 */
using WelreRix.Requests.Backend;
using ApplicationCore.Common;

namespace WelreRix.Services.Backend
{
    public interface IAppUserService
    {
        Task<BaseResponse> List(AppUserListRequest request);        
        Task<BaseResponse> EnableDisable(AppUserEnableDisableRequest request);        
        Task<BaseResponse> Approval(ApprovalRequest request);
        Task<BaseResponse> holdAppUser(AppUserHoldRequest request);
        Task<BaseResponse> GETHoldUserList(GetHoldUserRequest request);
    }
}
