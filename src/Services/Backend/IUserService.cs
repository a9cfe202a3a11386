using WelreRix.Requests.Backend;
using ApplicationCore.Common;

namespace WelreRix.Services.Backend
{
    /// <summary>
    /// Declares backend user maintenance: list, create, fetch for edit, edit, approval and initial
    /// create data. It also has separate ChangePassword and ResetPassword operations with distinct
    /// request types. Every operation returns a BaseResponse task.
    /// </summary>
    public interface IUserService
    {
        Task<BaseResponse> List(BaseRequest request);
        Task<BaseResponse> Create(UserCreateRequest request);
        Task<BaseResponse> GetUserForEdit(GetItemForEditRequest request);
        Task<BaseResponse> Edit(UserEditRequest request);
        Task<BaseResponse> Approval(ApprovalRequest request);
        Task<BaseResponse> GetUserCreateInitialData(BaseRequest request);
        Task<BaseResponse> ChangePassword(UserChangePasswordRequest request);
        Task<BaseResponse> ResetPassword(UserResetPasswordRequest request);
    }
}
