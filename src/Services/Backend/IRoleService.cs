using WelreRix.Requests.Backend;
using ApplicationCore.Common;

namespace WelreRix.Services.Backend
{
    /// <summary>
    /// Declares role maintenance: list, initial create data, create, fetch for edit, edit and
    /// approval. Each operation returns a BaseResponse task.
    /// </summary>
    public interface IRoleService
    {
        Task<BaseResponse> List(BaseRequest request);
        Task<BaseResponse> GetRoleCreateInitialData(BaseRequest request);
        Task<BaseResponse> Create(RoleCreateRequest request);
        Task<BaseResponse> GetRoleForEdit(GetItemForEditRequest request);
        Task<BaseResponse> Edit(RoleEditRequest request);
        Task<BaseResponse> Approval(ApprovalRequest request);
    }
}
