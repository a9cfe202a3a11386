/*
 * Declares branch maintenance: create, fetch for edit, edit, list and approval. All operations
 * return BaseResponse tasks, and edits use the shared GetItemForEditRequest type.
 */
using WelreRix.Requests.Backend;
using ApplicationCore.Common;

namespace WelreRix.Services.Backend
{
    public interface IBranchService
    {
        Task<BaseResponse> Approval(ApprovalRequest request);
        Task<BaseResponse> Create(BranchCreateRequest request);
        Task<BaseResponse> GetBranchForEdit(GetItemForEditRequest request);
        Task<BaseResponse> Edit(BranchEditRequest request);
        /// <summary>
        /// Names BaseRequest fully qualified; it is the same type that the ApplicationCore.Common
        /// using brings in.
        /// </summary>
        Task<BaseResponse> List(ApplicationCore.Common.BaseRequest request);
    }
}
